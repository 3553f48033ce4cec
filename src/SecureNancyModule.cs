/*
 * Base classes for route modules: both add no-cache and Expires -1 headers to every response so
 * clients don't cache results. SecureNancyModule also requires an authenticated user, which the
 * bootstrapper's stateless authentication supplies as a UserIdentity.
 */
using System.Collections.Generic;
using Nancy;
using Nancy.Security;

public class NoSecureNancyModule : NancyModule
{
    public NoSecureNancyModule()
    {
        After.AddItemToEndOfPipeline(c => c.Response.Headers.Add("Cache-Control", "no-cache"));
        After.AddItemToEndOfPipeline(c => c.Response.Headers.Add("Expires", "-1"));
    }
}

public class SecureNancyModule : NancyModule
{


    public SecureNancyModule()
    {
        //Enabling Stateless Authentication for this module
        this.RequiresAuthentication();
        // These headers are added at the end of the After pipeline, so they apply to each response
        // this module returns.
        After.AddItemToEndOfPipeline(c => c.Response.Headers.Add("Cache-Control", "no-cache"));
        After.AddItemToEndOfPipeline(c => c.Response.Headers.Add("Expires", "-1"));
        
    }
}

public class UserIdentity : IUserIdentity
{
    public string UserName { get; set; }
    public IEnumerable<string> Claims { get; set; }
    public string TipoUtilizador { get; set; }
}
