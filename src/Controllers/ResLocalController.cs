/*
 * Serves endpoints for locations and their responsible person: list, create, update and delete.
 * The list loads all locations and all responsibles once each and joins them in memory on the
 * responsible key, adding each person's name to the location. Create and update share the same
 * order of checks: null input, the "Menu Tabelas" permission (PCriar or PEditar), then
 * CResLocal.RespostaErro. Both then call GravaLocal, with 0 as the key for a new location and
 * Pk_Local for an existing one. Exceptions in service calls become DradetixAppException with
 * BadRequest, and a successful delete is logged.
 */
using System;
using System.Collections.Generic;
using Nancy;
using Dradetix.Models;
using Nancy.ModelBinding;
using Dradetix.Services;
using InvDAL.DAL;

namespace Dradetix.Controllers
{
    public class ResLocalController : SecureNancyModule
    {
        public ResLocalController()
        {
            Get["api/reslocal"] = x =>
            {
                return Response.AsJson(GetR(), HttpStatusCode.OK);
            };

            Post["api/reslocal"] = x =>
            {
                CResLocal item = this.Bind();
                // Novo returns a Utils message Response directly, not a CResposta wrapper.
                return Novo(item);
            };

            Put["api/reslocal/{id}"] = x =>
            {
                CResLocal item = this.Bind();
                return Actualizar(item);
            };

            Delete["api/reslocal/{id}"] = x =>
            {
                // The dynamic route id is converted to int when it is passed to Apagar.
                return Apagar(x.id);
            };

        }
               
        public List<CResLocal> GetR()
        {
            InventarioService invService = new InventarioService();
            List<I_Local> listLocais = invService.CarregaLocal().GetList();
            List<I_Responsavel> listResponsaveis = invService.CarregaResponsavel().GetList();
            // This dictionary maps responsible key to name, so each location costs one lookup
            // instead of a search through the list.
            Dictionary<int, string> dcAux = new Dictionary<int, string>();

            foreach (I_Responsavel r in listResponsaveis)
            {
                // Dictionary.Add throws on a repeated key, so two responsibles sharing a
                // Pk_Responsavel would make the whole list request fail.
                dcAux.Add(r.Pk_Responsavel, r.Nome);
            }

            List<CResLocal> listGeral = new List<CResLocal>();

            foreach (I_Local c in listLocais)
            {
                CResLocal nova = new CResLocal(c);

                // A location whose Fk_Responsavel matches no loaded responsible gets an empty
                // name, for example Fk_Responsavel 7 when no responsible 7 exists.
                if (dcAux.ContainsKey(c.Fk_Responsavel))
                {
                    nova.NomeResponsavel = dcAux[c.Fk_Responsavel];
                }
                else
                {
                    nova.NomeResponsavel = "";
                }

                listGeral.Add(nova);
            }
            return listGeral;
        }

        
        public Response Novo(CResLocal res)
        {
            if (res == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Tabelas", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            if (res.RespostaErro() != "")
            {
                return Utils.EnviarMensagemErro(res.RespostaErro());
            }

            try
            {
                InvDAL.DAL.InventarioService invService = new InvDAL.DAL.InventarioService();
                // A key of 0 makes GravaLocal create a new location.
                invService.GravaLocal(0, res.NomeLocal, res.Fk_Responsavel);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }


        public Response Actualizar(CResLocal res)
        {
            if (res == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Tabelas", "PEditar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            if (res.RespostaErro() != "")
            {
                return Utils.EnviarMensagemErro(res.RespostaErro());
            }

            try
            {
                InvDAL.DAL.InventarioService invService = new InvDAL.DAL.InventarioService();
                // The existing Pk_Local from the bound item tells GravaLocal which location to
                // update.
                invService.GravaLocal(res.Pk_Local, res.NomeLocal, res.Fk_Responsavel);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }

        public Response Apagar(int id)
        {
            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Tabelas", "PApagar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            
            try
            {
                InvDAL.DAL.InventarioService invService = new InvDAL.DAL.InventarioService();
                // The log entry below is written only if ApagarLocal returns without throwing. It
                // carries just the id and the user, with empty detail fields.
                invService.ApagarLocal(id);

                ServicoLog servLog = new ServicoLog();
                servLog.RegistarLog("RESPONSAVEL LOCAL REMOVIDO", id, "", "", Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }

    }
}
