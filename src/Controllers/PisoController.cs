/*
 * Serves floor endpoints: a list of all floors, a list of the floors of one building, plus create,
 * update and delete. Reads go through InventarioService and wrap each I_Piso in a CPiso. Each
 * write checks for null input, then the "Menu Tabelas" permission for its action (PCriar, PEditar
 * or PApagar), then CPiso.RespostaErro, and only then calls the service. Create reports its
 * outcome inside a CResposta sent with HTTP 200, even on failure. Update and delete use Utils
 * message responses and rethrow errors as DradetixAppException. Delete also writes a log entry
 * naming the removed floor.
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
    public class PisoController : SecureNancyModule
    {
        public PisoController()
        {
            Get["api/piso"] = x =>
            {
                return Response.AsJson(GetL(), HttpStatusCode.OK);
            };

            Get["api/piso/{id}"] = x =>
            {
                // Here {id} is a building key, because GetLID loads floors through
                // CarregaPisoEdificio.
                return Response.AsJson(GetLID((int)x.id), HttpStatusCode.OK);
            };

            Post["api/piso"] = x =>
            {
                CPiso piso = this.Bind();
                // The status is always OK, so a client must read CResposta.Status to know whether
                // the floor was created.
                return Response.AsJson(Novo(piso), HttpStatusCode.OK);
            };

            Put["api/piso/{id}"] = x =>
            {
                CPiso piso = this.Bind();
                // The record saved is the one named by the bound PK_Piso.
                return Actualizar(piso);
            };

            Delete["api/piso/{id}"] = x =>
            {
                return Apagar(x.id);
            };

        }

        public List<CPiso> GetL()
        {
            InventarioService invService = new InventarioService();
            // CarregaPiso returns a list directly, while CarregaPisoEdificio returns a collection
            // that needs GetList.
            List<I_Piso> listPiso = invService.CarregaPiso();
            List<CPiso> listGeral = new List<CPiso>();

            foreach (I_Piso c in listPiso)
            {
                listGeral.Add(new CPiso(c));
            }
            return listGeral;
        }

        public List<CPiso> GetLID(int id)
        {
            InventarioService invService = new InventarioService();

            I_PisoCollection listPiso = invService.CarregaPisoEdificio(id);
            List<CPiso> listGeral = new List<CPiso>();

            foreach (I_Piso c in listPiso.GetList())
            {
                listGeral.Add(new CPiso(c));
            }
            return listGeral;
        }

        public CResposta Novo(CPiso piso)
        {
            // The response starts as a failure with no content. Only the success path sets Status
            // to true and attaches the saved floor.
            CResposta resposta = new CResposta(false, "", null);
            if (piso == null)
            {
                resposta.Msg = "Valor Nulo";
                return resposta;
            }

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Tabelas", "PCriar"))
            {
                resposta.Msg = "Não tem permissões";
                return resposta;
            }

            // RespostaErro returns "" when the floor is valid and a message otherwise. It is
            // called a second time to fill Msg.
            if (piso.RespostaErro() != "")
            {
                resposta.Msg = piso.RespostaErro();
                return resposta;
            }

            try
            {
                InvDAL.DAL.InventarioService invService = new InvDAL.DAL.InventarioService();
                // Passing 0 as the key creates a new floor, and the value SavePiso returns is
                // wrapped so the client receives the stored record. The current user's name is
                // passed along with it.
                CPiso pisoGravado = new CPiso(invService.SavePiso(0, piso.Descricao, piso.FK_Edificio, Context.CurrentUser.UserName));

                resposta.Msg = "Processado com Sucesso";
                resposta.Status = true;
                resposta.Conteudo = pisoGravado;
                return resposta;
            }
            catch
            {
                // Unlike Actualizar, any exception here is swallowed and reported only through the
                // failed CResposta, with no exception details.
                resposta.Msg = "Erro ao Processar Registo";
                return resposta;
            }

        }

        public Response Actualizar(CPiso piso)
        {
            if (piso == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Tabelas", "PEditar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            if (piso.RespostaErro() != "")
            {
                return Utils.EnviarMensagemErro(piso.RespostaErro());
            }

            try
            {
                InvDAL.DAL.InventarioService invService = new InvDAL.DAL.InventarioService();
                invService.SavePiso(piso.PK_Piso, piso.Descricao, piso.FK_Edificio, Context.CurrentUser.UserName);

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
                InventarioService invService = new InventarioService();
                string mensagem = "";
                ServicoLog servLog = new ServicoLog();

                // PodeApagarPiso fills mensagem through ref with the reason when deletion is
                // refused, and that reason is sent to the client.
                if (!invService.PodeApagarPiso(id, ref mensagem))
                {
                    return Utils.EnviarMensagemErro(mensagem);
                }

                // The name is read before DeletePisoSalas so the log entry can still name the
                // floor.
                string nomePiso = invService.DevolveNomePiso(id);
                invService.DeletePisoSalas(id);

                // The log records the floor id, the text "Piso:" followed by the name, and the
                // acting user.
                servLog.RegistarLog("PISO REMOVIDO", id, "Piso:" + nomePiso, "", Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }

        }

    }
}
