/*
 * Builds the app-switcher menu from the address list returned by ApiEndPoint, and builds start
 * URLs into those apps that carry a session token. GetApps passes each candidate app through
 * AddToList, which drops the running app and any app without a URL. GetAppUrl_UtilizadorValido
 * cleans the stored address with NormalizeUrl before it appends the start page and query
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Web;
using InovarMais.Core.Shared;

using InovarMais.Core;
using InovarMais.Core.Extensions.Text;
using InovarMais.Core.Extensions.Data;
using SubSonic;
using InovarMais.Core.Extensions.Numeric;
using SkiaSharp;

using i9.SingleSession;
using InvDAL;
using InvDAL.DAL;

using Dradetix.Models;

using RestSharp;
using InovarMais.Core.ManageEntities;
using InovarMais.Core.Common;

namespace Dradetix.Services {
    public class AppManager {

        /// <summary>
        /// Query-string key that carries the token from Service.GetSessionToken.
        /// </summary>
        public const string QueryParamName = "I9SSTK";
        /// <summary>
        /// The order of the AddToList calls is the order of the menu. An app missing from the
        /// address list is left out.
        /// </summary>
        public List<AppMenuItem> GetApps() {
            List<ApiEndPoint.Item> enderecosApps = new ApiEndPoint().Get();

            List<AppMenuItem> apps = new List<AppMenuItem>();
            AppItem currentApp = AppItem.DRADETIX;

            AddToList(apps, currentApp, AppItem.FrotasPublico, enderecosApps);
            AddToList(apps, currentApp, AppItem.Airc, enderecosApps);
            AddToList(apps, currentApp, AppItem.Gecso, enderecosApps);
            AddToList(apps, currentApp, AppItem.Icon, enderecosApps);
            AddToList(apps, currentApp, AppItem.BPM, enderecosApps);
            AddToList(apps, currentApp, AppItem.ICMDesd, enderecosApps);

            return apps;
        }
        private void AddToList(List<AppMenuItem> apps, AppItem currentApp, AppItem app, List<ApiEndPoint.Item> enderecosApps) {
            if(currentApp == app) {
                return;
            }
            // Find takes the first entry for the app, so later duplicates are ignored. The icon
            // path below is built from the enum name.
            var appInfo = enderecosApps.Find(x => x.App == app);
            if(appInfo == null || string.IsNullOrWhiteSpace(appInfo.URL)) {
                return;
            }
            apps.Add(new AppMenuItem(
                app,
                app.ToString(),
                appInfo.URL,
                "../app/images/" + app.ToString() + ".png")
            );
        }
        public string GetAppUrl_UtilizadorValido(string enderecoUrl, int idUtilizador, string ip) {
            string url = NormalizeUrl(enderecoUrl);
            if(string.IsNullOrWhiteSpace(url)) {
                return "";
            }
            var parametros = new Dictionary<string, string>();
            string token = new Service().GetSessionToken(idUtilizador, ip);

            parametros.Add("vwginstance", "1");
            parametros.Add(QueryParamName, token);

            // For non-blank input NormalizeUrl ends with a slash, so the page name is appended
            // directly.
            url = url + "post.inicial.wgx";

            return Utils.AddOrUpdateParameters(new Uri(url), parametros).ToString();
        }

        public string NormalizeUrl(string url) {
            if(string.IsNullOrWhiteSpace(url)) {
                return url;
            }
            Uri uri = new Uri(url);
            string urlNormalized = uri.GetLeftPart(UriPartial.Authority);

            var segments = uri.Segments;
            var segmentosSemPagina = Array.FindAll(segments, x => x.EndsWith("/") || (!x.EndsWith(".wgx") && !x.EndsWith(".html")));
            foreach(var segmento in segmentosSemPagina) {
                urlNormalized = urlNormalized + segmento;
            }
            return urlNormalized.TrimEnd('/') + "/";
        }
    }
}
