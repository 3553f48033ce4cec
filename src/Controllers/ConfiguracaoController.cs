/*
 * Exposes the configuration record: GET api/configuracao returns it as CConfiguracao, GET
 * api/configuracao/anoletivo returns DefinicoesAnoLetivo, and PUT api/configuracao/{id} saves a
 * bound CConfiguracao. Because the module derives from NancyModule, the GET routes run without a
 * signed-in user. The PUT checks for a current user, and Actualizar then checks menu permission
 * and model validation before it writes.
 */
using Dradetix.Models;
using Dradetix.Services;
using InvDAL.DAL;
using Nancy;
using Nancy.ModelBinding;
using System;

namespace Dradetix.Controllers
{
    public class ConfiguracaoController : NancyModule
    {
        public ConfiguracaoController()
            : base()
        {
            Get["api/configuracao"] = x =>
            {
                return Response.AsJson<CConfiguracao>(GetEscola());
            };

            // The {id} segment is never read; the record to update comes from Pk_Configuaracao in
            // the bound body.
            Put["api/configuracao/{id}"] = x =>
            {
                if (this.Context.CurrentUser == null)
                {
                    return Utils.EnviarMensagemErro("Não Autorizado", null, HttpStatusCode.Unauthorized);
                }
                CConfiguracao escola = this.Bind();
                return Actualizar(escola);
            };

            Get["api/configuracao/anoletivo"] = x =>
            {
                return Response.AsJson<DefinicoesAnoLetivo>(GetConfigAnoLetivo());
            };
        }

        public CConfiguracao GetEscola()
        {
            InventarioService IS = new InventarioService();
            return new CConfiguracao(IS.CarregaConfiguracoes());
        }

        public Response Actualizar(CConfiguracao C)
        {
            if(C == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);
            }
            CLogin login = new CLogin();
            // A user who lacks "PEditar" on "Menu Configurações" receives BadRequest, not
            // Unauthorized.
            if (!login.TemAcessoMenu(Context, "Menu Configurações", "PEditar")) { return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest); }

            // An empty string means the model passed validation; RespostaErro is called a second
            // time to build the message.
            if (C.RespostaErro() != "")
            {
                return Utils.EnviarMensagemErro(C.RespostaErro(), null, HttpStatusCode.BadRequest);
            }

            try
            {
                InventarioService IS = new InventarioService();
                // The five Co values reach GravaConfiguracoes as one array ordered Co1 to Co5,
                // along with the current user's name.
                string[] valoresCo = { C.Co1, C.Co2, C.Co3, C.Co4, C.Co5 };
                IS.GravaConfiguracoes(C.Pk_Configuaracao, C.NomeEscola, C.CodEscola, C.Director, C.CoordenadorTecnico, C.Indice100, C.Fk_Ano, C.Morada, C.Telefone, C.FAX, C.EMail, this.Context.CurrentUser.UserName, valoresCo, C.EndPointContab, C.AnoLetivo, C.NIF);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Any failure while saving is rethrown as DradetixAppException with BadRequest,
                // keeping the original exception as the inner cause.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }

        }


        public DefinicoesAnoLetivo GetConfigAnoLetivo()
        {
            return DefinicoesAnoLetivo.getDefinicoes();
        }
    }

}
