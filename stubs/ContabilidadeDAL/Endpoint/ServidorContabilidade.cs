// Stands in for the accounting program's web API, the part Dradetix calls through the
// configured EPointContab: GET api/contasAnalitica/{AnoEconomico}/{AnoLetivo} answers the school
// year's active cost centres (DadosAnaliticaService) as JSON, keyed by code.
using System;
using System.Net;
using System.Text;
using System.Threading;
using ContabilidadeDAL.DAL;
using Newtonsoft.Json;

namespace ContabilidadeDAL.Endpoint
{
    public sealed class ServidorContabilidade : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>Starts serving on url (e.g. "http://localhost:8090/").</summary>
        public ServidorContabilidade(string url)
        {
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            new Thread(Servir) { IsBackground = true, Name = "ServidorContabilidade" }.Start();
        }

        private void Servir()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Responder(ctx));
            }
        }

        private static void Responder(HttpListenerContext ctx)
        {
            int status = 200;
            string corpo;
            try
            {
                string[] partes = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                int anoEconomico, anoLetivo;
                if (ctx.Request.HttpMethod == "GET" && partes.Length == 4 && partes[0].Equals("api", StringComparison.OrdinalIgnoreCase)
                    && partes[1].Equals("contasAnalitica", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(partes[2], out anoEconomico) && int.TryParse(partes[3], out anoLetivo))
                    corpo = JsonConvert.SerializeObject(new DadosAnaliticaService().GetContasAnalticaAtivas(1, anoLetivo));
                else
                {
                    status = 404;
                    corpo = "\"Não encontrado\"";
                }
            }
            catch (Exception ex)
            {
                status = 500;
                corpo = JsonConvert.SerializeObject(ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(corpo);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
