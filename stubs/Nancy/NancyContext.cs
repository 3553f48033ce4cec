// Stand-in for Nancy 1.x written for this project (Dradetix): the members its code uses, not Nancy's source.
using System;
using System.Collections.Generic;
using Nancy.Security;

namespace Nancy
{
    /// <summary>Everything about one request while it is being handled.</summary>
    public class NancyContext
    {
        public NancyContext()
        {
            Items = new Dictionary<string, object>();
            Parameters = new DynamicDictionary();
        }

        public Request Request { get; set; }
        public Response Response { get; set; }
        /// <summary>Set by the stateless-authentication hook; null for anonymous requests.</summary>
        public IUserIdentity CurrentUser { get; set; }
        public IDictionary<string, object> Items { get; private set; }
        /// <summary>The captured route values of the matched route.</summary>
        public dynamic Parameters { get; set; }
    }

    /// <summary>Hooks run before a route; the first one to return a Response answers the request.</summary>
    public class BeforePipeline
    {
        private readonly List<Func<NancyContext, Response>> items = new List<Func<NancyContext, Response>>();

        public IEnumerable<Func<NancyContext, Response>> PipelineItems { get { return items; } }
        public void AddItemToStartOfPipeline(Func<NancyContext, Response> item) { items.Insert(0, item); }
        public void AddItemToEndOfPipeline(Func<NancyContext, Response> item) { items.Add(item); }

        public static BeforePipeline operator +(BeforePipeline p, Func<NancyContext, Response> item)
        {
            p.AddItemToEndOfPipeline(item);
            return p;
        }

        public static BeforePipeline operator +(BeforePipeline p, Action<NancyContext> item)
        {
            p.AddItemToEndOfPipeline(ctx => { item(ctx); return null; });
            return p;
        }

        public Response Invoke(NancyContext context)
        {
            foreach (var item in items.ToArray())
            {
                var r = item(context);
                if (r != null) return r;
            }
            return null;
        }
    }

    /// <summary>Hooks run after a route, in order; they may change context.Response.</summary>
    public class AfterPipeline
    {
        private readonly List<Action<NancyContext>> items = new List<Action<NancyContext>>();

        public IEnumerable<Action<NancyContext>> PipelineItems { get { return items; } }
        public void AddItemToStartOfPipeline(Action<NancyContext> item) { items.Insert(0, item); }
        public void AddItemToEndOfPipeline(Action<NancyContext> item) { items.Add(item); }

        public static AfterPipeline operator +(AfterPipeline p, Action<NancyContext> item)
        {
            p.AddItemToEndOfPipeline(item);
            return p;
        }

        public void Invoke(NancyContext context)
        {
            foreach (var item in items.ToArray()) item(context);
        }
    }

    /// <summary>Error handlers, in order; the first non-null result answers the request.</summary>
    public class ErrorPipeline
    {
        private readonly List<Func<NancyContext, Exception, dynamic>> items = new List<Func<NancyContext, Exception, dynamic>>();

        public IEnumerable<Func<NancyContext, Exception, dynamic>> PipelineItems { get { return items; } }
        public void AddItemToStartOfPipeline(Func<NancyContext, Exception, dynamic> item) { items.Insert(0, item); }
        public void AddItemToEndOfPipeline(Func<NancyContext, Exception, dynamic> item) { items.Add(item); }

        public static ErrorPipeline operator +(ErrorPipeline p, Func<NancyContext, Exception, dynamic> item)
        {
            p.AddItemToEndOfPipeline(item);
            return p;
        }

        /// <summary>Returns the first non-null handler result, or null. A throwing handler propagates.</summary>
        public object Invoke(NancyContext context, Exception ex)
        {
            foreach (var item in items.ToArray())
            {
                object r = item(context, ex);
                if (r != null) return r;
            }
            return null;
        }
    }
}

namespace Nancy.Bootstrapper
{
    /// <summary>The application-wide hooks handed to ApplicationStartup.</summary>
    public interface IPipelines
    {
        BeforePipeline BeforeRequest { get; set; }
        AfterPipeline AfterRequest { get; set; }
        ErrorPipeline OnError { get; set; }
    }

    public class Pipelines : IPipelines
    {
        public Pipelines()
        {
            BeforeRequest = new BeforePipeline();
            AfterRequest = new AfterPipeline();
            OnError = new ErrorPipeline();
        }

        public BeforePipeline BeforeRequest { get; set; }
        public AfterPipeline AfterRequest { get; set; }
        public ErrorPipeline OnError { get; set; }
    }
}
