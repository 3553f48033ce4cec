// Stand-in for Nancy 1.x (with Nancy.Authentication.Stateless) written for this project (Dradetix):
// the members its code uses, not Nancy's source.
using System;
using System.Collections.Generic;
using Nancy.Bootstrapper;
using Nancy.Security;

namespace Nancy.Security
{
    /// <summary>The signed-in user (implemented by the project's UserIdentity).</summary>
    public interface IUserIdentity
    {
        string UserName { get; }
        IEnumerable<string> Claims { get; }
    }

    public static class ModuleSecurity
    {
        /// <summary>Answers 401 (empty body) before any route of the module runs, unless a user with a
        /// non-blank UserName is signed in.</summary>
        public static void RequiresAuthentication(this INancyModule module)
        {
            module.Before.AddItemToEndOfPipeline(ctx =>
                ctx.CurrentUser == null || string.IsNullOrWhiteSpace(ctx.CurrentUser.UserName)
                    ? new Response { StatusCode = HttpStatusCode.Unauthorized }
                    : null);
        }
    }
}

namespace Nancy.Authentication.Stateless
{
    public class StatelessAuthenticationConfiguration
    {
        public StatelessAuthenticationConfiguration(Func<NancyContext, IUserIdentity> getUserIdentity)
        {
            if (getUserIdentity == null) throw new ArgumentNullException("getUserIdentity");
            GetUserIdentity = getUserIdentity;
        }

        public Func<NancyContext, IUserIdentity> GetUserIdentity { get; private set; }
    }

    public static class StatelessAuthentication
    {
        /// <summary>Adds a BeforeRequest hook that sets ctx.CurrentUser from the configuration's function.
        /// If the function throws, the request stays anonymous.</summary>
        public static void Enable(IPipelines pipelines, StatelessAuthenticationConfiguration configuration)
        {
            if (pipelines == null) throw new ArgumentNullException("pipelines");
            if (configuration == null) throw new ArgumentNullException("configuration");
            pipelines.BeforeRequest.AddItemToEndOfPipeline(ctx =>
            {
                try { ctx.CurrentUser = configuration.GetUserIdentity(ctx); }
                catch (Exception) { ctx.CurrentUser = null; }
                return null;
            });
        }
    }
}
