// Stand-in for Nancy 1.x written for this project (Dradetix): the members its code uses, not Nancy's source.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Nancy.Responses;

namespace Nancy
{
    /// <summary>A reply: status, content type, headers and a delegate that writes the body.</summary>
    public class Response
    {
        public Response()
        {
            StatusCode = HttpStatusCode.OK;
            ContentType = "text/html";
            Headers = new Dictionary<string, string>();
            Contents = s => { };
        }

        public HttpStatusCode StatusCode { get; set; }
        public string ContentType { get; set; }
        public IDictionary<string, string> Headers { get; set; }
        /// <summary>Writes the body. The delegate may close the stream it is given.</summary>
        public Action<Stream> Contents { get; set; }

        /// <summary>Marks the reply as a download; replaces any Content-Disposition already set.</summary>
        public Response AsAttachment(string fileName = null, string contentType = null)
        {
            Headers["Content-Disposition"] = "attachment; filename=\"" + (fileName ?? "download") + "\"";
            if (contentType != null) ContentType = contentType;
            return this;
        }

        /// <summary>A text/html reply with status 200.</summary>
        public static implicit operator Response(string contents)
        {
            var bytes = Encoding.UTF8.GetBytes(contents ?? "");
            return new Response { ContentType = "text/html; charset=utf-8", Contents = s => s.Write(bytes, 0, bytes.Length) };
        }

        public static implicit operator Response(HttpStatusCode statusCode)
        {
            return new Response { StatusCode = statusCode };
        }

        public static implicit operator Response(int statusCode)
        {
            return new Response { StatusCode = (HttpStatusCode)statusCode };
        }

        /// <summary>Turns whatever a route or error handler returned into a reply: null gives 404,
        /// strings and status codes convert, any other object is written as JSON.</summary>
        internal static Response From(object result)
        {
            if (result == null) return new Response { StatusCode = HttpStatusCode.NotFound };
            var response = result as Response;
            if (response != null) return response;
            if (result is string) return (string)result;
            if (result is HttpStatusCode) return (HttpStatusCode)result;
            if (result is int) return (int)result;
            return new JsonResponse(result, HttpStatusCode.OK);
        }

        /// <summary>Runs Contents into memory and returns the bytes (works even if the delegate closes the stream).</summary>
        public byte[] GetBodyBytes()
        {
            var ms = new MemoryStream();
            Contents(ms);
            return ms.ToArray();
        }
    }

    /// <summary>The module's `Response` property: builds replies.</summary>
    public interface IResponseFormatter
    {
        NancyContext Context { get; }
        string RootPath { get; }
        Response AsJson<TModel>(TModel model, HttpStatusCode statusCode = HttpStatusCode.OK);
        Response AsJson(object model, HttpStatusCode statusCode = HttpStatusCode.OK);
        Response AsText(string contents, string contentType = "text/plain");
    }

    /// <summary>Instance methods (not extensions), so they bind even in files without `using Nancy;`.</summary>
    public class DefaultResponseFormatter : IResponseFormatter
    {
        private readonly Func<NancyContext> context;

        public DefaultResponseFormatter(Func<NancyContext> context) { this.context = context; }

        public NancyContext Context { get { return context(); } }
        public string RootPath { get { return new DefaultRootPathProvider().GetRootPath(); } }

        /// <summary>JSON reply; a model that is already a Response is returned unchanged.</summary>
        public Response AsJson<TModel>(TModel model, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return AsJson((object)model, statusCode);
        }

        public Response AsJson(object model, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            var response = model as Response;
            return response ?? new JsonResponse(model, statusCode);
        }

        public Response AsText(string contents, string contentType = "text/plain")
        {
            var bytes = Encoding.UTF8.GetBytes(contents ?? "");
            return new Response { ContentType = contentType + "; charset=utf-8", Contents = s => s.Write(bytes, 0, bytes.Length) };
        }
    }

    /// <summary>Content types by file extension, for static files and views.</summary>
    internal static class MimeTypes
    {
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" },
            { ".js", "application/javascript" }, { ".json", "application/json" }, { ".map", "application/json" },
            { ".txt", "text/plain" }, { ".csv", "text/csv" }, { ".xml", "application/xml" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
            { ".bmp", "image/bmp" }, { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" },
            { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".ttf", "font/ttf" }, { ".eot", "application/vnd.ms-fontobject" },
            { ".pdf", "application/pdf" }, { ".zip", "application/zip" },
            { ".xls", "application/vnd.ms-excel" }, { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".doc", "application/msword" }, { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
        };

        public static string For(string path)
        {
            string type;
            return Types.TryGetValue(Path.GetExtension(path) ?? "", out type) ? type : "application/octet-stream";
        }

        /// <summary>A reply that sends a file from disk.</summary>
        public static Response FileResponse(string fullPath)
        {
            return new Response
            {
                ContentType = For(fullPath),
                Contents = s => { using (var f = File.OpenRead(fullPath)) f.CopyTo(s); }
            };
        }
    }
}
