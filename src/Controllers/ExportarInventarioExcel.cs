/*
 * Serves the inventory as an Excel download on GET. The query-string token "tk" is checked first,
 * and a failed check returns 401. MapasService then builds the document, with a variant for tokens
 * whose user type is "Inovar". A null document returns 400; otherwise its bytes are streamed back
 * as an attachment.
 */
using System.IO;
using InvDAL.DAL;
using Nancy;
using Newtonsoft.Json;
using Dradetix.Models;
using Dradetix.Services;

namespace Dradetix.Controllers
{
    public class ExportarInventarioExcel : NancyModule
    {
        public ExportarInventarioExcel()
        {
            Get["api/ExportarInventarioExcel"] = x => ProcessarDoc();
        }
        public Response ProcessarDoc()
        {
            var dadosToken = Utils.VerificaAuthToken((string)Request.Query.tk);
            if (dadosToken == null)
            {
                return Utils.EnviarMensagemErro("Requer autenticação", null, HttpStatusCode.Unauthorized);
            }
            new InventarioService();
            var mapas = new MapasService();
            // The comparison is exact and case-sensitive, so only the literal "Inovar" selects
            // that variant.
            var isInovar = dadosToken.TipoUt == "Inovar";

            var document = mapas.GerarInventarioExcel(isInovar);

            if (document == null)
            {
                return Utils.EnviarMensagemErro("Não Existem dados", null, HttpStatusCode.BadRequest);
            }
            
            var response = new Response();
            string fileName = "Inventario.xls";
            
            response.ContentType = "application/vnd.ms-excel";
            response.Headers.Add("Content-Disposition", string.Format("{0};FileName=\"{1}\"", "attachment", fileName));

            // Nancy runs this delegate later, when it writes the body, so the captured document is
            // serialized only then.
            response.Contents = stream =>
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(document.ToArray());
                }
            };
            response.AsAttachment(fileName, response.ContentType);

            return response;
        }
        
    }
}
