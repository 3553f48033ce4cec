// Stand-in for Nancy.Elmah (the Nancy 1.x add-on) written for this project (Dradetix): not its source.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using Elmah;
using Nancy.Bootstrapper;

namespace Nancy.Elmah
{
    public static class Elmahlogging
    {
        private const int PageSize = 50;

        /// <summary>
        /// Logs every exception that reaches OnError to Elmah's ErrorLog (its handler goes first and
        /// returns null, so the application's own handlers still answer), and serves the log:
        /// GET /{path} lists the errors (?page=n), GET /{path}/detail?id=... shows one in full.
        /// The pages are open to anyone who can reach the server, as in the original set-up.
        /// </summary>
        public static void Enable(IPipelines pipelines, string elmahModulePath)
        {
            var basePath = "/" + (elmahModulePath ?? "elmah").Trim('/');
            pipelines.OnError.AddItemToStartOfPipeline((ctx, ex) =>
            {
                ErrorSignal.FromCurrentContext().Raise(ex, ctx);
                return null;
            });
            pipelines.BeforeRequest.AddItemToEndOfPipeline(ctx =>
            {
                var path = ctx.Request.Path.TrimEnd('/');
                if (ctx.Request.Method != "GET") return null;
                if (string.Equals(path, basePath, StringComparison.OrdinalIgnoreCase)) return ListPage(ctx, basePath);
                if (string.Equals(path, basePath + "/detail", StringComparison.OrdinalIgnoreCase)) return DetailPage(ctx, basePath);
                return null;
            });
        }

        private static string H(string s) { return WebUtility.HtmlEncode(s ?? ""); }

        private static Response Page(string title, string body)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + H(title) + "</title>"
                   + "<style>body{font-family:sans-serif}td,th{padding:2px 8px;text-align:left;vertical-align:top}"
                   + "pre{white-space:pre-wrap}</style></head><body>" + body + "</body></html>";
        }

        private static Response ListPage(NancyContext ctx, string basePath)
        {
            var log = ErrorLog.GetDefault(ctx);
            if (log == null) return Page("Errors", "<p>No error log is configured.</p>");
            int page = ctx.Request.Query.page;
            if (page < 0) page = 0;
            var entries = new List<ErrorLogEntry>();
            int total = log.GetErrors(page, PageSize, entries);
            var sb = new StringBuilder();
            sb.Append("<h1>Errors of ").Append(H(log.ApplicationName)).Append("</h1><p>")
              .Append(total).Append(" error(s) logged.</p><table><tr><th>Time</th><th>Type</th><th>Message</th></tr>");
            foreach (var e in entries)
            {
                sb.Append("<tr><td>").Append(H(e.Error.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)))
                  .Append("</td><td>").Append(H(e.Error.Type))
                  .Append("</td><td><a href=\"").Append(H(basePath + "/detail?id=" + Uri.EscapeDataString(e.Id))).Append("\">")
                  .Append(H(e.Error.Message)).Append("</a></td></tr>");
            }
            sb.Append("</table><p>");
            if (page > 0) sb.Append("<a href=\"").Append(H(basePath + "?page=" + (page - 1))).Append("\">newer</a> ");
            if ((page + 1) * PageSize < total) sb.Append("<a href=\"").Append(H(basePath + "?page=" + (page + 1))).Append("\">older</a>");
            sb.Append("</p>");
            return Page("Errors", sb.ToString());
        }

        private static Response DetailPage(NancyContext ctx, string basePath)
        {
            var log = ErrorLog.GetDefault(ctx);
            string id = ctx.Request.Query.id;
            var entry = log == null ? null : log.GetError(id);
            if (entry == null) return new Response { StatusCode = HttpStatusCode.NotFound };
            var e = entry.Error;
            return Page(e.Type, "<p><a href=\"" + H(basePath) + "\">All errors</a></p><h1>" + H(e.Type) + "</h1><p>" + H(e.Message)
                                + "</p><table><tr><th>Time</th><td>" + H(e.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture))
                                + "</td></tr><tr><th>Host</th><td>" + H(e.HostName) + "</td></tr><tr><th>Source</th><td>" + H(e.Source)
                                + "</td></tr><tr><th>User</th><td>" + H(e.User) + "</td></tr></table><pre>" + H(e.Detail) + "</pre>");
        }
    }
}
