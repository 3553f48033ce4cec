/*
 * Serves building records over HTTP under api/edificio: GET returns every building with its entity
 * name and its nested floors and rooms, POST creates, PUT updates and DELETE removes. Each write
 * method first checks the caller's "Menu Tabelas" right for its action (PCriar, PEditar or
 * PApagar) through CLogin, then validates, then calls a newly created InventarioService. Create
 * reports failures inside a CResposta body sent with status 200. Update and delete return Utils
 * error responses, or raise DradetixAppException with BadRequest when the service throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dradetix.Models;
using Nancy;
using InvDAL.DAL;
using Newtonsoft.Json;
using Dradetix.Controllers;
using Dradetix.Services;
using Nancy.ModelBinding;

namespace Dradetix.Controllers
{
    public class EdificioController : SecureNancyModule
    {
        public EdificioController()
        {
            Get["api/edificio"] = x =>
            {
                return Response
                    .AsJson(GetEd(), HttpStatusCode.OK);
            };
            Post["api/edificio"] = x =>
            {
                var edificio = this.Bind<CEdificio>();
                return Response.AsJson(NovoEd(edificio), HttpStatusCode.OK);
            };
            // The {id} route segment is not read here; the record to update is identified by
            // PK_Edificio from the bound body.
            Put["api/edificio/{id}"] = x =>
            {
                var edificio = this.Bind<CEdificio>();
                return Actualizar(edificio);
            };
            Delete["api/edificio/{id}"] = x =>
            {
                return Apagar(x.id);
            };
        }
        /// <summary>
        /// Buildings, entities and configuration are loaded once, then one floor query runs per
        /// building and one room query per floor, so the number of service calls grows with the
        /// size of the inventory.
        /// </summary>
        public List<CEdificio> GetEd()
        {
            Dictionary<int, String> dEntidades = new Dictionary<int, string>();
            List<I_Edificio> lstE;
            InventarioService iS = new InventarioService();
            lstE = iS.CarregaEdificios();
            // Maps entity key to name; ToDictionary throws if two entities share a PK_Entidade.
            dEntidades = iS.CarregaEntidades().ToDictionary(x => x.PK_Entidade, y => y.NomeEntidade);
            I_Configuracao conf = iS.DaConfiguracao();
            List<CEdificio> lstCE = new List<CEdificio>();
            foreach (var item in lstE)
            {
                CEdificio ce = new CEdificio(item);
                // A building whose Fk_Entidade matches no loaded entity is labelled with the
                // configured school name instead.
                if (dEntidades.ContainsKey(item.Fk_Entidade))
                {
                    ce.NomeEntidade = dEntidades[item.Fk_Entidade];
                }
                else
                {
                    ce.NomeEntidade= conf.NomeEscola;
                }
                I_PisoCollection lp = iS.CarregaPisoEdificio(item.PK_Edificio);
                List<CPiso> lp_cs = new List<CPiso>();
                foreach (var p in lp.GetList())
                {
                    I_SalaCollection ss = iS.CarregaSalaPiso(p.PK_Piso);
                    List<CSala> ls = new List<CSala>();
                    foreach (var s in ss.GetList())
                    {
                        CSala cs = new CSala(s);
                        ls.Add(cs);
                    }
                    var cp = new CPiso(p);
                    cp.LstSala = ls;
                    lp_cs.Add(cp);
                }
                ce.LstPiso = lp_cs;
                // Builds the display label from description and entity, e.g. Descricao "Bloco A"
                // with entity "Escola X" gives "Bloco A - Escola X"; it runs after NomeEntidade is
                // set, so a fallback school name is also included.
                ce.EdificioEntidade =   ce.Descricao + " - " + ce.NomeEntidade;
                lstCE.Add(ce);
            }
            return lstCE;
        }
        public CResposta NovoEd(CEdificio ed)
        {
            // Starts as a failed response; only the success path below sets Status to true and
            // fills Conteudo.
            CResposta robj = new CResposta(false, "", null);
            if (ed == null)
            {
                robj.Msg = "Valor Nulo";
                return robj;
            }
            var login=new CLogin();
            if (!login.TemAcessoMenu(this.Context, "Menu Tabelas", "PCriar"))
            {
                robj.Msg = "Não tem permissões";
                return robj;
            }
            // An empty string from RespostaErro means the model is valid; any other text is
            // returned as the message.
            if (ed.RespostaErro() != "")
            {
                robj.Msg = ed.RespostaErro();
                return robj;
            }

            try
            {
                InventarioService iS = new InventarioService();
                // Key 0 is passed here, where Actualizar passes the existing PK_Edificio; the
                // saved record returned by the service becomes the response content.
                var e=iS.SaveEdificio(0, ed.Descricao, ed.FK_Entidade, Context.CurrentUser.UserName);

                robj.Msg = "Processado com Sucesso";
                robj.Status = true;
                robj.Conteudo = new CEdificio(e);
                return robj;
            }
            catch
            {
                // Any service exception ends here and is reported as a failed CResposta rather
                // than as an HTTP error status.
                robj.Msg = "Erro ao Processar Registo";
                return robj;
            }

        }
        public Response Actualizar(CEdificio ed)
        {
            if (ed == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }
            var login = new CLogin();
            if (!login.TemAcessoMenu(this.Context, "Menu Tabelas", "PEditar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            if (ed.RespostaErro() != "")
            {
                return Utils.EnviarMensagemErro(ed.RespostaErro());
            }

            try
            {
                InventarioService iS = new InventarioService();
                var e = iS.SaveEdificio(ed.PK_Edificio, ed.Descricao, ed.FK_Entidade, Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                // Unlike NovoEd, failures here propagate as a DradetixAppException carrying
                // BadRequest and the original exception.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }
        public Response Apagar(int id)
        {
            var login = new CLogin();
            if (!login.TemAcessoMenu(this.Context, "Menu Tabelas", "PApagar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            try
            {
                InventarioService iS = new InventarioService();
                string erro = "";
                // When deletion is refused, PodeApagarEdificio fills erro with the reason, and
                // that text is returned to the caller.
                if (!iS.PodeApagarEdificio(id, ref erro))
                {
                    return Utils.EnviarMensagemErro(erro);
                }

                // The description is read before DeleteEdificioTotal so that the log entry below
                // can still name the removed building.
                var nome = iS.DevolveEdificio(id).Descricao;
                iS.DeleteEdificioTotal(id);

                ServicoLog sL = new ServicoLog();
                sL.RegistarLog("EDIFICIO REMOVIDO", id, "Nome:" + nome, "", Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }
    }
}
