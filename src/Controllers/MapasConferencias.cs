/*
 * Serves two GET endpoints that build conference map reports and return them as downloadable
 * files. Each route passes its {id} segment to a handler. The handler checks the tk query token,
 * gets report data from MapasService, renders bytes with ImprimirService and wraps them in a file
 * response. A rejected token returns 401 before either service is created, and a null render
 * result returns 400.
 */
using Dradetix.Models;
using Dradetix.Services;
using System;
using static Dradetix.Services.Utils;

namespace Dradetix.Controllers
{
    public class MapasConferencias : Nancy.NancyModule
    {
        public MapasConferencias()
        {
            // The {id} segment is converted to int on assignment and used as the conference
            // identifier.
            Get["api/mapasconferencias/{id}"] = x =>
            {
                int Id = x.id;
                return (ImprimeMapaConf(Id));
            };
            Get["api/mapasconferencias/erros/{id}"] = x =>
            {
                // The same {id} segment is read here as a civil year for the errors report.
                int AnoCivil = x.id;
                return (ImprimeMapaErrosConf(AnoCivil));
            };
        }
        public Nancy.Response ImprimeMapaConf(int Id)
        {
            string excel = Request.Query.excel;
            //Verificar AuthToken
            if (Utils.VerificaAuthToken(Request.Query.tk) == null)
            {
                 return EnviarMensagemErro("Requer autenticação", null, Nancy.HttpStatusCode.Unauthorized);
            }

            bool btExportarEmExcel = false;
            // Only the exact value "1" selects Excel. A missing excel parameter or any other
            // value, such as "true", falls back to PDF.
            if (excel != null && excel == "1")
            {
                btExportarEmExcel = true;
            }
            MapasService mapService = new MapasService();

            ImprimirService imprimirSrv = new ImprimirService();

            byte[] report = null;
            // The same conference data feeds both the Excel and the PDF renderer.
            CInfoConferencia infoConf = mapService.ImprimeMapaConferencias(Id);
            if (btExportarEmExcel)
            {
                report = imprimirSrv.CriarExcelConferencias(infoConf);
            }
            else
            {
                report = imprimirSrv.GeraMapaConf(infoConf);

            }
            // A null result from either renderer is reported as 400 instead of sending an empty
            // file.
            if (report == null)
            {
                return EnviarMensagemErro("Erro. Relatorio Invalido",null, Nancy.HttpStatusCode.BadRequest);
            }

            if (btExportarEmExcel)
            {
                // SendFile comes from the static Utils import and takes the bytes, the download
                // name and the file type.
                return SendFile(report, "ConferenciaBens.xls", Dradetix.Services.Utils.TipoFicheiro.Excel);
            }
            else
            {
                return SendFile(report, "ConferenciaBens.pdf", Dradetix.Services.Utils.TipoFicheiro.PDF);
            }

        }

        public Nancy.Response ImprimeMapaErrosConf(int AnoCivil)
        {
            string excel = Request.Query.excel;
            //Verificar AuthToken
            if (Utils.VerificaAuthToken(Request.Query.tk) == null)
            {
                return EnviarMensagemErro("Requer autenticação", null, Nancy.HttpStatusCode.Unauthorized);
            }

            bool btExportarEmExcel = false;
            if (excel != null && excel == "1")
            {
                btExportarEmExcel = true;
            }
            MapasService mapService = new MapasService();

            ImprimirService imprimirSrv = new ImprimirService();

            byte[] report = null;
            CInfoErrosConferencia cieConfs = mapService.ImprimeMapaErrosConferencias(AnoCivil);
            if (btExportarEmExcel)
            {
                report = null;
            }
            else
            {
                report = imprimirSrv.GeraMapaErrosConf(cieConfs);
            }
            if (report == null)
            {
                return EnviarMensagemErro("Erro. Relatorio Invalido", null, Nancy.HttpStatusCode.BadRequest);
            }
            // The response is assembled by hand here, with the PDF name and content type as
            // defaults.
            Nancy.Response response = new Nancy.Response();
            string fileName = "ErrosConferenciaBens.pdf";
            response.ContentType = "application/pdf";

            if (btExportarEmExcel)
            {
                fileName = "ErrosConferenciaBens.xls";
                response.ContentType = "application/vnd.ms-excel";
            }

            response.Headers.Add("Content-Disposition", String.Format("{0};FileName=\"{1}\"", "attachment", fileName));
            // Contents is a delegate run when Nancy writes the body. Disposing the BinaryWriter
            // also closes the output stream.
            response.Contents = stream =>
            {
                using (var writer = new System.IO.BinaryWriter(stream))
                {
                    writer.Write(report);
                }
            };
            // AsAttachment receives the same file name and content type already set above.
            response.AsAttachment(fileName,response.ContentType);
            return response;
        }
    }
}
