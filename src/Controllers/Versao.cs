/*
 * Serves two version endpoints. api/versao/local returns the executing assembly's version with
 * fixed company and title strings, while api/versao returns an InfoVersao built from school
 * configuration 1, the assembly version and the request host.
 */
using System.Reflection;
using Dradetix.Models;
using InovarMais.Core;
using Nancy;
using Dradetix.InovarUtils;
using Dradetix.Services;
using InvDAL.DAL;


namespace Dradetix.Controllers
{

    public class Versao : NancyModule
    {
        public Versao()
        {
            Get["api/versao/local"] = x =>
            {
                return Response.AsJson(GetVersao(), HttpStatusCode.OK);
            };

            Get["api/versao"] = x =>
            {
                return Response.AsJson(GetVersaoV2(), HttpStatusCode.OK);
            };
        }


        public CVersao GetVersao()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return new CVersao { Versao = assembly.GetName().Version.ToString(), Company = "Norvia", Titulo = "Norvia Inventário" };
        }

        public InfoVersao GetVersaoV2()
        {
            var conf = new I_Configuracao(1); //A escola em causa
            Assembly assembly = Assembly.GetExecutingAssembly();
            string ver = assembly.GetName().Version.ToString();

            InfoVersao versao = new InfoVersao();
                versao.nIF = "";
                versao.nomeEscola = conf.NomeEscola;
                versao.app = 11; // 11 :- Invetário
                versao.version = assembly.GetName().Version.ToString();
                
            {
                //Como não existe nenhuma propriedade dBVersion na Assembly (Web) vou tentar fazer isto pela versão.
              
                var verAux = ver.Split('.');
                versao.dBVersion = "";
                if (verAux.Length >= 2)
                {
                    versao.dBVersion = verAux[1];
                }
            }
            // The URL is the Host header as sent by the client, without scheme or path.
            versao.uRL = Context.Request.Headers.Host;
            versao.infoAdicional = "";
            versao.versaoApiInovarApp = 0; //Versao Antiga da App

            return versao;
        }


         


    }

}
