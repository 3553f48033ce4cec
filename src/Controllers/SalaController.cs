/*
 * Exposes a Nancy REST API under api/sala to list, create, update and delete rooms, each room tied
 * to a floor through FK_Piso. Every write checks the caller's tables-menu permission, then
 * validates the bound CSala and delegates storage to InventarioService. Creation reports its
 * outcome inside a CResposta sent with status 200. Update and delete return Utils messages and
 * rethrow unexpected failures as BadRequest application exceptions.
 */
using MembershipRolesProfiles;
using System;
using System.Collections.Generic;
using System.Web;
using CsQuery.ExtensionMethods;
using InvDAL.DAL;
using Dradetix.Services;
using Dradetix.Models;
using Nancy;
using Nancy.ModelBinding;

namespace Dradetix.Controllers
{
    public class SalaController : SecureNancyModule
    {
        public SalaController()
        {
            Get["api/sala"] = x =>
            {
                return Response.AsJson(GetL(), HttpStatusCode.OK);
            };

            Post["api/sala"] = x =>
            {
                CSala result = this.Bind();
                // Novo returns a CResposta rather than a Response, so success and handled failure
                // both go out as JSON with status 200, and the Status flag tells them apart.
                return Response.AsJson(Novo(result), HttpStatusCode.OK);
            };
            Put["api/sala/{id}"] = x =>
            {
                CSala result = this.Bind();
                // The key used comes from the bound body (PK_Sala); the {id} route segment is not
                // read by this handler.
                return Actualizar(result);
            };
            Delete["api/sala/{id}"] = x =>
            {
                return Apagar(x.id);
            };
        }
        
        /// <summary>
        /// Maps every I_Sala returned by InventarioService to a CSala for JSON output; no rooms
        /// gives an empty list.
        /// </summary>
        public List<CSala> GetL()
        {
            InventarioService svc = new InventarioService();
            List<I_Sala> lstSalas = svc.CarregaSala();
            List<CSala> lista = new List<CSala>();
            foreach (I_Sala sala in lstSalas)
            {
                lista.Add(new CSala(sala));
            }

            return lista;
        }

        public CResposta Novo(CSala sala)
        {
            // Starts as a failed response; only a completed save sets Status to true and places
            // the stored room in Conteudo.
            CResposta resp = new CResposta(false, "");
            if (sala == null)
            {
                resp.Msg = "Valor Nulo";
                return resp;
            }

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(this.Context, "Menu Tabelas", "PCriar"))
            {
                resp.Msg = "Não tem permissões";
                return resp;
            }

            if (sala.RespostaErro() != "")
            {
                resp.Msg = sala.RespostaErro();
                return resp;
            }

            try
            {
                InventarioService invService = new InventarioService();
                // Key 0 is passed here, while Actualizar passes PK_Sala to the same SaveSala call.
                I_Sala salaGravada = invService.SaveSala(0, sala.Descricao, sala.FK_Piso, this.Context.CurrentUser.UserName);

                resp.Msg = "Processado com Sucesso";
                resp.Status = true;
                resp.Conteudo = new CSala(salaGravada);

                return resp;
            }
            catch
            {
                // Save errors are turned into this message instead of being thrown, unlike
                // Actualizar and Apagar.
                resp.Msg = "Erro ao Processar Registo";
                return resp;
            }
        }

        public Response Actualizar(CSala sala)
        {
            if (sala == null) return Utils.EnviarMensagemErro("Valor Nulo");

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(this.Context, "Menu Tabelas", "PEditar")) return Utils.EnviarMensagemErro("Não tem permissões");

            if (sala.RespostaErro() != "")
            {
                return Utils.EnviarMensagemErro(sala.RespostaErro());
            }
            else
            {
                try
                {
                    InventarioService invService = new InventarioService();
                    invService.SaveSala(sala.PK_Sala, sala.Descricao, sala.FK_Piso, this.Context.CurrentUser.UserName);

                    return Utils.EnviarMensagemSucesso("Processado com Sucesso");
                }
                catch (Exception b)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", b);
                }
            }
        }

        public Response Apagar(int id)
        {
            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(this.Context, "Menu Tabelas", "PApagar")) return Utils.EnviarMensagemErro("Não tem permissões");

            try
            {
                InventarioService invService = new InventarioService();
                string auxMsg = "";
                // PodeApagarSala fills auxMsg by reference with the reason a room cannot be
                // deleted, and that text is returned as the error.
                if (!invService.PodeApagarSala(id, ref auxMsg)) return Utils.EnviarMensagemErro(auxMsg);

                // The name is read before deleting so the log entry can still include it after the
                // row is gone.
                string auxNome = invService.DevolveNomeSala(id);
                invService.DeleteSala(id);

                // atualizar log.
                ServicoLog servLog = new ServicoLog();
                servLog.RegistarLog("SALA REMOVIDA", id, "Nome:" + auxNome ?? "", "", this.Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception b)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", b);
            }
        }
    }
}
