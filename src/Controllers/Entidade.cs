/*
 * Serves entity records under api/entidade: list, fetch by key, create, update and delete, each
 * through a newly created InventarioService. Both read methods put the configured school name in
 * place of a blank entity name, so clients get a display name instead of empty text. Create and
 * update require a non-blank NomeEntidade and return Utils success or error responses. Delete
 * checks PodeApagarEntidade first and logs the removed name through ServicoLog. Service exceptions
 * are rethrown as DradetixAppException with BadRequest and an empty message.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Nancy;
using Nancy.ModelBinding;
using InvDAL.DAL;
using Dradetix.Models;
using Newtonsoft.Json;
using Dradetix.Services;

namespace Dradetix.Controllers
{
    public class Entidade : SecureNancyModule
    {
        
        public Entidade() 
        {
            Get["api/entidade"] = x =>
            {
                return Response
                    .AsJson(GetEntidades(), HttpStatusCode.OK);
            };
            Get["api/entidade/{id}"] = x =>
            {
                return Response
                    .AsJson(GetEntidade((int)x.id), HttpStatusCode.OK);
            };
            Post["api/entidade"] = x =>
            {
                var entidade = this.Bind<CEntidade>();
                return Novo(entidade);
            };
            // The {id} route segment is not read here; the record to update is identified by
            // PK_Entidade from the bound body.
            Put["api/entidade/{id}"] = x =>
            {
                var entidade = this.Bind<CEntidade>();
                return Actualizar(entidade);
            };
            Delete["api/entidade/{id}"] = x =>
            {
                return Apagar((int)x.id);
            };
        }
        
        public List<CEntidade>GetEntidades()
        {
            InventarioService iS = new InventarioService();
           
            List<I_Entidade> lstE = iS.CarregaEntidades();
            I_Configuracao ic = iS.DaConfiguracao();
            List<CEntidade> lst = new List<CEntidade>();
            foreach (var item in lstE)
            {
                // Blank or whitespace-only names are replaced on the loaded item itself before
                // conversion, e.g. an entity whose NomeEntidade is " " is returned carrying the
                // configured NomeEscola.
                if(string.IsNullOrWhiteSpace(item.NomeEntidade))
                {
                    item.NomeEntidade = ic.NomeEscola;
                }
                lst.Add(new CEntidade(item));
            }
            return lst;
        }
        public CEntidade GetEntidade(int id)
        {
            InventarioService iS = new InventarioService();
            I_Entidade entidade = iS.CarregaEntidadePorPk(id);
            // Configuration is loaded on every call, whether or not the fallback name turns out to
            // be needed.
            I_Configuracao ic = iS.DaConfiguracao();
            if (string.IsNullOrWhiteSpace(entidade.NomeEntidade))
            {
                entidade.NomeEntidade = ic.NomeEscola;
            }
            return new CEntidade( entidade);
        }
        public Response Novo(CEntidade ent)
        {
            if(ent==null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }
            // Only the name is validated; Abreviatura is passed on to the service as received.
            if(string.IsNullOrWhiteSpace( ent.NomeEntidade))
            {
                return Utils.EnviarMensagemErro("Indique o Nome da Entidade");
            }

            try
            {
                // Key 0 here, against ent.PK_Entidade in Actualizar, is the only difference
                // between the two SaveEntidade calls.
                var e = (new InventarioService()).SaveEntidade(0, ent.NomeEntidade, ent.Abreviatura, Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado");
            }
            catch(Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
            }
        }
        public Response Actualizar(CEntidade ent)
        {
            if (ent == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }
            if (string.IsNullOrWhiteSpace(ent.NomeEntidade))
            {
                return Utils.EnviarMensagemErro("Indique o Nome da Entidade");
            }

            try
            {
                var e = (new InventarioService()).SaveEntidade(ent.PK_Entidade, ent.NomeEntidade, ent.Abreviatura, Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado");

            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
            }
        }
        public Response Apagar(int id)
        {
            try
            {
                InventarioService iS= new InventarioService();
                string erro = "";
                // When PodeApagarEntidade refuses, erro holds the reason, which is returned as the
                // error message.
                if (!iS.PodeApagarEntidade(id,ref erro))
                {
                    return Utils.EnviarMensagemErro(erro);
                }

                // The entity is loaded before ApagarEntidade runs so that its name is still
                // available for the log entry.
                var entidade = iS.CarregaEntidadePorPk(id);
                var nome = entidade.NomeEntidade;
                iS.ApagarEntidade(id);

                ServicoLog ser = new ServicoLog();
                ser.RegistarLog("ENTIDADE REMOVIDA", id, "Nome:" + nome, "", Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
            }
        }
    }
}
