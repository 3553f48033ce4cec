/*
 * Serves two JSON endpoints: one lists the applications from AppManager, and the other takes a
 * posted AppMenuItem and returns a URL for switching to it. The redirect path checks the caller's
 * login through CLogin against the request context. It then asks AppManager for a URL tied to the
 * user key and the client address, and wraps the outcome in an APIResponse.
 */
using Dradetix.Models;
using Dradetix.Services;
using Nancy;
using Nancy.ModelBinding;
using System.Collections.Generic;

namespace Dradetix.Controllers
{
    public class AppController : SecureNancyModule
    {
        public AppController()
        {
            Get["api/application/apps"] = x =>
            {
                return Response.AsJson<List<AppMenuItem>>(GetApps(), HttpStatusCode.OK);
            };

            Post["api/application/apps/redirectUrl"] = x =>
            {
                // Binding fills the model from the request; only its Url is read below.
                AppMenuItem appInfo = this.Bind<AppMenuItem>();
                return Response.AsJson<APIResponse<string>>(GetAppUrl(appInfo), HttpStatusCode.OK);
            };
        }

        public List<AppMenuItem> GetApps()
        {
            AppManager appMgr = new AppManager();
            return appMgr.GetApps();
        }

        public APIResponse<string> GetAppUrl(AppMenuItem appInfo)
        {
            // Starts as a failed BadRequest response, which each branch below updates before
            // returning.
            APIResponse<string> response = new APIResponse<string>(null, false, "", "", System.Net.HttpStatusCode.BadRequest);

            //Verificar se o utilizador tem permissões
            CLogin loginInfo = new CLogin();
            CLogin loginResponse = loginInfo.Valido(Context);
            if (loginResponse == null)
            {
                response.Atualiza(null, false, "Utilizador ser permissões", "", System.Net.HttpStatusCode.Unauthorized);
                return response;
            }

            AppManager appMgr = new AppManager();
            string url = appMgr.GetAppUrl_UtilizadorValido(appInfo.Url, loginResponse.PK_Utilizador, Context.Request.UserHostAddress);

            // A null or empty URL counts as a refused switch.
            if (string.IsNullOrEmpty(url))
            {
                response.Atualiza(url, false, "Não foi possivel mudar de aplicação", "", System.Net.HttpStatusCode.Unauthorized);
                return response;
            }
            else
            {
                response.Success = true;
                response.Dados = url;
                return response;
            }
        }
    }
}
