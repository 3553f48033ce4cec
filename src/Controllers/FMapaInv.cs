/*
 * Serves the GET endpoint api/fmapainv, which returns an inventory sheet of item quantities as a
 * PDF or Excel download. GetDoc reads the query string, checks the token and parses the numeric
 * filters, then passes them to Processa. Processa loads the configuration and, if an entity is
 * given, its name. It gets the item quantities from MapasService, sorts them by Localizacao, and
 * builds either a spreadsheet through CriarExcel or a FichaInventario PDF. GetDoc writes the
 * returned bytes into the response, with a content type and file name that match the format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using Nancy.ModelBinding;
using Nancy.Authentication.Stateless;
using Nancy.Security;

using Dradetix.Models;
using Dradetix.Services;

using Nancy;
using System.Data;

using InvDAL;
using InvDAL.DAL;

using NPOI.SS.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.UserModel;

using Relatorios.Inventario;
using InovarMais.Reporting;
using ManageExcel;
using NPOI.SS.Formula.Functions;

namespace Dradetix.Controllers
{
    public class FMapaInv : NancyModule
    {
        public FMapaInv()
        {
            Get["api/fmapainv"] = x => GetDoc();
        }

        public Response GetDoc()
        {
            string tk = Request.Query.tk;
            string nEntStr = Request.Query.nent;
            string formato = Request.Query.xls;
            string idEdificioStr = Request.Query.edificio;
            string idPisoStr = Request.Query.piso;
            string idSalaStr = Request.Query.sala;

            // A null result ends the request with 401 before any parsing or data access happens.
            var dadosToken = Utils.VerificaAuthToken(tk);

            if (dadosToken == null)
            {
                return Utils.EnviarMensagemErro("Requer autenticação", null, HttpStatusCode.Unauthorized);
            }

            // Only the exact value "1" selects Excel; a missing xls, "0" or "true" all give a PDF.
            bool excel = false;
            if (formato != null)
            {
                if (formato == "1")
                    excel = true;
            }

            // Each filter falls back to 0 when its value is missing or fails Utils.IsDigit, and
            // that 0 is passed on unchanged; for example, nent=abc gives nEntidade 0.
            int nEntidade = 0;
            if (Utils.IsDigit(nEntStr))
            {
                nEntidade = Convert.ToInt32(nEntStr);
            }
            int IdEdificio = 0;
            if (Utils.IsDigit(idEdificioStr))
            {
                IdEdificio = Convert.ToInt32(idEdificioStr);
            }
            int IdPiso = 0;
            if (Utils.IsDigit(idPisoStr))
            {
                IdPiso = Convert.ToInt32(idPisoStr);
            }
            int IdSala = 0;
            if (Utils.IsDigit(idSalaStr))
            {
                IdSala = Convert.ToInt32(idSalaStr);
            }

            byte[] ficheiro = null;

            ficheiro = Processa(nEntidade, excel, IdEdificio, IdPiso, IdSala);

            // A null report is answered with 400 instead of an empty file.
            if (ficheiro == null)
            {
                return Utils.EnviarMensagemErro("Erro. Relatório Nulo", null, HttpStatusCode.BadRequest);
            }

            // When the xls flag is not "1", Processa gives the sheet as PDF.
            var response = new Response();
            string nomeFicheiro = "FInventario.pdf";
            response.ContentType = "application/pdf";
            if (excel)
            {
                nomeFicheiro = "FInventario.xls";
                response.ContentType = "application/vnd.ms-excel";
            }

            response.Headers.Add("Content-Disposition", string.Format("{0};FileName=\"{1}\"", "attachment", nomeFicheiro));
            // The delegate runs later, when Nancy writes the body, and reads the captured ficheiro
            // then. Disposing the BinaryWriter also closes the response stream.
            response.Contents = stream =>
            {
                using (var binaryWriter = new BinaryWriter(stream))
                {
                    binaryWriter.Write(ficheiro);
                }
                return;
            };

            response.AsAttachment(nomeFicheiro, response.ContentType);

            return response;
        }

        private byte[] Processa(int Nent, bool excel, int IdEdificio, int IdPiso, int IdSala)
        {
            InvDAL.DAL.InventarioService svcInv;

            svcInv = new InvDAL.DAL.InventarioService();
            // Only NomeEscola is read from the configuration, and it is used only in the PDF.
            InvDAL.DAL.I_Configuracao config = svcInv.CarregaConfiguracoes();

            FichaInventario.Dados dados = new FichaInventario.Dados();
            dados.ABATE = false;
            string nomeEscola = config.NomeEscola;
            string nomeEntidade = "";

            // Zero means no entity was given, so the entity name lookup is skipped.
            if (Nent > 0)
            {
                I_Entidade entidade = svcInv.CarregaEntidadePorPk(Nent);
                nomeEntidade = entidade.NomeEntidade;
            }

            MapasService svc = new MapasService();
            
            // The list is filtered by the same four ids that GetDoc parsed, including any that are
            // zero.
            var lista = svc.CriarMapaBensQuantidades(Nent, IdEdificio, IdPiso, IdSala);

            // OrderBy is stable, so items that share a Localizacao keep the order the service
            // returned and end up next to each other.
            lista = lista.OrderBy(x => x.Localizacao).ToList();

            // The Excel path returns before dados is filled, so the school and entity names appear
            // only in the PDF.
            if (excel)
                return CriarExcel(lista);

            dados.NomeEscola = nomeEscola;
            dados.NomeEntidade = nomeEntidade;
            // Each inventory item becomes one Bem row holding its quantity, name, location and
            // classification.
            foreach (CInventario item in lista)
                dados.ListaBens.Add(new FichaInventario.Dados.Bem { Quantidade = item.QuantidadeExistente, Descricao = item.Nome, Localizacao = item.Localizacao, Classificacao = item.Classificacao });
            return new FichaInventario(dados).ToPDF();
        }

        /// <summary>
        /// Builds a single sheet with one header row and then one row per item in list order. All
        /// four columns are text cells, and the quantity is turned into a string by concatenation.
        /// </summary>
        public byte[] CriarExcel(List<CInventario> Lista)
        {
            PretyXLS xls = new PretyXLS();
            xls.CreatSingleShet("Ficha de Inventário");

            List<PretyXLS.Cell> cells = new List<PretyXLS.Cell>();
            cells.Add(new PretyXLS.Cell("Quant.", 1, 64, HorizontalAlignment.General));
            cells.Add(new PretyXLS.Cell("Descrição", 1, 64, HorizontalAlignment.General));
            cells.Add(new PretyXLS.Cell("Localização", 1, 64, HorizontalAlignment.General));
            cells.Add(new PretyXLS.Cell("Classificação", 1, 64, HorizontalAlignment.General));

            xls.AddRow(cells.ToArray(), 10, 0);

            for (int i = 0; i < Lista.Count; i++)
            {
                CInventario item = Lista[i];

                cells = new List<PretyXLS.Cell>();
                cells.Add(new PretyXLS.Cell(item.QuantidadeExistente + "", 1, 64, HorizontalAlignment.General));
                cells.Add(new PretyXLS.Cell(item.Nome, 1, 64, HorizontalAlignment.General));
                cells.Add(new PretyXLS.Cell(item.Localizacao, 1, 64, HorizontalAlignment.General));
                cells.Add(new PretyXLS.Cell(item.Classificacao, 1, 64, HorizontalAlignment.General));

                xls.AddRow(cells.ToArray(), 10, 0);
            }

            // Column 0 (Quant.) keeps its default width, while the three text columns are widened.
            xls.SetColumnSize(1, 10000);
            xls.SetColumnSize(2, 14000);
            xls.SetColumnSize(3, 14000);

            return xls.AsByteArray();
        }
    }
}
