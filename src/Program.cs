using Nancy.Hosting.Self;
using System;
using System.Configuration;
using System.Threading;

namespace Dradetix
{
    /// <summary>
    /// Starts the web API on the address of the appSetting "Url" and serves until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = ConfigurationManager.AppSettings["Url"];
            if (string.IsNullOrWhiteSpace(url))
                url = "http://localhost:8080/";
            var parar = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; parar.Set(); };
            using (var host = new NancyHost(new CustomBootstrapper(), new Uri(url)))
            {
                host.Start();
                Console.WriteLine("Dradetix a servir em " + url);
                parar.WaitOne();
            }
        }
    }
}
