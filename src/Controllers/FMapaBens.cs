/*
 * Serves a yearly asset map report over two Nancy GET routes. The first route checks a token from
 * the query string, and the second checks a Basic Authorization header against fixed credentials.
 * Both handlers read the year and flags from the query, then either build an Excel workbook
 * directly or call Processa or ProcessaComNumInv. Those two load the year's asset rows, split them
 * into pages of 1000 and render each page in parallel as PDF or Word bytes. The handlers zip those
 * byte arrays and stream the single resulting file back as an attachment.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Nancy;
using Dradetix.Services;
using InovarMais.Core;
using Dradetix.Models;
using System.Text;
using InovarMais.Reporting;
using InvDAL.DAL;
using Dradetix.Helpers;
using Relatorios.Inventario;
using MembershipRolesProfiles;

namespace Dradetix.Controllers
{
    /// <summary>
    /// Nancy module with no shared state: each request builds its own services and report objects
    /// inside the handler it reaches.
    /// </summary>
    public class FMapaBens : NancyModule
    {
        /// <summary>
        /// Maps both routes. The token route also accepts the excel flag, and the Basic-auth route
        /// also accepts the impword flag.
        /// </summary>
        public FMapaBens()
        {
            Get["api/fmapabens"] = x => GetDoc();
            Get["api/fmapabens/op1"] = x => GetDocOp1();
        }

        public Response GetDoc()
        {
            string sExcel = Context.Request.Query.excel;
            string sTK = Context.Request.Query.tk;
            string sAnoDoc = Context.Request.Query.ano;
            string sNumInv = Context.Request.Query.numinv;

            // A null user means the token did not resolve, and the request stops here with 401
            // before any data is loaded.
            var user = Utils.VerificaAuthToken(sTK);
            if (user == null)
            {
                return Utils.EnviarMensagemErro("Requer autenticação", null, HttpStatusCode.Unauthorized);
            }

            #region Validações

            int iANO = 0;
            // A missing or non-digit year leaves iANO at 0, as does the literal "0". All of these
            // get a 400 response.
            if (Utils.IsDigit(sAnoDoc)) iANO = Convert.ToInt32(sAnoDoc);
            if (iANO == 0)
            {
                return Utils.EnviarMensagemErro("Erro. Ano Inválido", null, HttpStatusCode.BadRequest);
            }
            #endregion

            // Only the exact value "1" turns on a flag. Any other value, or no value, leaves it
            // false.
            var bNumInv = false;
            if (sNumInv != null && sNumInv == "1") bNumInv = true;

            bool bExcel2007 = false;
            if (sExcel != null && sExcel == "1") bExcel2007 = true;

            bool bZip = false;
            byte[] ficheiro = null;

            List<byte[]> Lbytes = null;
            #region Sequencia
            // Excel takes precedence: with excel=1 the numinv flag is ignored and the workbook is
            // returned unzipped.
            if (bExcel2007)
            {
                ficheiro = CriarExcel(iANO);
            }
            else if (bNumInv)
            {
                Lbytes = this.ProcessaComNumInv(iANO, false);
                ficheiro = Utils.ZipFiles(Lbytes, "FMapaBens", "pdf");
                bZip = true;
            }
            else
            {
                Lbytes = this.Processa(iANO, false);
                ficheiro = Utils.ZipFiles(Lbytes, "FMapaBens", "pdf");
                bZip = true;
            }


            // Guards against a null from CriarExcel or ZipFiles before any response is built.
            if (ficheiro == null)
            {
                return Utils.EnviarMensagemErro("Erro. Relatório Nulo", null, HttpStatusCode.BadRequest);
            }

            var response = new Response();
            var filename = "FMapaBens.pdf";
            response.ContentType = "application/pdf";
            if (bExcel2007)
            {
                filename = "FMapaBens.xls";
                response.ContentType = "application/vnd.ms-excel";
            }
            // Both PDF branches set bZip, so PDF output always goes out as FMapaBens.zip with a
            // generic binary type. Only the Excel branch keeps its own name and content type.
            if (bZip)
            {
                response.ContentType = "application/octet-stream";
                filename = "FMapaBens.zip";
            }

            // The nested interpolation produces a value such as
            // attachment;FileName="FMapaBens.zip".
            response.Headers["Content-Disposition"] = $"attachment{$";FileName=\"{filename}\""}";

            // The lambda captures ficheiro and writes it when Nancy sends the body. Disposing the
            // BinaryWriter also closes the response stream it wraps.
            response.Contents = stream =>
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(ficheiro);
                }
            };
            response.AsAttachment(filename, response.ContentType);
            #endregion
            return response;
        }

        /// <summary>
        /// Same flow as GetDoc, but it authenticates through the Authorization header, offers Word
        /// output instead of Excel, and returns null instead of an error response on every failure.
        /// </summary>
        public Response GetDocOp1()
        {
            string sAuth = Context.Request.Headers.Authorization;
            if (string.IsNullOrEmpty(sAuth)) return null;
            // Strips the scheme prefix and turns any remaining spaces into '+', so the rest can be
            // Base64-decoded. Convert.FromBase64String throws on input that is still not valid
            // Base64.
            sAuth = sAuth.Replace("Basic ", "");
            sAuth = sAuth.Replace(" ", "+");

            byte[] decoded = Convert.FromBase64String(sAuth);
            string postNameAndPass = UTF8Encoding.UTF8.GetString(decoded);
            // The decoded text must have the form user:password. A password that contains ':' is
            // split again, and only its part before that colon is compared.
            string[] credenciais = postNameAndPass.Split(':');
            if (credenciais.Length < 2) return null;
            if (credenciais[0] != "USERNAME_PLACEHOLDER") return null;
            if (credenciais[1] != "PASSWORD_PLACEHOLDER") return null;

            string sImpWord = Context.Request.Query.impword;
            string sAnoDoc = Context.Request.Query.ano;
            string sNumInv = Context.Request.Query.numinv;

            #region Validações

            // Same year rule as GetDoc: a missing, non-digit or zero year returns null.
            int iANO = 0;
            if (Utils.IsDigit(sAnoDoc)) iANO = Convert.ToInt32(sAnoDoc);
            if (iANO == 0)
            {
                return null; ;
            }
            #endregion

            var bNumInv = false;
            if (sNumInv != null && sNumInv == "1") bNumInv = true;
            bool bImpWord = false;
            if (sImpWord != null && sImpWord == "1") bImpWord = true;

            bool bZip = false;
            byte[] ficheiro = null;

            List<byte[]> Lbytes = null;
            #region Sequencia
            // Both branches zip, so this route always answers with a zip archive whatever the
            // format flag says.
            if (bNumInv)
            {
                Lbytes = ProcessaComNumInv(iANO, bImpWord);
                // The entry extension follows the render format: docx when impword=1, otherwise
                // pdf.
                ficheiro = Utils.ZipFiles(Lbytes, "FMapaBens", bImpWord ? "docx" : "pdf");
                bZip = true;
            }
            else
            {
                Lbytes = Processa(iANO, bImpWord);
                ficheiro = Utils.ZipFiles(Lbytes, "FMapaBens", bImpWord ? "docx" : "pdf");
                bZip = true;
            }


            if (ficheiro == null)
            {
                return null;
            }

            var response = new Response();
            var filename = "FMapaBens.pdf";
            response.ContentType = "application/pdf";
            // The Word filename and type set here are always replaced by the zip values just
            // below, because bZip is true on every path that reaches this point.
            if (bImpWord)
            {
                filename = "FMapaBens.doc";
                response.ContentType = "application/dox";
            }
            if (bZip)
            {
                response.ContentType = "application/octet-stream";
                filename = "FMapaBens.zip";
            }

            response.Headers["Content-Disposition"] = $"attachment{$";FileName=\"{filename}\""}";

            response.Contents = stream =>
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(ficheiro);
                }
            };
            response.AsAttachment(filename, response.ContentType);
            #endregion
            return response;
        }

        /// <summary>
        /// Processa o documento sem numero de inventario
        /// </summary>
        private List<byte[]> Processa(int ANO, bool ImpWord)
        {
            #region PREPARACAO
            // Empty strings replace the null organic classification parts, so the PadRight calls
            // below never run on null.
            InventarioService isvc = new InventarioService();
            I_Configuracao ci = isvc.CarregaConfiguracoes();
            if (ci.CO1 == null) ci.CO1 = "";
            if (ci.CO2 == null) ci.CO2 = "";
            if (ci.CO3 == null) ci.CO3 = "";
            if (ci.CO4 == null) ci.CO4 = "";
            if (ci.CO5 == null) ci.CO5 = "";

            MapasService bsvc = new MapasService();
            #endregion

            // One Dados object per page of up to 1000 assets. Each one becomes a separate document
            // and a separate entry in the zip.
            List<Relatorios.Inventario.RelatorioMapaBensInventariados_F4.Dados> documentos = new List<RelatorioMapaBensInventariados_F4.Dados>();

            #region INICIO CRIAR DOCUMENtOS
            // An empty list gives totalPaginas 0, so no documents are built and an empty list is
            // returned.
            List<CFBensInv> bensInv = bsvc.ListaInventarioMapaSintese(ANO);
            int dimPag = 1000;
            // Example: 2500 rows give Ceiling(2.5) = 3 pages. The third pass has resto 500, so
            // GetRange(2000, 500) takes the tail.
            int totalPaginas = (int)Math.Ceiling((decimal)bensInv.Count / dimPag);
            for (int i = 0; i < totalPaginas; i++)
            {
                int toGet = dimPag;
                int resto = bensInv.Count - (i * dimPag);
                if (resto < dimPag) toGet = resto;
                List<CFBensInv> bensInv_pag = bensInv.GetRange(i * dimPag, toGet);

                #region VALORES PARA o DOCUMENTO

                RelatorioMapaBensInventariados_F4.Dados DadosDoc = new RelatorioMapaBensInventariados_F4.Dados();
                DadosDoc.Ano = (ANO + "");
                DadosDoc.UnidadeMonetaria = "UNIDADE: " + ApplicationHelper.UnidadeMonetaria();
                // Pads each part to a minimum width of 2, 1, 2, 2 and 2 characters. For example,
                // CO1 "1" becomes "1 ", and all-empty parts give 9 spaces. PadRight never
                // truncates, so longer values widen the field.
                DadosDoc.ClassificacaoOrganica = ci.CO1.PadRight(2, ' ') + ci.CO2.PadRight(1, ' ') + ci.CO3.PadRight(2, ' ') + ci.CO4.PadRight(2, ' ') + ci.CO5.PadRight(2, ' ');
                // Every page gets the same fixed ministry name. The school name from the
                // configuration fills both the entity and the service fields.
                DadosDoc.Ministerio = "Educação e Ciência";
                DadosDoc.EntidadeAfetataria = ci.NomeEscola;
                DadosDoc.Servico = ci.NomeEscola;

                DadosDoc.Bens = new List<RelatorioMapaBensInventariados_F4.Dados.Bem>();
                foreach (CFBensInv bInv in bensInv_pag)
                {
                    RelatorioMapaBensInventariados_F4.Dados.Bem b = new RelatorioMapaBensInventariados_F4.Dados.Bem();
                    string codClasse = bInv.Classe;
                    string codTipoBem = bInv.TipoBem;
                    string codBem = bInv.Bem;
                    // The general classification code is class, asset type and asset code joined
                    // by single spaces, as in "A B C".
                    b.classificacaoGeral_codigo = codClasse + " " + codTipoBem + " " + codBem;
                    b.classificacaoGeral_designacaoBem = bInv.Descricao;
                    // Each report field is copied as-is from the row. No totals or variations are
                    // computed here; they arrive already calculated from
                    // ListaInventarioMapaSintese.
                    b.patrimonioInicial_bruto = bInv.PatrimonioInicialBruto;
                    b.patrimonioInicial_liquido = bInv.PatrimonioInicialLiquido;
                    b.AcrescimosPatrimoniais_aquisicoes = bInv.AcresAquisicoes;
                    b.AcrescimosPatrimoniais_reavaliacoesOUoutrasALTERACOES = bInv.AcresReavalicoes;
                    b.AcrescimosPatrimoniais_grandesReparacoesouBeneficiarios = bInv.AcresGrandesReparacoes;
                    b.AcrescimosPatrimoniais_total = (bInv.AcresTotal);
                    b.DiminuicoesPatrimoniais_amortizacoes_doExercicio = (bInv.DiminAmortExercicio);
                    b.DiminuicoesPatrimoniais_amortizacoes_acumuladas = (bInv.DiminAmortAcumul);
                    b.DiminuicoesPatrimoniais_total = (bInv.DiminTotal);
                    b.PatrimonioFinal_bruto = (bInv.PatriFinalBruto);
                    b.PatrimonioFinal_liquido = bInv.PatriFinalLiquido;
                    b.VariacaoPatrimonial_bruto = bInv.VarPatriFinalBruto;
                    b.VariacaoPatrimonial_liquido = bInv.VarPatriLiquido;
                    b.DiminuicoesPatrimoniais_abates = (bInv.DiminAbates);
                    b.DiminuicoesPatrimoniais_desvalorizacoes = (bInv.DiminDesvalorizacoes);
                    DadosDoc.Bens.Add(b);
                }

                #endregion

                documentos.Add(DadosDoc);
            }
            #endregion

            #region LOOP
            // AsOrdered keeps the byte arrays in page order, so zip entries follow the page
            // sequence. At most four reports render at once, and each task builds its own report
            // instance.
            var bytesDocs = documentos.AsParallel().AsOrdered().WithDegreeOfParallelism(4).Select(d =>
            {
                RelatorioMapaBensInventariados_F4 rpt = new RelatorioMapaBensInventariados_F4(d);
                if (!ImpWord) return rpt.ToPDF();
                else return rpt.ToWord2007();
            }).ToList();
            #endregion

            return bytesDocs;
        }

        /// <summary>
        /// Same paging and rendering as Processa, using the report variant that also prints each
        /// asset's inventory number.
        /// </summary>
        private List<byte[]> ProcessaComNumInv(int ANO, bool ImpWord)
        {
            #region PREPARACAO
            InventarioService isvc = new InventarioService();
            I_Configuracao ci = isvc.CarregaConfiguracoes();
            if (ci.CO1 == null) ci.CO1 = "";
            if (ci.CO2 == null) ci.CO2 = "";
            if (ci.CO3 == null) ci.CO3 = "";
            if (ci.CO4 == null) ci.CO4 = "";
            if (ci.CO5 == null) ci.CO5 = "";

            MapasService bsvc = new MapasService();

            #endregion

            List<Relatorios.Inventario.RelatorioMapaBensInventariados_F4_NumInv.Dados> documentos = new List<RelatorioMapaBensInventariados_F4_NumInv.Dados>();

            #region INICIO CRIAR DOCUMENtOS
            // Loads the same row list as Processa, so both variants page the same data
            // identically.
            List<CFBensInv> bensInv = bsvc.ListaInventarioMapaSintese(ANO);
            int dimPag = 1000;
            int totalPaginas = (int)Math.Ceiling((decimal)bensInv.Count / dimPag);
            for (int i = 0; i < totalPaginas; i++)
            {
                int toGet = dimPag;
                int resto = bensInv.Count - (i * dimPag);
                if (resto < dimPag) toGet = resto;
                List<CFBensInv> bensInv_pag = bensInv.GetRange(i * dimPag, toGet);

                #region VALORES PARA o DOCUMENTO

                RelatorioMapaBensInventariados_F4_NumInv.Dados DadosDoc = new RelatorioMapaBensInventariados_F4_NumInv.Dados();
                DadosDoc.Ano = (ANO + "");
                DadosDoc.UnidadeMonetaria = "UNIDADE: " + ApplicationHelper.UnidadeMonetaria();
                // Same fixed-width classification string as in Processa.
                DadosDoc.ClassificacaoOrganica = ci.CO1.PadRight(2, ' ') + ci.CO2.PadRight(1, ' ') + ci.CO3.PadRight(2, ' ') + ci.CO4.PadRight(2, ' ') + ci.CO5.PadRight(2, ' ');
                DadosDoc.Ministerio = "Educação e Ciência";
                DadosDoc.EntidadeAfetataria = ci.NomeEscola;
                DadosDoc.Servico = ci.NomeEscola;

                DadosDoc.Bens = new List<RelatorioMapaBensInventariados_F4_NumInv.Dados.Bem>();
                foreach (CFBensInv bInv in bensInv_pag)
                {
                    RelatorioMapaBensInventariados_F4_NumInv.Dados.Bem b = new RelatorioMapaBensInventariados_F4_NumInv.Dados.Bem();
                    string codClasse = bInv.Classe;
                    string codTipoBem = bInv.TipoBem;
                    string codBem = bInv.Bem;
                    b.classificacaoGeral_codigo = codClasse + " " + codTipoBem + " " + codBem;
                    b.classificacaoGeral_designacaoBem = bInv.Descricao;
                    // The only copy step that differs from Processa: the inventory number is
                    // carried into the row.
                    b.NumInventario = bInv.NumInventario;
                    b.patrimonioInicial_bruto = bInv.PatrimonioInicialBruto;
                    b.patrimonioInicial_liquido = bInv.PatrimonioInicialLiquido;
                    b.AcrescimosPatrimoniais_aquisicoes = bInv.AcresAquisicoes;
                    b.AcrescimosPatrimoniais_reavaliacoesOUoutrasALTERACOES = bInv.AcresReavalicoes;
                    b.AcrescimosPatrimoniais_grandesReparacoesouBeneficiarios = bInv.AcresGrandesReparacoes;
                    b.AcrescimosPatrimoniais_total = (bInv.AcresTotal);
                    b.DiminuicoesPatrimoniais_amortizacoes_doExercicio = bInv.DiminAmortExercicio;
                    b.DiminuicoesPatrimoniais_amortizacoes_acumuladas = bInv.DiminAmortAcumul;
                    b.DiminuicoesPatrimoniais_total = bInv.DiminTotal;
                    b.PatrimonioFinal_bruto = bInv.PatriFinalBruto;
                    b.PatrimonioFinal_liquido = bInv.PatriFinalLiquido;
                    b.VariacaoPatrimonial_bruto = bInv.VarPatriFinalBruto;
                    b.VariacaoPatrimonial_liquido = bInv.VarPatriLiquido;
                    b.DiminuicoesPatrimoniais_abates = bInv.DiminAbates;
                    b.DiminuicoesPatrimoniais_desvalorizacoes = bInv.DiminDesvalorizacoes;
                    DadosDoc.Bens.Add(b);
                }

                #endregion

                documentos.Add(DadosDoc);
            }
            #endregion

            #region LOOP
            // Same ordered, four-way parallel rendering as in Processa, using the NumInv report
            // type.
            var bytesDocs = documentos.AsParallel().AsOrdered().WithDegreeOfParallelism(4).Select(d =>
            {
                RelatorioMapaBensInventariados_F4_NumInv rpt = new RelatorioMapaBensInventariados_F4_NumInv(d);
                if (!ImpWord) return rpt.ToPDF();
                else return rpt.ToWord2007();
            }).ToList();
            #endregion
            return bytesDocs;
        }

        /// <summary>
        /// Builds the workbook from the full list of the year's rows in one call, without the
        /// 1000-row paging used for the documents. It returns whatever CFBensInv.CriarExcel
        /// produces, which GetDoc checks for null.
        /// </summary>
        public byte[] CriarExcel(int ANO)
        {
            MapasService bsvc = new MapasService();
            List<CFBensInv> lbens = bsvc.ListaInventarioMapaSintese(ANO);
            return CFBensInv.CriarExcel(lbens);
        }
    }
}
