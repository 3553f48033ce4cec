/*
 * Serves an HTTP GET that builds an amortization-sheet report for one year, either as a PDF or as
 * an Excel file. GetDoc reads and checks the query string, then picks a path by year. Years below
 * the cutoff go to Processa, which builds one dataset for the whole year. Later years go to
 * ProcessaMensal, which queries by month, splits the rows into chunks of up to 1000, renders each
 * chunk to PDF in parallel and merges the results. Both paths return CFAmort.CriarExcel bytes
 * instead when Excel output is requested.
 */
using InovarMais.Core.Security;
using InovarMais.Reporting;
using InvDAL.DAL;
using Nancy;
using Nancy.Responses;
using Relatorios.Inventario;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dradetix.Services;
using Dradetix.Models;
using ManageExcel.BLL.Erros;
using Dados = Relatorios.Inventario.FichaAmortizacoes.Dados;

namespace Dradetix.Controllers
{
    public class FAmortizacao : NancyModule
    {
        /// <summary>
        /// Registers the single route; the route argument is ignored because every input comes from
        /// the query string.
        /// </summary>
        public FAmortizacao()
        {
            Get["api/famortizacao"] = x => { return GetDoc(); };
        }

        public Response GetDoc()
        {
            // Each value comes from Nancy's dynamic query dictionary, so an absent parameter
            // arrives here as null rather than throwing.
            string ntipo = Context.Request.Query.tipo, ntoken = Context.Request.Query.tk, nano = Context.Request.Query.ano, nclassi = Context.Request.Query.classi; ;
            string nent = Context.Request.Query.nent, ninv = Context.Request.Query.Ninv;
            string nxls = Context.Request.Query.xls, nmes = Context.Request.Query.mes;

            // The token is checked before any parsing, so an unauthenticated call gets 401
            // whatever else it sends; a null result means the token was rejected.
            if (Utils.VerificaAuthToken(ntoken) == null)
                return Utils.EnviarMensagemErro("Requer autenticação", null, HttpStatusCode.Unauthorized);

            bool excel = false;
            // Only the exact text "1" selects Excel; an absent or different value keeps PDF
            // output.
            if ((nxls != null) && (nxls == "1"))
                excel = true;

            // A missing or non-digit tipo stays 0, which means both kinds of change. Only 0, 1 and
            // 2 pass the check below, so tipo=3 returns 400.
            int Ntipo = 0;
            if (Utils.IsDigit(ntipo))
                Ntipo = Convert.ToInt32(ntipo);

            if ((Ntipo != 1) && (Ntipo != 2) && (Ntipo != 0))
                return Utils.EnviarMensagemErro("Erro. Tipo Invalido", null, HttpStatusCode.BadRequest);

            // The year is required: a missing or non-digit value leaves 0 and is rejected just
            // below.
            int Ano = 0;
            if (Utils.IsDigit(nano))
                Ano = Convert.ToInt32(nano);

            if (Ano == 0)
                return Utils.EnviarMensagemErro("Erro. Ano Invalido", null, HttpStatusCode.BadRequest);

            // 0 means no entity was given; the report paths then use the school name as the entity
            // name.
            int Nent = 0;
            if (Utils.IsDigit(nent))
                Nent = Convert.ToInt32(nent);

            string ClassPatri = "";
            try
            {
                // The classification arrives base64-encoded in UTF-8. A '+' sent unescaped in a
                // URL becomes a space after decoding, so spaces are turned back into '+' before
                // base64 decoding.
                ClassPatri = nclassi.Replace(" ", "+");
                ClassPatri = System.Text.Encoding.GetEncoding("UTF-8").GetString(Convert.FromBase64String(ClassPatri));
            }
            catch
            {
                ClassPatri = "";
            }

            int Ninv = 0;
            if (Utils.IsDigit(ninv))
                Ninv = Convert.ToInt32(ninv);

            // Defaults to the current month and is only used by the monthly path.
            int mes = DateTime.Today.Month;
            if (Utils.IsNumber(nmes))
            {
                mes = Convert.ToInt32(nmes);
            }

            byte[] Doc = null;
            // The year alone picks the path: years below the cutoff are reported per year, later
            // ones per month.
            if (Ano < 2016)
            {
                Doc = Processa(Ano, Ntipo, Nent, ClassPatri, Ninv, excel);
            }
            else
            {
                Doc = ProcessaMensal(Ano, mes, Ntipo, Nent, ClassPatri, Ninv, excel);
            }

            // The monthly path returns null when the query yields no rows, so an empty result
            // reaches the client as this 400.
            if (Doc == null)
                return Utils.EnviarMensagemErro("Erro. Relatório Nulo", null, HttpStatusCode.BadRequest);

            Response response = new Response();
            string fileName = "FAmortizacao.pdf";
            response.ContentType = "application/pdf";
            if (excel)
            {
                fileName = "FAmortizacao.xls";
                 response.ContentType = "application/vnd.ms-excel";
            }

            // Sets the file name and extension to match the chosen format, so the client saves
            // .pdf or .xls.
            response.Headers.Add("Content-Disposition", string.Format("{0};FileName=\"{1}\"", "attachment", fileName));
            // Runs when Nancy writes the body. Disposing the BinaryWriter also closes the response
            // stream after the bytes are written.
            response.Contents = stream =>
            {
                using (var bw = new BinaryWriter(stream))
                {
                    bw.Write(Doc);
                }
            };

            response.AsAttachment(fileName, response.ContentType);

            return response;
        }

