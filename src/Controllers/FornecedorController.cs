/*
 * Exposes supplier records over HTTP: a listing, plus create, update, delete and a data-viewing
 * audit entry. Each route hands off to a public method on this module. The write methods share one
 * sequence: a null check, a menu permission check through CLogin, field validation against the
 * configured NIF, then a call into InventarioService with the current user's name. Null input,
 * missing permission and validation text come back as error responses built by Utils. Service
 * exceptions in the write paths are rethrown as a BadRequest DradetixAppException.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Nancy.ModelBinding;
using Dradetix.Models;
using Dradetix.Services;
using Nancy;

namespace Dradetix.Controllers
{
    public class FornecedorController : SecureNancyModule
    {
        public FornecedorController(): base()
        {
            // Returns the suppliers from GetFor, serialized as JSON with status 200.
            Get["api/fornecedor"] = x =>
            {
                return Response.AsJson(GetFor(), HttpStatusCode.OK);
            };

            Post["api/fornecedor"] = x =>
            {
                var forn = this.Bind<CFornecedor>();
                return Novo(forn);
            };

            // Actualizar keys the update on Pk_Fornecedor from the bound body, not on the {id}
            // segment of the route, so the body must carry the key.
            Put["api/fornecedor/{id}"] = x =>
            {
                var forn = this.Bind<CFornecedor>();
                return Actualizar(forn);
            };

            // x.id is the dynamic route value, passed straight to Apagar(int).
            Delete["api/fornecedor/{id}"] = x =>
            {
                return Apagar(x.id);
            };


            // Records that the caller viewed this supplier's identifying data, for RGPD purposes;
            // the supplier itself is not changed.
            Post["api/fornecedor/RGPD"] = x =>
            {
                var forn = this.Bind<CFornecedor>();
                return GravaLOGRGPD(forn);
            };

        }

        /// <summary>
        /// Builds one CFornecedor per service row, keeping the service's order; an empty collection
        /// yields an empty list.
        /// </summary>
        public List<CFornecedor> GetFor()
        {
            InvDAL.DAL.InventarioService serv = new InvDAL.DAL.InventarioService();
            // CarregaFornecedor returns an I_FornecedorCollection, a SubSonic BindingListEx.
            List<InvDAL.DAL.I_Fornecedor> lstFornecedores = serv.CarregaFornecedor().GetList();
            List<CFornecedor> list = new List<CFornecedor>();

            foreach (var item in lstFornecedores)
            {
                list.Add(new CFornecedor(item));
            }
            return list;
        }

        /// <summary>
        /// Runs its checks in order: null, then permission, then validation. A caller without
        /// PCriar therefore never sees validation messages.
        /// </summary>
        public Response Novo(CFornecedor forn)
        {
            if (forn == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }
            CLogin log = new CLogin();
            if (!log.TemAcessoMenu(Context, "Menu Tabelas", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            // RespostaErro receives the NIF from the stored configuration; any non-empty result is
            // sent back unchanged as the error text.
            var conf = (new InvDAL.DAL.InventarioService()).DaConfiguracao();
            //validações 
            string respErro = forn.RespostaErro(conf.NIF);

            if (respErro != "")
            {
                return Utils.EnviarMensagemErro(respErro);
            }


            InvDAL.DAL.InventarioService serv = new InvDAL.DAL.InventarioService();
            try
            {
                // Passing 0 as the key is what separates creation from Actualizar, which calls the
                // same method with the existing Pk_Fornecedor.
                serv.GravaFornecedor(0, forn.Nome, forn.NIF, Context.CurrentUser.UserName);

                //ENVIA RESPOSTA
                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                // Service failures become a BadRequest DradetixAppException that keeps the original
                // exception as inner.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }

        /// <summary>
        /// Runs the same checks as Novo but requires PEditar, and answers a null body explicitly
        /// with BadRequest.
        /// </summary>
        public Response Actualizar(CFornecedor forn)
        {
            if (forn == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);
            }

            Dradetix.Models.CLogin log = new CLogin();
            if (!log.TemAcessoMenu(Context, "Menu Tabelas", "PEditar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }


            var conf = (new InvDAL.DAL.InventarioService()).DaConfiguracao();
            //validações 
            string respErro = forn.RespostaErro(conf.NIF);

            if (respErro != "")
            {
                return Utils.EnviarMensagemErro(respErro);
            }

            InvDAL.DAL.InventarioService serv = new InvDAL.DAL.InventarioService();
            try
            {
                serv.GravaFornecedor(forn.Pk_Fornecedor, forn.Nome, forn.NIF, Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }


        }

        /// <summary>
        /// Requires PApagar; the supplier is read before deletion so that its name and NIF can
        /// still go into the removal log after the row is gone.
        /// </summary>
        public Response Apagar(int id)
        {
            Dradetix.Models.CLogin log = new CLogin();
            if (!log.TemAcessoMenu(Context, "Menu Tabelas", "PApagar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            try
            {
                InvDAL.DAL.InventarioService serv = new InvDAL.DAL.InventarioService();
                var Fornecedor = serv.CarregaFornecedorPorPk(id);
                string nomeforn = Fornecedor.Nome;
                string nifforn = Fornecedor.NIF;
                // The log entry is written only after ApagarFornecedor returns; if the delete
                // throws, no log is written and the caller gets the wrapped exception.
                serv.ApagarFornecedor(id);

                InvDAL.DAL.ServicoLog servLog = new InvDAL.DAL.ServicoLog();
                servLog.RegistarLog("FORNECEDOR REMOVIDO", id, "Nome:" + nomeforn + ", NIF:" + nifforn ?? "", "",  Context.CurrentUser.UserName);
                //ENVIA RESPOSTA
                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }

        }



        /// <summary>
        /// Requires only a session that Valido accepts, with no menu permission, and treats a null
        /// from Valido as no permission before logging one viewed entity.
        /// </summary>
        public Response GravaLOGRGPD(CFornecedor forn)
        {
            if (forn == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }

            CLogin log = new CLogin();
            log = log.Valido(Context);

            if (log == null)
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            RGPDService serv = new RGPDService();
            try
            {
                // Builds the audit user from the session's key and username, plus the display name
                // looked up by that key.
                CUtilizador ut = new CUtilizador();
                ut.PK_Utilizador = log.PK_Utilizador;
                ut.Login = log.Username;
                ut.Nome = InvDAL.InovarMembership.GetNome(log.PK_Utilizador);

                // The single entity carries the supplier's name, NIF and key; the other
                // constructor arguments are empty strings or the fixed value shown.
                MembershipRolesProfiles.RGPD.RGPD_LOG_Entidade ent = new MembershipRolesProfiles.RGPD.RGPD_LOG_Entidade(forn.Nome, forn.NIF, "", "", "", "", forn.Pk_Fornecedor, "", "", 8);
                List<MembershipRolesProfiles.RGPD.RGPD_LOG_Entidade> lstEnt = new List<MembershipRolesProfiles.RGPD.RGPD_LOG_Entidade>();
                lstEnt.Add(ent);

                // Stores the caller's host address and the "Fornecedor-Identificação" label
                // together with the user and the entity list.
                serv.SaveLogVisualizacaoDados(this.Request.UserHostAddress, "Fornecedor-Identificação", ut, lstEnt);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }





    }

}
