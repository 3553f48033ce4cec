// Stands in for the accounting program's web API (see ContabilidadeDAL.Endpoint): serves it on
// the appSetting "Url" from the database of the connection string "Contabilidade" until stopped.
using System;
using System.Configuration;
using System.Threading;
using ContabilidadeDAL.Endpoint;
using InovarMais.Core;
using InovarMais.Core.Shared;

namespace ContabilidadeEndpoint
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = ConfigurationManager.AppSettings["Url"];
            if (string.IsNullOrWhiteSpace(url))
                url = "http://localhost:8090/";
            SQL.SetConnectionString(BdItem.ContabilidadeBd, ConfigurationManager.ConnectionStrings["Contabilidade"].ConnectionString);
            var parar = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; parar.Set(); };
            using (new ServidorContabilidade(url))
            {
                Console.WriteLine("Contabilidade (stand-in) a servir em " + url);
                parar.WaitOne();
            }
        }
    }
}