        /// <summary>
        /// Gerar Mapa de Fichas de Amortizações
        /// </summary>
        /// <param name="TIPO">0: Ambos, 1: Acréscimo, 2: Diminuição</param>
        private byte[] Processa(int ANO, int TIPO, int Nent, string ClassPatri, int Ninv, bool excel)
        {
            InventarioService invS = new InventarioService();
            I_Configuracao Config = invS.CarregaConfiguracoes();

            Dados rDados = new Dados();
            MapasService svc = new MapasService();

            // When Excel is requested, these raw rows are exported as they are, without the header
            // fields built below.
            List<CFAmort> pFichasAmort = svc.FichaAmortizacoes(ANO, TIPO, Nent, ClassPatri, Ninv);

            if (excel)
                return CriarExcel(pFichasAmort);

            // A positive entity key replaces the school name with that entity's name.
            string nomeEntidade = Config.NomeEscola;
            if (Nent > 0)
            {
                nomeEntidade = invS.CarregaEntidadePorPk(Nent).NomeEntidade;
            }
           
            rDados.Ano = ANO.ToString();
            rDados.ClassificacaoOrganica = "";

            // Null parts become empty so that PadRight below can run and each part still takes up
            // its minimum width.
            if (Config.CO1 == null)
                Config.CO1 = "";
            if (Config.CO2 == null)
                Config.CO2 = "";
            if (Config.CO3 == null)
                Config.CO3 = "";
            if (Config.CO4 == null)
                Config.CO4 = "";
            if (Config.CO5 == null)
                Config.CO5 = "";

            // PadRight sets minimum widths of 2, 1, 2, 2 and 2 and never shortens a part. For
            // example, CO1="1", CO3="12" and the other parts empty give "1  12    " (9 chars). A
            // longer part widens the string.
            rDados.ClassificacaoOrganica = Config.CO1.PadRight(2, ' ') +
                                           Config.CO2.PadRight(1, ' ') +
                                           Config.CO3.PadRight(2, ' ') +
                                           Config.CO4.PadRight(2, ' ') +
                                           Config.CO5.PadRight(2, ' ');

            rDados.Ministerio = "Educação e Ciência";
            rDados.OrganismoServico = Config.NomeEscola;
            rDados.EntidadeAfetataria = nomeEntidade;


            // TIPO 0 leaves both flags false; 1 and 2 each mark one kind of change.
            rDados.FatosPatrimoniaisAcrescimo = false;
            rDados.FatosPatrimoniaisDiminuicao = false;
            if (TIPO == 1) rDados.FatosPatrimoniaisAcrescimo = true;
            if (TIPO == 2) rDados.FatosPatrimoniaisDiminuicao = true;

            for (int i = 0; i < pFichasAmort.Count; i++)
            {
                CFAmort f = pFichasAmort[i];

                var novoBem = new Dados.Bem();
                novoBem.CodAtividade = f.CodActividade;
                novoBem.Classe = f.Classe;
                novoBem.TipoBem = f.TipoBem;
                novoBem.Bem = f.Bem;
                novoBem.NumInventario = f.NumInventario.ToString();
                novoBem.Descricao = f.Descricao;
                // The date is shown as day-month-year text.
                novoBem.DataFatoPatrimonial = f.DataFatoPatrimonial.ToString("dd-MM-yyyy");
                novoBem.TipoAquisicao = f.TipoAquisicao;
                novoBem.ValoresAquisicao = Math.Round(f.ValorAquisicao, 2);
                novoBem.TipoVariacao = f.TipoVariacao;
                novoBem.Valor = Math.Round(f.ValorVariacao, 2);
                novoBem.ValorPatrimonialAtualizado = Math.Round(f.ValorActualizado, 2);
                novoBem.VidaEsperada = f.VidaEsperada.ToString();
                novoBem.AmortizacoesAnosAnteriores = Math.Round(f.AmortAnosAnteriores, 2);
                // The rate is passed as text with exactly two decimals, unlike the numeric fields
                // around it.
                novoBem.AmortizacoesTaxas = string.Format("{0:0.00}", f.AmortTaxas);
                novoBem.AmortizacoesValores = Math.Round(f.AmortDoAno, 2);
                novoBem.AmortizacoesAcumulados = Math.Round(f.AmortAcumulados, 2);
                novoBem.ValorPatrimonialLiquido = Math.Round(f.ValorLiquido, 2);

                rDados.ListaBens.Add(novoBem);
            }

            // The whole year is rendered as one PDF document.
            Relatorios.Inventario.FichaAmortizacoes rFA = new Relatorios.Inventario.FichaAmortizacoes(rDados);
            return rFA.ToPDF();

        }

