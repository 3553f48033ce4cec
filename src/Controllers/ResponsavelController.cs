/*
 * Exposes a Nancy REST API under api/responsavel to list, create, update and delete responsible
 * (gestor) records, to log RGPD data views, to link a record to a user, and to find the current
 * user's own record. Handlers bind the body to CResponsavel where needed. The called method checks
 * the caller's menu permission or profile, then uses InventarioService, ResponsaveisService or the
 * RGPD and log services. Denials and validation errors return as Utils messages, and unexpected
 * exceptions are rethrown as DradetixAppException with BadRequest. Create and update share a
 * static lock, so the duplicate-user check and the save act as one step.
 */
using MembershipRolesProfiles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using CsQuery.ExtensionMethods;
using InvDAL.DAL;
using Dradetix.Services;
using Dradetix.Models;
using Nancy;
using Nancy.ModelBinding;
using MembershipRolesProfiles.RGPD;
using InvDAL;
using Dradetix;



namespace Dradetix.Controllers
{

    public class ResponsavelController : SecureNancyModule
    {
        /// <summary>
        /// Static, so one lock object is shared by every instance of this module in the process.
        /// Novo and Actualizar hold it around both the duplicate-user check and the save, so two
        /// concurrent requests for the same user cannot both pass the check before either saves.
        /// </summary>
        private static object sem = new object();
        public ResponsavelController()
        {
            Get["api/responsavel"] = x =>
            {
                return Response.AsJson(GetR(), HttpStatusCode.OK);
            };

            Post["api/responsavel"] = x =>
            {
                CResponsavel result = this.Bind();
                return Novo(result);
            };

            // The key used comes from the bound body (Pk_Responsavel); the {id} route segment is
            // not read by this handler.
            Put["api/responsavel/{id}"] = x =>
            {
                CResponsavel result = this.Bind();
                return Actualizar(result);
            };
            Delete["api/responsavel/{id}"] = x =>
            {
                return Apagar(x.id);
            };

            Post["api/responsavel/RGPD"] = x =>
            {
                CResponsavel Resp = this.Bind();
                return GravaLOGRGPD(Resp);
            };
            Post["api/responsavel/utilizador/associa"] = x =>
            {
                CResponsavel Resp = this.Bind();
                return AssociaResponsavelComoUtilizador(Resp);
            };

            Get["api/responsavel/utilizador/idResponsavel"] = x =>
            {
                return Response.AsJson(VerificaFkResponsavelAssociadoUtilizador(), HttpStatusCode.OK);
            };
        }

        /// <summary>
        /// Loads every responsible record through InventarioService and wraps each I_Responsavel in
        /// a CResponsavel for JSON output; an empty collection gives an empty list.
        /// </summary>
        public List<CResponsavel> GetR()
        {
            I_ResponsavelCollection coll = new InventarioService().CarregaResponsavel();
            List<I_Responsavel> LResp = coll.GetList();

            List<CResponsavel> listaRetorno = new List<CResponsavel>();
            foreach (I_Responsavel resp in LResp) {
                listaRetorno.Add(new CResponsavel(resp));
            }

            return listaRetorno;
        }

        public Response Novo(CResponsavel res)
        {
            if (res == null) return Utils.EnviarMensagemErro("Valor Nulo");

            CLogin login = new CLogin();
            // The create permission on the tables menu is checked before validation, so a caller
            // without rights gets no field-level error details.
            if (!login.TemAcessoMenu(this.Context, "Menu Tabelas", "PCriar")) return Utils.EnviarMensagemErro("Não tem permissões");

            // RespostaErro returns an empty string when the model is valid; any other text is sent
            // back as the error.
            if (res.RespostaErro() != "")
            {
                return Utils.EnviarMensagemErro(res.RespostaErro());
            }
            else
            {
                lock (sem)
                {
                    try
                    {
                        ResponsaveisService servResp = new ResponsaveisService();
                        // A user may be linked to at most one responsible record, so a second
                        // record for the same IdUtilizador is refused.
                        if (servResp.ExisteResponsavelComIdUtilizador(res.IdUtilizador))
                        {
                            return Utils.EnviarMensagemErro("Já existe um gestor associado ao mesmo utilizador");
                        }

                        // Key 0 is passed here, while Actualizar passes the existing
                        // Pk_Responsavel to the same call; the current user name is recorded as
                        // the author.
                        new InventarioService().GravaResponsavel(0, res.Nome, res.NIF, res.IdUtilizador, this.Context.CurrentUser.UserName);
                        // The linked user receives the Gestor profile only after the record has
                        // been saved.
                        Utils.AssociaPerfilAoUtilizador(res.IdUtilizador, "Gestor");

                        return Utils.EnviarMensagemSucesso("Processado com Sucesso");
                    }
                    catch (Exception b)
                    {
                        // Any failure in the check or the save becomes a BadRequest application
                        // exception; leaving the lock block through the throw releases the lock.
                        throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", b);
                    }
                }
            }
        }

