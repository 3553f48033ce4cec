/*
 * Exposes report and accounting endpoints under api/mapas as a Nancy module. Its constructor
 * registers each route. Each route converts URL segments to int or string and hands them to a
 * public method. Most methods create a new service per call, take the byte array it returns, and
 * send it through Utils.SendFile with a fixed file name and type. The three total endpoints
 * instead return a rounded double as JSON. Nothing is shared between requests, and two of the
 * report methods first check a "tk" query token.
 */
using Dradetix.Models;
using RestSharp;
using Dradetix.Services;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Dradetix.Controllers
{
    public class Mapas : NancyModule
    {
        /// <summary>
        /// Nancy routes are bound here, so a route exists only because of its assignment in this
        /// constructor.
        /// </summary>
        public Mapas()
        {

            Get["api/mapas/valoresContaPatrimonial/{ano}/{mes}"] = x =>
            {
                int Ano = (int)x.ano;
                int Mes = (int)x.mes;
                return ValoresContaPatrimonial(Ano, Mes, false);
            };

            // The literal SNC segment gives this pattern three segments, so it cannot collide with
            // the two-segment route above. It differs only in passing true, which switches both
            // the data set and the file title.
            Get["api/mapas/valoresContaPatrimonial/SNC/{ano}/{mes}"] = x =>
            {
                int Ano = (int)x.ano;
                int Mes = (int)x.mes;
                return ValoresContaPatrimonial(Ano, Mes, true);
            };


            Get["api/mapas/propostaAbate/{id}"] = x =>
            {
                int id = (int)x.id;
                return ImprimePropostaAbate(id);
            };

            Get["api/mapas/autoAbate/{id}"] = x =>
            {
                int id = (int)x.id;
                return ImprimeAutoAbate(id);
            };

            Get["api/mapas/autoAquisicao/{id}"] = x =>
            {
                int id = (int)x.id;
                return ImprimeAutoAquisicao(id);
            };


            Get["api/mapas/ClassDRADETIXInvalidas/"] = x =>
            {
                return ExportaExcelClassDRADETIXInvalidas();
            };

            Get["api/mapas/ContasSNCInvalidas/"] = x =>
            {
                return ExportaExcelContasSNCInvalidas();
            };


            // The {id} segment is passed as the method's Ano argument.
            Get["api/mapas/diferencaMapaF3Contabilidade/{id}"] = x =>
            {
                int id = (int)x.id;
                return GetMapaExcelDiferencaEntreMapaF3_Contabilidade(id);
            };



            Get["api/mapas/RelacaoBens/{ent}/{ed}/{piso}/{sala}"] = x =>
            {
                int FkEntidade = (int)x.ent;
                int FkEdificio = (int)x.ed;
                int FkPiso = (int)x.piso;
                int FkSala = (int)x.sala;
                return GeraMapaRelacaoBens(FkEntidade, FkEdificio, FkPiso, FkSala);
            };



            Get["api/mapas/totalLiquido/{ano}/{mes}"] = x =>
            {
                int Ano = (int)x.ano;
                int Mes = (int)x.mes;
                return this.Response.AsJson(GetTotalLiquidoValoresContaFinanceira(Ano, Mes), HttpStatusCode.OK);
            };
            // Returns JSON true with 200 without calling any service.
            Get["api/mapas/status"] = x =>
            {
                return this.Response.AsJson(true, HttpStatusCode.OK);
            };
            Get["api/mapas/totalAquisicao/{ano}/{mes}"] = x =>
            {
                int Ano = (int)x.ano;
                int Mes = (int)x.mes;
                // A null account prefix means no filtering, so the total covers every row the
                // service returns.
                return this.Response.AsJson(GetTotalAquisicaoValoresContaFinanceira(Ano, Mes, null), HttpStatusCode.OK);
            };
            Get["api/mapas/totalAmortAcumulado/{ano}/{mes}"] = x =>
            {
                int Ano = (int)x.ano;
                int Mes = (int)x.mes;
                return this.Response.AsJson(GetTotalAmortizacaoAcumuladaValoresContaFinanceira(Ano, Mes, null), HttpStatusCode.OK);
            };

            // The {conta} segment is a prefix. Acquisition totals match it against CodigoConta,
            // while the accumulated-amortization route below matches it against Classe48.
            Get["api/mapas/totalAquisicao/{ano}/{mes}/{conta}"] = x =>
            {
                int Ano = (int)x.ano;
                int Mes = (int)x.mes;
                string conta = (string)x.conta;
                return this.Response.AsJson(GetTotalAquisicaoValoresContaFinanceira(Ano, Mes, conta), HttpStatusCode.OK);
            };
            Get["api/mapas/totalAmortAcumulado/{ano}/{mes}/{conta}"] = x =>
            {
                int Ano = (int)x.ano;
                int Mes = (int)x.mes;
                string conta = (string)x.conta;
                return this.Response.AsJson(GetTotalAmortizacaoAcumuladaValoresContaFinanceira(Ano, Mes, conta), HttpStatusCode.OK);
            };
            
            
            

            Get["api/mapas/valorLiquidoBens/{ano}/{mes}"] = x =>
            {
                int Ano = (int)x.ano;
                int Mes = (int)x.mes;
                return GetMapaExcelGetValorLiquidoDosBens(Ano, Mes);
            };



            Post["api/mapas/aquisicaoBens"] = x =>
            {

                // The body is a form field named "data" holding a JSON string, not a JSON request
                // body.
                var data = Request.Form["data"];
                var filtro = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.AnoMes>(data);
                return GetPdfMapaAquisicao(filtro);

            };


        }

        /// <summary>
        /// Builds the patrimonial or financial account map for a year and month. It fetches the
        /// rows once and then renders them as either Excel or PDF. The format comes from the excel
        /// query value, and ContasSNC selects the data, the generator variant and the file title.
        /// For example, the SNC route with ?excel=1 sends ValoresContasFinanceira.xls.
        /// </summary>
        public Response ValoresContaPatrimonial(int Ano, int Mes, bool ContasSNC)
        {
            string tipoExcel = base.Context.Request.Query.excel;
            bool AExcel = false;

            // Only the exact text "1" selects Excel. Any other value, or no excel parameter,
            // produces a PDF.
            if (tipoExcel == "1")
            {
                AExcel = true;
            }

            ImprimirService ims = new ImprimirService();
            byte[] relatorio = null;
            Services.SNC.ContabilidadeSNC ct = new Services.SNC.ContabilidadeSNC();
            List<CSaldosIniciais> lstValoresContaF3 = ct.GetValoresContaMapaFinanceiro(Ano, Mes, ContasSNC);

            if (AExcel)
            {
                relatorio = ims.GeraMapaValoresContasPatrimonialExcel(lstValoresContaF3, ContasSNC);

            }
            else
            {
                relatorio = ims.GeraMapaValoresContasPatrimonial(lstValoresContaF3, ContasSNC);
            }

            // A null byte array from either generator becomes a 400 response before any file name
            // is built.
            if (relatorio == null)
            {
                return Utils.EnviarMensagemErro("Relatorio sem dados", null, HttpStatusCode.BadRequest);
            }

            string tituloTemp = "ValoresContasPatrim";
            if (ContasSNC)
            {
                tituloTemp = "ValoresContasFinanceira";
            }

            if (AExcel)
            {
                return Utils.SendFile(relatorio, tituloTemp + ".xls", Services.Utils.TipoFicheiro.Excel);

            }

            return Utils.SendFile(relatorio, tituloTemp + ".pdf", Services.Utils.TipoFicheiro.PDF);


        }






        /// <summary>
        /// Net total is rounded gross value minus total amortization, rounded again. For example,
        /// values 1000.00 and 500.50 with amortization 300.25 give 1500.50 − 300.25 = 1200.25. The
        /// amortization sum itself is not rounded before the subtraction.
        /// </summary>
        public double GetTotalLiquidoValoresContaFinanceira(int Ano, int Mes)
        {
            ContabilidadeService cs = new ContabilidadeService();
            // All three total methods call this with the same true flag, so they work from the
            // same set of rows for a given month.
            List<Dradetix.Models.CSaldosIniciais> info = cs.DevValoresAmortizacoesSaldosIniciais(Ano, Mes, true);
            double TotalValor = Utils.Arrendonda2casas(info.Sum(x => x.Valor));
            double TotalAmort = info.Sum(x => x.ValorAmortizacao);
            double TotalLiquido = TotalValor - TotalAmort;
            return Utils.Arrendonda2casas(TotalLiquido);
        }

        public double GetTotalAquisicaoValoresContaFinanceira(int Ano, int Mes, string IniciaisContaFiltrar)
        {
            ContabilidadeService cs = new ContabilidadeService();
            List<Dradetix.Models.CSaldosIniciais> info = cs.DevValoresAmortizacoesSaldosIniciais(Ano, Mes, true);

            if (IniciaisContaFiltrar != null)
            {
                // Removes every row whose code lacks the prefix. For example, prefix "43" keeps
                // "431" and "4300" but drops "44".
                info.RemoveAll(x => !x.CodigoConta.StartsWith(IniciaisContaFiltrar));
            }

            // An empty list, including one emptied by the filter, sums to 0.
            double TotalValor = Utils.Arrendonda2casas(info.Sum(x => x.Valor));
            return TotalValor;
        }

        public double GetTotalAmortizacaoAcumuladaValoresContaFinanceira(int Ano, int Mes, string IniciaisContaFiltrar)
        {
            ContabilidadeService cs = new ContabilidadeService();
            List<Dradetix.Models.CSaldosIniciais> info = cs.DevValoresAmortizacoesSaldosIniciais(Ano, Mes, true);

            if (IniciaisContaFiltrar != null)
            {
                // This filter tests Classe48 rather than CodigoConta. The same prefix can
                // therefore select different rows here than in the acquisition total.
                info.RemoveAll(x => !x.Classe48.StartsWith(IniciaisContaFiltrar));
            }

            double TotalAmort = Utils.Arrendonda2casas(info.Sum(x => x.ValorAmortizacao));
            return TotalAmort;
        }

        /// <summary>
        /// The inventory id goes straight to the print service, and the returned bytes are sent as
        /// a PDF without checking.
        /// </summary>
        public Response ImprimePropostaAbate(int IdInventario)
        {
            ImprimirService ims = new ImprimirService();
            byte[] relatorio = ims.ImprimePropostaAbate(IdInventario);
            return Utils.SendFile(relatorio, "PropostaAbate.pdf", Services.Utils.TipoFicheiro.PDF);
        }

        public Response ImprimeAutoAbate(int IdInventario)
        {
            ImprimirService ims = new ImprimirService();
            byte[] relatorio = ims.ImprimeAutoAbate(IdInventario);
            return Utils.SendFile(relatorio, "AutoDeAbate.pdf", Services.Utils.TipoFicheiro.PDF);
        }

        
        public Response ImprimeAutoAquisicao(int IdInventario)
        {

            ImprimirService ims = new ImprimirService();
            byte[] relatorio = ims.ImprimeAutoAquisicao(IdInventario);
            return Utils.SendFile(relatorio, "AutoDeAquisi.pdf", Services.Utils.TipoFicheiro.PDF);
        }



        /// <summary>
        /// Takes no parameters; the service decides the content, and the result is sent as an Excel
        /// file.
        /// </summary>
        public Response ExportaExcelClassDRADETIXInvalidas()
        {
            ImprimirService ims = new ImprimirService();
            byte[] relatorio = ims.ExportaExcelClassDRADETIXInvalidas();
            return Utils.SendFile(relatorio, "ClassfDRADETIXInvalidas.xls", Services.Utils.TipoFicheiro.Excel);

        }


        public Response ExportaExcelContasSNCInvalidas()
        {
            ImprimirService ims = new ImprimirService();
            byte[] relatorio = ims.ExportaExcelContasSNCInvalidas();
            return Utils.SendFile(relatorio, "ContasSNCInvalidas.xls", Services.Utils.TipoFicheiro.Excel);

        }



        /// <summary>
        /// Despite the route naming it id, the value arrives here as Ano and is forwarded as a
        /// year.
        /// </summary>
        public Response GetMapaExcelDiferencaEntreMapaF3_Contabilidade(int Ano)
        {
            MapasService ms = new MapasService();
            byte[] relatorio = ms.GetMapaExcelDiferencaEntreMapaF3_Contabilidade(Ano);
            return Utils.SendFile(relatorio, "DifsMapaF3_Contabilidade.xls", Services.Utils.TipoFicheiro.Excel);
        }





        public Response GeraMapaRelacaoBens(int FkEntidade, int FkEdificio, int FkPiso, int FkSala)
        {
            // The token is read from the "tk" query string. A null result from VerificaAuthToken
            // returns 401 before any report work starts.
            if (Utils.VerificaAuthToken((string)base.Context.Request.Query.tk) == null)
                return Utils.EnviarMensagemErro("Requer autenticação", null, HttpStatusCode.Unauthorized);

            ImprimirService ims = new ImprimirService();

            byte[] relatorio = ims.GeraMapaRelacaoBens(FkEntidade, FkEdificio, FkPiso, FkSala);
            return Utils.SendFile(relatorio, "RelacaoDeBens.pdf", Services.Utils.TipoFicheiro.PDF);
        }

        public Response GetMapaExcelGetValorLiquidoDosBens(int ano, int mes)
        {
            // Same token gate as the goods-relation map, applied before the service is created.
            if (Utils.VerificaAuthToken((string)base.Context.Request.Query.tk) == null)
                return Utils.EnviarMensagemErro("Requer autenticação", null, HttpStatusCode.Unauthorized);

            MapasService ms = new MapasService();
            byte[] relatorio = ms.GetValorLiquidoDosBens(ano, mes);
            return Utils.SendFile(relatorio, "ValorLiquidoDosBens.xls", Services.Utils.TipoFicheiro.Excel);
        }


        /// <summary>
        /// The only value forwarded to the acquisition map generator is filtro.Ano.
        /// </summary>
        public Nancy.Response GetPdfMapaAquisicao(Models.AnoMes filtro)
        {
            UserIdentity ui = (UserIdentity)this.Context.CurrentUser;

            ImprimirService ims = new ImprimirService();
            byte[] relatorio = ims.GeraMapaAquisicao(filtro.Ano);
            return Utils.SendFile(relatorio, "MapaAquisicao.pdf", Services.Utils.TipoFicheiro.PDF);

        }

    }
}