        public byte[] CriarExcel(List<CFAmort> Lista)
        {
            return CFAmort.CriarExcel(Lista);
        }

        /// <summary>
        /// Monthly path. Unlike Processa, it passes the values to the report unrounded and splits
        /// large result sets into several PDFs, which it then merges.
        /// </summary>
        private byte[] ProcessaMensal(int ANO, int Mes, int TIPO, int Nent, string ClassPatri, int Ninv, bool excel)
        {
            InventarioService invS = new InventarioService();
            I_Configuracao Config = invS.CarregaConfiguracoes();
            MapasService svc = new MapasService();

            List<CFAmort> pFichasAmort = svc.FichaAmortizacoesMensal(ANO, Mes, TIPO, Nent, ClassPatri, Ninv);

            if (excel)
                return CriarExcel(pFichasAmort);

            var dadosList = new List<Dados>();

            // Example: 2500 rows gives ceiling(2.5) = 3 chunks, and 0 rows gives 0 chunks, so
            // nothing is rendered.
            var maxOper = 1000;
            //calcular o numero de operacoes necessario
            var numOp = (int)Math.Ceiling((decimal)pFichasAmort.Count / maxOper);

            string nomeEntidade = Config.NomeEscola;
            if (Nent > 0)
            {
                nomeEntidade = invS.CarregaEntidadePorPk(Nent).NomeEntidade;
            }

            // Nulls are cleared once, before the loop, because every chunk builds its header from
            // the same Config.
            if (Config.CO1 == null)
                Config.CO1 = "";
            if (Config.CO2 == null)
                Config.CO2 = "";
            if (Config.CO3 == null)
                Config.CO3 = "";
            if (Config.CO4 == null)
                Config.CO4 = "";
            if (Config.CO5 == null)
                Config.CO5 = "";

            for (int op = 0; op < numOp; op++)
            {
                //algumas operacoes vao ficar com um numero de registos menor
                var numReg = pFichasAmort.Count - (op * maxOper);
                var qtacorta = maxOper;
                if (numReg < qtacorta)
                    qtacorta = numReg;

                // GetRange copies the rows into a new list, so each chunk's dataset is separate
                // from the others.
                var fatia = pFichasAmort.GetRange(op * maxOper, qtacorta);



                // The period label is the month, padded to two digits, then "/" and the year. For
                // example, Mes=3 gives "03/" followed by the year.
                var rDados = new Dados
                {
                    Ano = Mes.ToString().PadLeft(2, '0') + "/" + ANO.ToString() ?? ""
                };
                // Every chunk repeats the same header, so each merged section shows the full
                // header.
                rDados.ClassificacaoOrganica = "";

                rDados.ClassificacaoOrganica = Config.CO1.PadRight(2, ' ') +
                                               Config.CO2.PadRight(1, ' ') +
                                               Config.CO3.PadRight(2, ' ') +
                                               Config.CO4.PadRight(2, ' ') +
                                               Config.CO5.PadRight(2, ' ');

                rDados.Ministerio = "Educação e Ciência";
                rDados.OrganismoServico = Config.NomeEscola;
                rDados.EntidadeAfetataria = nomeEntidade;

                rDados.FatosPatrimoniaisAcrescimo = false;
                rDados.FatosPatrimoniaisDiminuicao = false;
                if (TIPO == 1) rDados.FatosPatrimoniaisAcrescimo = true;
                if (TIPO == 2) rDados.FatosPatrimoniaisDiminuicao = true;

                for (var i = 0; i < fatia.Count; i++)
                {
                    CFAmort f = fatia[i];

                    var novoBem = new Dados.Bem
                    {
                        CodAtividade = f.CodActividade,
                        Classe = f.Classe,
                        TipoBem = f.TipoBem,
                        Bem = f.Bem,
                        NumInventario = f.NumInventario.ToString(),
                        Descricao = f.Descricao,
                        DataFatoPatrimonial = f.DataFatoPatrimonial.ToString("dd-MM-yyyy"),
                        TipoAquisicao = f.TipoAquisicao,
                        ValoresAquisicao = f.ValorAquisicao,
                        TipoVariacao = f.TipoVariacao,
                        Valor = f.ValorVariacao,
                        ValorPatrimonialAtualizado = f.ValorActualizado,
                        VidaEsperada = f.VidaEsperada.ToString(),
                        AmortizacoesAnosAnteriores = f.AmortAnosAnteriores,
                        AmortizacoesTaxas = f.AmortTaxas.ToString("0.00"),
                        AmortizacoesValores = f.AmortDoAno,
                        AmortizacoesAcumulados = f.AmortAcumulados,
                        ValorPatrimonialLiquido = f.ValorLiquido
                    };

                    rDados.ListaBens.Add(novoBem);
                }

                dadosList.Add(rDados);
            }

            // Each chunk is rendered in its own report instance, with up to 5 running at once.
            // AsOrdered keeps the PDFs in chunk order, so merged pages follow the row order.
            var files = dadosList.AsParallel().AsOrdered().WithDegreeOfParallelism(5).Select(d =>
            {
                var rFA = new Relatorios.Inventario.FichaAmortizacoes(d);
                return rFA.ToPDF();
            }).ToList();

            // Each PDF is wrapped in a memory stream because the merge helper takes streams.
            var streams = new List<Stream>();
            foreach (var bytes in files)
            {
                var ms = new System.IO.MemoryStream(bytes);
                streams.Add(ms);
            }

            // With no chunks there are no streams, and null tells GetDoc to answer 400.
            if (streams.Count > 0)
                return Utils.JuntarVariosPDFsNumSo(streams);
            else
                return null;
        }
    }

    /// <summary>
    /// Holds three amortization figures: expected life, amortization from previous years and
    /// amortization for the year. The constructor copies its arguments into the public fields.
    /// </summary>
    public class ValoresAmort
    {
        public int VidaEsperada;
        public double AmortAnosAnteriores;
        public double AmortAno;

        public ValoresAmort(int VidaEsperada, double AmortAnosAnteriores, double AmortAno)
        {
            this.VidaEsperada = VidaEsperada;
            this.AmortAnosAnteriores = AmortAnosAnteriores;
            this.AmortAno = AmortAno;
        }
    }
}
