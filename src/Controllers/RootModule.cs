/*
 * Serves the index.html view when the site root is requested.
 */
using Nancy;

namespace Dradetix.Controllers
{
    public class RootModule : NancyModule
    {

        public RootModule()
        {
            Get["/"] = _ => View["index.html"];
        }

    }
}
