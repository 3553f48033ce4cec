// Stand-in for Nancy.Hosting.Self (Nancy 1.x) written for this project (Dradetix): not Nancy's source.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Nancy.Hosting.Self
{
    /// <summary>
    /// Serves a bootstrapper's application over System.Net.HttpListener.
    /// <code>
    /// using (var host = new NancyHost(new CustomBootstrapper(), new Uri("http://localhost:8080/")))
    /// { host.Start(); ...wait...; }   // Dispose() stops it
    /// </code>
    /// The bootstrapper is initialised in the constructor. Each request runs on a thread-pool thread.
    /// A base URI with a path (http://host:port/app/) serves the application under that path.
    /// The host "0.0.0.0", "*" or "+" listens on every interface.
    /// </summary>
    public class NancyHost : IDisposable
    {
        private readonly NancyEngine engine;
        private readonly Uri[] baseUris;
        private HttpListener listener;
        private Thread acceptThread;

        public NancyHost(DefaultNancyBootstrapper bootstrapper, params Uri[] baseUris)
        {
            if (bootstrapper == null) throw new ArgumentNullException("bootstrapper");
            if (baseUris == null || baseUris.Length == 0) throw new ArgumentException("At least one base URI is required.", "baseUris");
            this.baseUris = baseUris;
            engine = bootstrapper.GetEngine();
        }

        public void Start()
        {
            if (listener != null) return;
            listener = new HttpListener();
            foreach (var uri in baseUris) listener.Prefixes.Add(Prefix(uri));
            listener.Start();
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "NancyHost" };
            acceptThread.Start(listener);
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); }
            catch (ObjectDisposedException) { }
        }

        public void Dispose() { Stop(); }

        private static string Prefix(Uri uri)
        {
            var host = uri.Host == "0.0.0.0" || uri.Host == "*" ? "+" : uri.Host;
            var path = uri.AbsolutePath.EndsWith("/") ? uri.AbsolutePath : uri.AbsolutePath + "/";
            return uri.Scheme + "://" + host + ":" + uri.Port + path;
        }

        private void AcceptLoop(object state)
        {
            var l = (HttpListener)state;
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception)
                {
                    if (!l.IsListening) return;   // stopped
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Process(ctx));
            }
        }

        private void Process(HttpListenerContext ctx)
        {
            try
            {
                var request = ToNancyRequest(ctx.Request);
                var response = engine.HandleRequest(request).Response
                               ?? new Response { StatusCode = HttpStatusCode.NotFound };
                Write(response, ctx.Response, request.Method == "HEAD");
            }
            catch (InvalidOperationException)
            {
                // Mono's HttpListener has already answered this request itself (e.g. 411 for a POST
                // without Content-Length); nothing more can be sent.
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("NancyHost: " + ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " failed: " + ex);
                try
                {
                    ctx.Response.StatusCode = 500;
                    ctx.Response.Close();
                }
                catch (Exception) { }
            }
        }

        private Request ToNancyRequest(HttpListenerRequest r)
        {
            var url = new Url
            {
                Scheme = r.Url.Scheme,
                HostName = r.Url.Host,
                Port = r.Url.Port,
                Query = r.Url.Query,
            };
            // Split the path into the base path of the matching prefix and the app-relative rest.
            var fullPath = Uri.UnescapeDataString(r.Url.AbsolutePath);
            var basePath = baseUris.Select(u => u.AbsolutePath.TrimEnd('/'))
                .Where(b => b.Length > 0 && fullPath.StartsWith(b, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(b => b.Length).FirstOrDefault() ?? "";
            url.BasePath = basePath;
            url.Path = fullPath.Substring(basePath.Length);
            if (!url.Path.StartsWith("/")) url.Path = "/" + url.Path;

            var headers = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in r.Headers.AllKeys) headers[name] = new[] { r.Headers[name] };

            string ip = null;
            try { ip = r.RemoteEndPoint == null ? null : r.RemoteEndPoint.Address.ToString(); }
            catch (Exception) { }   // Mono: the connection may already be gone
            return new Request(r.HttpMethod, url, r.HasEntityBody ? r.InputStream : null, headers, ip);
        }

        private static void Write(Response response, HttpListenerResponse target, bool headOnly)
        {
            // The body is produced into memory first: the Contents delegate may close its stream,
            // and the length is then known.
            var body = response.GetBodyBytes();
            target.StatusCode = (int)response.StatusCode;
            if (!string.IsNullOrEmpty(response.ContentType)) target.ContentType = response.ContentType;
            foreach (var h in response.Headers)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) target.ContentType = h.Value;
                else if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                else
                {
                    try { target.Headers[h.Key] = h.Value; }
                    catch (ArgumentException) { }   // a header HttpListener does not let us set
                }
            }
            target.ContentLength64 = headOnly ? 0 : body.Length;
            try
            {
                if (!headOnly && body.Length > 0) target.OutputStream.Write(body, 0, body.Length);
                target.Close();
            }
            catch (Exception) { }   // the client went away
        }
    }
}
