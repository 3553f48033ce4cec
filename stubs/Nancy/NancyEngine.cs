// Stand-in for Nancy 1.x written for this project (Dradetix): the members its code uses, not Nancy's source.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Nancy.Bootstrapper;
using Nancy.Conventions;

namespace Nancy
{
    /// <summary>
    /// Handles one request: static content conventions, BeforeRequest hooks, the module's Before hooks
    /// (RequiresAuthentication), the route, the module's After hooks, then AfterRequest hooks.
    /// An exception anywhere goes to OnError; the first non-null handler result answers, otherwise 500.
    /// </summary>
    public class NancyEngine
    {
        private readonly RouteTable routes;
        private readonly IPipelines pipelines;
        private readonly NancyConventions conventions;
        private readonly string rootPath;

        internal NancyEngine(RouteTable routes, IPipelines pipelines, NancyConventions conventions, string rootPath)
        {
            this.routes = routes;
            this.pipelines = pipelines;
            this.conventions = conventions;
            this.rootPath = rootPath;
        }

        public NancyContext HandleRequest(Request request)
        {
            var context = new NancyContext { Request = request };
            try
            {
                Response response = null;
                foreach (var convention in conventions.StaticContentsConventions)
                {
                    response = convention(context, rootPath);
                    if (response != null) break;
                }
                if (response == null) response = pipelines.BeforeRequest.Invoke(context);
                context.Response = response ?? Dispatch(context);
                pipelines.AfterRequest.Invoke(context);
            }
            catch (Exception ex)
            {
                context.Response = HandleError(context, ex);
            }
            return context;
        }

        private Response Dispatch(NancyContext context)
        {
            var request = context.Request;
            bool pathKnown;
            // HEAD requests run the matching GET route, and this stub keeps that route's body in
            // the response. Nancy itself wraps the response in a HeadResponse, which sends no
            // body.
            var match = routes.Match(request.Method == "HEAD" ? "GET" : request.Method, request.Path, out pathKnown);
            // Both the 404 and the 405 here are bare responses with no body. Nancy's default
            // status code handler renders an error page for a 404.
            if (match == null)
                return new Response { StatusCode = pathKnown ? HttpStatusCode.MethodNotAllowed : HttpStatusCode.NotFound };

            NancyModule module;
            try { module = (NancyModule)Activator.CreateInstance(match.Route.ModuleType); }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            module.Context = context;
            context.Parameters = match.Parameters;

            var response = module.Before.Invoke(context);
            if (response == null)
            {
                var route = module.Routes.First(r => r.Method == match.Route.Method && r.Path == match.Route.Path);
                response = Response.From(route.Action(match.Parameters));
            }
            context.Response = response;
            module.After.Invoke(context);
            return context.Response;
        }

        private Response HandleError(NancyContext context, Exception ex)
        {
            try
            {
                var result = pipelines.OnError.Invoke(context, ex);
                if (result != null) return Response.From(result);
                Console.Error.WriteLine("Unhandled error on " + context.Request.Method + " " + context.Request.Path + ": " + ex);
            }
            catch (Exception handlerError)
            {
                Console.Error.WriteLine("The OnError handler failed on " + context.Request.Path + ": " + handlerError
                                        + Environment.NewLine + "Original error: " + ex);
            }
            // When no OnError handler gives a result, this stub writes the error to standard error
            // and returns a bare 500. Nancy instead passes the error to its status code handlers,
            // and the default handler renders an error page.
            return new Response { StatusCode = HttpStatusCode.InternalServerError };
        }
    }

    /// <summary>
    /// All routes of all modules. Paths ignore case and leading/trailing slashes; `{name}` captures one
    /// segment; among matches of the same length, literal segments win over captures (leftmost first).
    /// </summary>
    internal class RouteTable
    {
        internal class Entry
        {
            public Type ModuleType;
            public string Method;
            public string Path;
            public string[] Segments;
        }

        internal class RouteMatch
        {
            public Entry Route;
            public DynamicDictionary Parameters;
        }

        private readonly List<Entry> entries = new List<Entry>();

        private static readonly string[] FrameworkPrefixes =
            { "System", "Microsoft", "mscorlib", "netstandard", "Mono.", "Newtonsoft", "Npgsql", "xunit", "Stubs" };

        /// <summary>Finds the modules in the given assembly and in the other loaded non-framework assemblies.</summary>
        public static RouteTable Build(Assembly primary)
        {
            var assemblies = new List<Assembly> { primary };
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var name = a.GetName().Name;
                if (a.IsDynamic || assemblies.Contains(a) || FrameworkPrefixes.Any(p => name.StartsWith(p, StringComparison.OrdinalIgnoreCase))) continue;
                assemblies.Add(a);
            }

            var table = new RouteTable();
            var moduleTypes = assemblies.SelectMany(LoadableTypes)
                .Where(t => typeof(NancyModule).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                            && t.GetConstructor(Type.EmptyTypes) != null)
                .Distinct().OrderBy(t => t.FullName, StringComparer.Ordinal);
            foreach (var type in moduleTypes)
            {
                NancyModule module;
                try { module = (NancyModule)Activator.CreateInstance(type); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Nancy: module " + type.FullName + " skipped, its constructor failed: " + (ex.InnerException ?? ex));
                    continue;
                }
                foreach (var r in module.Routes)
                    table.entries.Add(new Entry { ModuleType = type, Method = r.Method, Path = r.Path, Segments = Split(r.Path) });
            }
            return table;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
            catch (Exception) { return Enumerable.Empty<Type>(); }
        }

        private static string[] Split(string path)
        {
            return (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool IsCapture(string segment)
        {
            return segment.Length > 2 && segment[0] == '{' && segment[segment.Length - 1] == '}';
        }

        public int Count { get { return entries.Count; } }

        /// <summary>The best route for method and path, or null. pathKnown tells whether another verb matches.</summary>
        public RouteMatch Match(string method, string path, out bool pathKnown)
        {
            pathKnown = false;
            var segments = Split(path);
            RouteMatch best = null;
            string bestScore = null;
            foreach (var e in entries)
            {
                if (e.Segments.Length != segments.Length) continue;
                var parameters = new DynamicDictionary();
                var score = new char[segments.Length];
                bool ok = true;
                for (int i = 0; i < segments.Length && ok; i++)
                {
                    if (IsCapture(e.Segments[i]))
                    {
                        parameters[e.Segments[i].Substring(1, e.Segments[i].Length - 2)] = segments[i];
                        score[i] = '0';
                    }
                    else
                    {
                        ok = string.Equals(e.Segments[i], segments[i], StringComparison.OrdinalIgnoreCase);
                        score[i] = '1';
                    }
                }
                if (!ok) continue;
                pathKnown = true;
                if (e.Method != method) continue;
                var s = new string(score);
                if (best == null || Better(s, bestScore))
                {
                    best = new RouteMatch { Route = e, Parameters = parameters };
                    bestScore = s;
                }
            }
            return best;
        }

        // More literal segments win; on a tie, the literal that comes first wins. Equal scores keep the first route.
        private static bool Better(string a, string b)
        {
            int la = a.Count(c => c == '1'), lb = b.Count(c => c == '1');
            return la != lb ? la > lb : string.CompareOrdinal(a, b) > 0;
        }
    }
}
