// Stand-in for Nancy 1.x written for this project (Dradetix): the members its code uses, not Nancy's source.
using System;
using System.Collections.Generic;
using System.IO;

namespace Nancy
{
    public interface INancyModule
    {
        NancyContext Context { get; set; }
        Request Request { get; }
        BeforePipeline Before { get; set; }
        AfterPipeline After { get; set; }
    }

    /// <summary>One route as declared by a module: verb, path pattern and action.</summary>
    public class RouteDefinition
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public Func<dynamic, dynamic> Action { get; set; }
    }

    /// <summary>
    /// Base of every module. The constructor declares routes (`Get["api/x/{id}"] = x => ...`);
    /// the host creates a new instance for each request.
    /// </summary>
    public abstract class NancyModule : INancyModule
    {
        private readonly List<RouteDefinition> routes = new List<RouteDefinition>();

        protected NancyModule()
        {
            Get = new RouteBuilder("GET", routes);
            Post = new RouteBuilder("POST", routes);
            Put = new RouteBuilder("PUT", routes);
            Delete = new RouteBuilder("DELETE", routes);
            Before = new BeforePipeline();
            After = new AfterPipeline();
            Response = new DefaultResponseFormatter(() => Context);
            View = new ViewRenderer();
        }

        public RouteBuilder Get { get; private set; }
        public RouteBuilder Post { get; private set; }
        public RouteBuilder Put { get; private set; }
        public RouteBuilder Delete { get; private set; }

        public NancyContext Context { get; set; }
        public Request Request { get { return Context == null ? null : Context.Request; } }
        public IResponseFormatter Response { get; private set; }
        public ViewRenderer View { get; private set; }
        public BeforePipeline Before { get; set; }
        public AfterPipeline After { get; set; }

        public IEnumerable<RouteDefinition> Routes { get { return routes; } }
    }

    /// <summary>`Get["path"] = x => ...` adds a route.</summary>
    public class RouteBuilder
    {
        private readonly string method;
        private readonly List<RouteDefinition> routes;

        public RouteBuilder(string method, List<RouteDefinition> routes)
        {
            this.method = method;
            this.routes = routes;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set { routes.Add(new RouteDefinition { Method = method, Path = path, Action = value }); }
        }
    }

    /// <summary>`View["index.html"]`: the static file from the root path (or root/views), as text/html.</summary>
    public class ViewRenderer
    {
        public Response this[string name]
        {
            get
            {
                var root = new DefaultRootPathProvider().GetRootPath();
                foreach (var candidate in new[] { Path.Combine(root, name), Path.Combine(root, "views", name) })
                {
                    if (!File.Exists(candidate)) continue;
                    var response = MimeTypes.FileResponse(candidate);
                    if (response.ContentType.StartsWith("text/")) response.ContentType += "; charset=utf-8";
                    return response;
                }
                return new Response { StatusCode = HttpStatusCode.NotFound };
            }
        }
    }
}