        public Response Actualizar(CResponsavel res)
        {
            if (res == null) return Utils.EnviarMensagemErro("Valor Nulo");

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(this.Context, "Menu Tabelas", "PEditar")) return Utils.EnviarMensagemErro("Não tem permissões");

            if (res.RespostaErro() != "")
            {
                return Utils.EnviarMensagemErro(res.RespostaErro());
            }
            else
            {
                lock (sem)
                {
                    try
                    {
                        ResponsaveisService servResp = new ResponsaveisService();
                        // This overload also receives the record's own key, unlike the check in
                        // Novo.
                        if (servResp.ExisteResponsavelComIdUtilizador(res.Pk_Responsavel, res.IdUtilizador))
                        {
                            return Utils.EnviarMensagemErro("Já existe um gestor associado ao mesmo utilizador");
                        }

                        new InventarioService().GravaResponsavel(res.Pk_Responsavel, res.Nome, res.NIF, res.IdUtilizador, this.Context.CurrentUser.UserName);
                        Utils.AssociaPerfilAoUtilizador(res.IdUtilizador, "Gestor");

                        return Utils.EnviarMensagemSucesso("Processado com Sucesso");
                    }
                    catch (Exception b)
                    {
                        throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", b);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one record only after checking the delete permission and that no other records
        /// depend on it, then writes a removal entry to the application log.
        /// </summary>
        public Response Apagar(int id)
        {
            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(this.Context, "Menu Tabelas", "PApagar")) return Utils.EnviarMensagemErro("Não tem permissões");

            try
            {
                ResponsaveisService servResp = new ResponsaveisService();
                // tem que verificar se o gestor tem registos associados, artigos, tipos de abate, estudos, etc
                // retorna erro caso tenha registos associados.
                if(!servResp.PodeApagarResponsavel(id))
                { 
                    return Utils.EnviarMensagemErro("Não pode apagar este registo. O gestor tem registos associados");
                }

                InventarioService invService = new InventarioService();
                // Name and NIF are read before the delete so the log entry can still carry them
                // once the row is gone.
                I_Responsavel res = invService.CarregaResponsavelPorPk(id);
                string auxNomeResp = res.Nome;
                string auxNIF = res.NIF;
                invService.ApagarResponsavel(id);

                // atualizar log.
                ServicoLog servLog = new ServicoLog();
                servLog.RegistarLog("RESPONSAVEL REMOVIDO", id, "Nome:" + auxNomeResp + ", NIF:" + auxNIF ?? "", "", this.Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception b)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", b);
            }
        }

        /// <summary>
        /// Records that the current user viewed this record's identifying data. It builds a
        /// CUtilizador from the validated login and one RGPD log entity from the bound Nome, NIF
        /// and Pk_Responsavel. It then saves the entry with the client address and a screen label.
        /// </summary>
        public Response GravaLOGRGPD(CResponsavel Resp)
        {
            if (Resp == null) return Utils.EnviarMensagemErro("Valor Nulo");

            CLogin login = new CLogin();
            // Valido returns null when the request has no valid login, which is answered as lack
            // of permission.
            login = login.Valido(this.Context);
            if (login == null) return Utils.EnviarMensagemErro("Não tem permissões");

            RGPDService servRGPD = new RGPDService();
            try
            {
                CUtilizador utilz = new CUtilizador();
                utilz.PK_Utilizador = login.PK_Utilizador;
                utilz.Login = login.Username;
                utilz.Nome = InovarMembership.GetNome(login.PK_Utilizador);
                RGPD_LOG_Entidade objRgpd = new RGPD_LOG_Entidade(Resp.Nome, Resp.NIF, "", "", "", "", Resp.Pk_Responsavel, "", "", 8);
                List<RGPD_LOG_Entidade> lstRGPD = new List<RGPD_LOG_Entidade>();
                lstRGPD.Add(objRgpd);
                // gravar LOG
                servRGPD.SaveLogVisualizacaoDados(Request.UserHostAddress, "Responsável-Identificação", utilz, lstRGPD);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception b)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", b);
            }
        }      

        /// <summary>
        /// Only callers holding a Supervisor profile may link a record to a user; the linking
        /// itself is done by ResponsaveisService with the current user name as author.
        /// </summary>
        public Response AssociaResponsavelComoUtilizador(CResponsavel Resp)
        {
            if (Resp == null) return Utils.EnviarMensagemErro("Valor Nulo");

            CLogin login = new CLogin();
            CLogin auxLogin = login.Valido(this.Context);
            if (auxLogin == null) return "Utilizador inválido";

            // validar se utilizador tem perfil de supervisor, só estes utilizadores podem associar resp a utilizador
            login.PK_Utilizador = auxLogin.PK_Utilizador;
            List<CTipoPerfil> Perfis = login.GetPerfisAcessos(auxLogin);
            // The profile name is upper-cased before comparing, so Supervisor, supervisor and
            // SUPERVISOR all match.
            bool temPerfilSupervisor = Perfis.Exists(x => x.NomePerfil.ToUpper() == "SUPERVISOR");
            if(!temPerfilSupervisor) return Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem executar esta tarefa");

            try
            {
                ResponsaveisService serviceResp = new ResponsaveisService();
                serviceResp.AssociaResponsavelComoUtilizador(Resp, this.Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception b)
            {
                // Unlike the other handlers, the inner exception's own message is passed on as the
                // error text.
                throw new DradetixAppException(HttpStatusCode.BadRequest, b.Message, b);
            }
        }

        /// <summary>
        /// Finds the responsible record tied to the current user, creating one on first call for a
        /// Gestor user, and returns its key and name in a CInfo. Callers who are not logged in,
        /// Inovar users, the admin account and users without the Gestor profile get an empty CInfo.
        /// </summary>
        public CInfo VerificaFkResponsavelAssociadoUtilizador()
        {
            CInfo value = new CInfo();

            CLogin login = new CLogin();
            CLogin auxLogin = login.Valido(this.Context);
            if (auxLogin == null) return value;

            login.PK_Utilizador = auxLogin.PK_Utilizador;
            if(auxLogin.TipoUt== "Inovar" || auxLogin.PK_Utilizador== InovarMembership.PK_ADMIN || auxLogin.Username== "admin") return value;//se users do inovar ou administrador

            // validar se utilizador tem perfil de Gestor
            List<CTipoPerfil> Perfis = login.GetPerfisAcessos(auxLogin);
            // Unlike the Supervisor check, this comparison is exact, so only the name Gestor with
            // that casing matches.
            bool temPerfilGestor = Perfis.Exists(x => x.NomePerfil == "Gestor");
            if (!temPerfilGestor) return value;

            // Loads by the Fk_Utilizador column; when IsNew is set, no stored record was found for
            // this user and one is created below.
            I_Responsavel resp = new I_Responsavel(I_Responsavel.Columns.Fk_Utilizador, auxLogin.PK_Utilizador);
            if(resp.IsNew)
            {
                string auxnome = InovarMembership.GetNome(auxLogin.PK_Utilizador);
                // A record is created only when the membership system returns a name. Otherwise
                // nothing is saved, and the key and name of the unsaved object are returned.
                if(!String.IsNullOrEmpty(auxnome))
                {
                    resp.Nome = auxnome;
                    resp.Fk_Utilizador = auxLogin.PK_Utilizador;
                    resp.NIF = "";
                    resp.Save(this.Context.CurrentUser.UserName);
                }
            }

            value.Id = resp.Pk_Responsavel;
            value.ValorStr = resp.Nome;

            return value;
        }

    }
}
