/*
 * Serves stored files as downloads over three GET routes: an inventory document by key, an
 * intervention attachment by key, and the embedded manual PDF. Each handler first checks the token
 * passed in the tk query parameter and returns null without loading anything when
 * Utils.VerificaAuthToken gives null. Otherwise the file's bytes and name go to Utils.SendFile.
 */
using Dradetix.Models;
using static Dradetix.Models.PlanoIntervencoes;
using Dradetix.Services;
using Nancy;

namespace Dradetix.Controllers
{
    public class DownloadDocController : NancyModule
    {

        public DownloadDocController() {

            Get["api/downloaddoc/{id}"] = x => {
                return GetDoc((int)x.id);
            };

            Get["api/downloaddoc/intervencoes/{id}"] = x => {
                return GetAnexoIntervencao((int)x.id);
            };

            Get["api/downloaddoc/manual"] = x => {
                return GetManualInventario();
            };
        }



        public Response GetDoc(int id) {
            var tk = Request.Query.tk;
            if (Utils.VerificaAuthToken(tk) == null) return null;

            // The document row is looked up by primary key, and its stored bytes and name are sent
            // as an octet stream whatever the file's real type.
            InvDAL.DAL.I_Documento doc = new InvDAL.DAL.InventarioService().CarregaDocumentoPk(id);

            return Utils.SendFile(
                            doc.Documento,
                            doc.NomeDocumento,
                                Utils.TipoFicheiro.OctetStream
                            );
        }


        public Response GetAnexoIntervencao(int id)
        {
            var tk = Request.Query.tk;
            if (Utils.VerificaAuthToken(tk) == null) return null;

            OcorrenciasService s = new OcorrenciasService();

            // Intervention attachments come from the occurrences service rather than the inventory
            // layer, but they are sent the same way as an octet stream.
            Dradetix.Models.PlanoIntervencoes.DocumentoAnexo doc = s.GetDadosAnexosIntervencao(id);


            

            return Utils.SendFile(
                doc.Anexo,
                doc.NomeFicheiro,
                    Utils.TipoFicheiro.OctetStream
                );
        }

        /// <summary>
        /// Devolve o Manual de utilização do INovar
        /// </summary>
        /// <returns></returns>
        public Response GetManualInventario()
        {
            var tk = Request.Query.tk;
            if (Utils.VerificaAuthToken(tk) == null) return null;

            // The manual is read from an embedded resource in the Dradetix.Manuais namespace, so
            // it ships inside the assembly and is typed as PDF rather than a generic stream.
            return Utils.SendFile(
                    Utils.LoadEmbedded("Dradetix.Manuais", "Manual_Inovar_Inventario_11-2021.pdf"),
                        "Manual_Inovar_Inventario_11-2021.PDF",
                        Utils.TipoFicheiro.PDF
                    );
        }
    }
}
