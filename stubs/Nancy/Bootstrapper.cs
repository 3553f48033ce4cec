// Stand-in for Nancy 1.x written for this project (Dradetix): the members its code uses, not Nancy's source.
using System;
using System.Collections.Generic;
using System.IO;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.TinyIoc;

namespace Nancy
{
    /// <summary>The application root: the program's base directory (index.html, app/, errors/).</summary>
    public class DefaultRootPathProvider
    {
        public string GetRootPath() { return AppDomain.CurrentDomain.BaseDirectory; }
    }

    /// <summary>
    /// Start-up of the application. Initialise() runs, once and in this order,
    /// ConfigureApplicationContainer, ConfigureConventions and ApplicationStartup, then finds the modules.
    /// </summary>
    public class DefaultNancyBootstrapper
    {
        private readonly object initLock = new object();
        private NancyEngine engine;

        public IPipelines Pipelines { get; private set; }
        public NancyConventions Conventions { get; private set; }
        public TinyIoCContainer Container { get; private set; }
        public string RootPath { get { return new DefaultRootPathProvider().GetRootPath(); } }

        protected virtual void ConfigureApplicationContainer(TinyIoCContainer container) { }

        /// <summary>The base serves &lt;root&gt;/Content at /Content.</summary>
        protected virtual void ConfigureConventions(NancyConventions nancyConventions)
        {
            nancyConventions.StaticContentsConventions.Add(StaticContentConventionBuilder.AddDirectory("Content", "Content"));
        }

        protected virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines) { }

        public void Initialise()
        {
            lock (initLock)
            {
                if (engine != null) return;
                Container = new TinyIoCContainer();
                Pipelines = new Pipelines();
                Conventions = new NancyConventions();
                ConfigureApplicationContainer(Container);
                ConfigureConventions(Conventions);
                ApplicationStartup(Container, Pipelines);
                var routes = RouteTable.Build(GetType().Assembly);
                engine = new NancyEngine(routes, Pipelines, Conventions, RootPath);
            }
        }

        /// <summary>The request handler (initialises the bootstrapper first if needed).</summary>
        public NancyEngine GetEngine()
        {
            Initialise();
            return engine;
        }
    }
}

namespace Nancy.TinyIoc
{
    /// <summary>Only a parameter type of ConfigureApplicationContainer/ApplicationStartup here.</summary>
    public class TinyIoCContainer
    {
    }
}

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        public NancyConventions() { StaticContentsConventions = new List<Func<NancyContext, string, Response>>(); }

        /// <summary>Each takes the context and the root path and returns a file reply or null.</summary>
        public IList<Func<NancyContext, string, Response>> StaticContentsConventions { get; set; }
    }

    public static class StaticContentConventionBuilder
    {
        /// <summary>
        /// Serves files under &lt;root&gt;/contentPath at /requestedPath/... (GET and HEAD; the request
        /// path prefix ignores case). Paths that would leave the folder are refused.
        /// </summary>
        public static Func<NancyContext, string, Response> AddDirectory(string requestedPath, string contentPath = null)
        {
            var prefix = "/" + requestedPath.Trim('/') + "/";
            var folderName = (contentPath ?? requestedPath).Trim('/');
            return (ctx, root) =>
            {
                var request = ctx.Request;
                if (request.Method != "GET" && request.Method != "HEAD") return null;
                if (!request.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
                var folder = Path.GetFullPath(Path.Combine(root, folderName));
                var relative = request.Path.Substring(prefix.Length).Replace('/', Path.DirectorySeparatorChar);
                var file = Path.GetFullPath(Path.Combine(folder, relative));
                if (!file.StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)) return null;
                return File.Exists(file) ? MimeTypes.FileResponse(file) : null;
            };
        }
    }
}
