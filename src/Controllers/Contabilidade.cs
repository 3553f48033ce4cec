/*
 * Exposes fixed-asset accounting queries as HTTP GET endpoints in a Nancy module. The constructor
 * maps each route to a public method that casts the path segments to integers, creates a new
 * ContabilidadeService, AtivosFixosService or ContabilidadeSNC for that call, and serialises the
 * result as JSON. Most methods wrap their data in APIResponse with a success flag, message and
 * status code, but the two patrimonial-classification checks return bare lists. The abatement
 * endpoints do the most work here: they fetch the keys of abated assets, load an inventory
 * snapshot for them, index it by key and pass it to the service once per month.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dradetix.Models;
using Dradetix.Services;
using Nancy;
using InvDAL.DAL;
using System;
using Dradetix.Models.SNC;
using Dradetix.Services.SNC;
using SubSonic;

namespace Dradetix.Controllers
{
    /// <summary>
    /// Holds no fields, so requests share no state through this class; every service object lives
    /// only for the call that creates it.
    /// </summary>
    public class Contabilidade : NoSecureNancyModule
    {
        #region Construtor
        /// <summary>
        /// Registers every route. Each lambda always sends HTTP 200 through Response.AsJson, so an
        /// Unauthorized or BadRequest result appears only as the status inside the APIResponse
        /// payload, never as the transport status.
        /// </summary>
        public Contabilidade()
        {
            // Single-month form; the range form further down has one more segment, so Nancy tells
            // the two apart by segment count.
            Get["api/contabilidade/aquisicaobens/{ano}/{mes}"] = x =>
            {
                var ano = (int)x.ano;
                var mes = (int) x.mes;
                return Response.AsJson(DevAquisicaoBens(ano, mes), HttpStatusCode.OK);
            };
            Get["api/contabilidade/abatebens/{ano}/{mes}"] = x =>
            {
                var ano = (int)x.ano;
                var mes = (int)x.mes;
                return Response.AsJson(DevValorLiquidoAbateBensCentroCustosMensal(ano,mes), HttpStatusCode.OK);
            };
            // Takes an inclusive month range inside one year; the months are passed as given, with
            // no check that mesinicial is not above mesfinal.
            Get["api/contabilidade/abatebens/{ano}/{mesinicial}/{mesfinal}"] = x =>
            {
                var ano = (int) x.ano;
                var mesInicial = (int) x.mesinicial;
                var mesFinal =(int) x.mesfinal;
                return Response.AsJson(GetAbatesIntervalo(ano, mesInicial, mesFinal), HttpStatusCode.OK);
            };
            Get["api/contabilidade/aquisicaobens/{ano}/{mesinicial}/{mesfinal}"] = x =>
            {
                var ano = (int) x.ano;
                var mesInicial = (int) x.mesinicial;
                var mesFinal =(int) x.mesfinal;
                return Response.AsJson(GetAquisicaoBensIntervalo(ano, mesInicial, mesFinal), HttpStatusCode.OK);
            };
            // The literal validapoc segment sits where the single-month route has {ano}, and this
            // route has fewer segments overall, so it does not collide with the month routes.
            Get["api/contabilidade/aquisicaobens/validapoc/{ano}"] = x =>
            {
                var ano = (int) x.ano;
                return Response.AsJson(ComparaValorAquisicaoComPOC(ano), HttpStatusCode.OK);
            };
            Get["api/contabilidade/amortizacoesmes/{ano}/{mes}"] = x =>
            {
                var ano = (int) x.ano;
                var mes = (int) x.mes;
                return Response.AsJson(GetAmortizacoesCorrentesDoMes(ano, mes), HttpStatusCode.OK);
            };
            Get["api/contabilidade/amortizacoesmes/{ano}/{mesinicial}/{mesfinal}"] = x =>
            {
                var ano = (int) x.ano;
                var mesInicial = (int) x.mesinicial;
                var mesFinal =(int) x.mesfinal;
                return Response.AsJson(GetAmortizacoesCorrentesDoMes(ano, mesInicial, mesFinal), HttpStatusCode.OK);
            };
            // The validar segment gives this route seven segments against six for the plain range
            // route, so the two never match the same URL.
            Get["api/contabilidade/amortizacoesmes/validar/{ano}/{mesinicial}/{mesfinal}"] = x =>
            {
                var ano = (int) x.ano;
                var mesInicial = (int) x.mesinicial;
                var mesFinal =(int) x.mesfinal;
                return Response.AsJson(ComparaAmortizacoesComContabilidade(ano, mesInicial, mesFinal), HttpStatusCode.OK);
            };
            Get["api/contabilidade/classpat/validar/semclassf"] = x =>
            {
                return Response.AsJson(GetBensSemClassPatrimonial(), HttpStatusCode.OK);
            };
            Get["api/contabilidade/classpat/validar/classfinvalida"] = x =>
            {
                return Response.AsJson(GetBensComClassPatrimonialInvalidas(), HttpStatusCode.OK);
            };
            Get["api/contabilidade/alteracoespatrim/acrescimos/{ano}"] = x =>
            {
                var ano = (int) x.ano;
                return Response.AsJson(GetValorAcrescimosPorConta(ano), HttpStatusCode.OK);
            };
            // No-year variant; it calls the parameterless service overload rather than passing a
            // default year.
            Get["api/contabilidade/alteracoespatrim/acrescimos"] = x => { return Response.AsJson(GetValorAcrescimosPorConta(), HttpStatusCode.OK); };
            Get["api/contabilidade/alteracoespatrim/diminuicoes/{ano}"] = x =>
            {
                var ano = (int) x.ano;
                return Response.AsJson(GetValorDiminuicoesPorConta(ano), HttpStatusCode.OK);
            };
            Get["api/contabilidade/alteracoespatrim/diminuicoes"] = x => { return Response.AsJson(GetValorDiminuicoesPorConta(), HttpStatusCode.OK); };
            Get["api/contabilidade/valorporconta/tipoaquisicao/{ano}"] = x =>
            {
                var ano = (int) x.ano;
                return Response.AsJson(GetValoresPorContaTipoAquisicao(ano), HttpStatusCode.OK);
            };
            Get["api/contabilidade/valorporconta/tipoabate/{ano}"] = x =>
            {
                var ano = (int) x.ano;
                return Response.AsJson(GetValoresPorContaTipoAbate(ano), HttpStatusCode.OK);
            };
            Get["api/contabilidade/ValoresPorTipoAquisicao/{ano}"] = x =>
            {
                var ano = (int) x.ano;
                return Response.AsJson(GetNumInventarioValoresPorTipoAquisicao(ano), HttpStatusCode.OK);
            };
            // Requires the apikey header, checked inside the called method rather than by the
            // module.
            Get["api/contabilidade/ValidaMapaFinanceiro/{ano}"] = x =>
            {
                int ano = (int) x.ano;
                return Response.AsJson(ValidaMapaFinanceiro_MovimentosContab(ano), HttpStatusCode.OK);

            };

            Get["api/contabilidade/ValidaAbateComDiferencas/{ano}"] = x =>
            {
                int ano = (int) x.ano;
                return Response.AsJson(AbateDiferenteUltimaAmortizacao(ano), HttpStatusCode.OK);

            };
            
        }
        #endregion

        #region Rotas
        /// <summary>
        /// Passes the year and month straight to the service; the result is always reported as
        /// successful, with empty message fields.
        /// </summary>
        public APIResponse<List<CInventarioResumido>> DevAquisicaoBens(int Ano, int Mes)
        {
            ContabilidadeService dsContabilidade = new ContabilidadeService();
            return new APIResponse<List<CInventarioResumido>>(dsContabilidade.GetAquisicaoBens(Ano, Mes), true, "","",System.Net.HttpStatusCode.OK);
        }
        public APIResponse<List<CAbateBensCentroCustos>> DevValorLiquidoAbateBensCentroCustosMensal(int ano, int mes)
        {
            // Optional query-string value; when Utils.IsNumber rejects it, mesLancamento stays 0
            // and falls back to mes below.
            string sMesLancamento = base.Context.Request.Query.mesLancamento;
            int mesLancamento = 0;
            if (Utils.IsNumber(sMesLancamento))
            {
                mesLancamento = Convert.ToInt16(sMesLancamento);
            }
            if (mesLancamento == 0)
            {
                //Se não foi passado, coloca o mês atual, já que não há necessidade de ajustar (não há movimento sem ser no mês em oussa, já que sendo assim não consta no mapa a ajustar, pois o valor está na coluna correta
                mesLancamento = mes;
            }
            ContabilidadeService contabilidadeService = new ContabilidadeService();
            InvService dsInv = new InvService();
            //Temos de ir dar o principio de incorporação dos bens, ou seja, o ultimo inventario anual com o mes  do periodo + 1
            var listAbates = dsInv.GetPkBensAbatidos(ano, mes);
            // Returns before the cost-centre check, so a period with no abatements reports success
            // even when no cost centres exist for the year.
            if (listAbates.Count == 0)
            {
                return new APIResponse<List<CAbateBensCentroCustos>>(new List<CAbateBensCentroCustos>(), true, "", "",
                 System.Net.HttpStatusCode.OK);

            }
            //Verificar se temos os centro de custos neste ano, caso contrario temos que passar
            //o ano de 12 do ano anterior, ou seja, o fim do anteriror, aí até ano seguinte que mudam
            int anoCC = ano-1;
            //Determina quantos meses decorreram do ano econômico -> SE mes
            //está entre 8 e 12 é qual mês, se 1 e 7 é ano anterior...
            if (mesLancamento > 8)
            {
                // Only launch months above 8 use the requested year. For example, ano 2023 with
                // mesLancamento 9 gives anoCC 2023, while mesLancamento 8 or lower gives 2022.
                anoCC = ano;
            }
            //Válida se encontra CC no ano que lhe é atribuido
            if (
                DB.Select("TOP 1 " + I_CentroCustos.Columns.FK_Inventario).From(I_CentroCustos.Schema)
                    .Where(I_CentroCustos.Columns.AnoLetivo).IsEqualTo(anoCC)
                    .ExecuteDataSet().Tables[0].Rows.Count == 0)
            {
                // The TOP 1 query only tests whether any cost-centre row exists for anoCC; with
                // none, the call fails with BadRequest and an empty list.
                return new APIResponse<List<CAbateBensCentroCustos>>(new List<CAbateBensCentroCustos>(), false,
                    "Não existem centro de custos definidos para a data pretendida", "",
                    System.Net.HttpStatusCode.BadRequest);
            }
            //Temos de ter o inventário do fim do ano anterior.
            List<CInventario> listInventarioCompleto = dsInv.CarregaInventario(true, new DateTime(ano, 12, 31), false, false, false,
                listAbates, false);
            // Int-keyed index of the loaded inventory, handed to the service so it can look up the
            // abated assets it reports on.
            Dictionary<int, CInventario> invCompletoDictionary = dsInv.ConverteParaDicionario(listInventarioCompleto);
            //Devemos passar o mes a que nos queremos referir, e o mês do ano em que queremos o resumo
            return new APIResponse<List<CAbateBensCentroCustos>>(
                contabilidadeService.DevValorLiquidoAbateBensCentroCustosMensal(ano, mes,mesLancamento,invCompletoDictionary), true, "", "",
                System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Range version of the abatement report. It loads the inventory once for the whole range
        /// and reuses it for every month. Unlike the single-month method, it performs no
        /// cost-centre check and takes the launch month from stored data rather than from the query
        /// string.
        /// </summary>
        public APIResponse<List<CAbateBensCentroCustos>> GetAbatesIntervalo(int ano, int mesInicial, int mesFinal)
        {
            ContabilidadeService contabilidadeService = new ContabilidadeService();
            var res= new List<CAbateBensCentroCustos>();
            // Month-to-launch-date map for the year's abatements; a month can be missing from it
            // or map to DateTime.MinValue.
            var dcMeses = contabilidadeService.GetDcMesesDataLancamentoAbates(ano);

            //Temos de ir dar o principio de incorporação dos bens, ou seja, o ultimo inventario anual com o mes  do periodo + 1
            InvService dsInv = new InvService();
            // Abated keys for the whole range. If none are found, the method returns an empty
            // success before loading any inventory.
            var listAbates = dsInv.GetPkBensAbatidos(ano, mesInicial,mesFinal);
            if (listAbates.Count == 0)
            {
                return new APIResponse<List<CAbateBensCentroCustos>>(new List<CAbateBensCentroCustos>(), true, "", "",
                 System.Net.HttpStatusCode.OK);

            }
            //Temos de ter o inventário do fim do ano anterior.
            List<CInventario> listInventarioCompleto = dsInv.CarregaInventario(true, new DateTime(ano, 12, 31), false,
                false, false,
                listAbates, false);
            Dictionary<int, CInventario> invCompletoDictionary = dsInv.ConverteParaDicionario(listInventarioCompleto);
            //Devemos passar o mes a que nos queremos referir, e o mês do ano em que queremos o resumo
            for (int mes = mesInicial; mes <= mesFinal; mes++)
            {
                // Defaults the launch month to the month being reported, which is kept when there
                // is no usable stored date.
                var mesLancamento = mes;
                if (dcMeses.ContainsKey(mes))
                {
                    var dataLancamento = dcMeses[mes];
                    // DateTime.MinValue counts as having no date. For example, if month 3 maps to
                    // a date in May, month 3 is reported with launch month 5.
                    if (dataLancamento != DateTime.MinValue)
                    {
                        mesLancamento = dataLancamento.Month;
                    }
                }
                // Appends each month's rows in ascending month order; if mesInicial exceeds
                // mesFinal, the loop never runs and the result is empty.
                res.AddRange(contabilidadeService.DevValorLiquidoAbateBensCentroCustosMensal(ano, mes,
                    mesLancamento, invCompletoDictionary));
            }
            return new APIResponse<List<CAbateBensCentroCustos>> (res,true, "", "",
                System.Net.HttpStatusCode.OK);
        }
        /// <summary>
        /// Concatenates one service call per month from MesInicial to MesFinal inclusive, with no
        /// early exit, and always reports success.
        /// </summary>
        public APIResponse<List<CInventarioResumido>> GetAquisicaoBensIntervalo(int Ano, int MesInicial, int MesFinal)
        {
            ContabilidadeService contabilidadeService = new ContabilidadeService();
            var res= new List<CInventarioResumido>();
            for (int mes = MesInicial; mes <= MesFinal; mes++)
            {
                res.AddRange(contabilidadeService.GetAquisicaoBens(Ano, mes));
            }  
            return new APIResponse<List<CInventarioResumido>>(res, true, "","",System.Net.HttpStatusCode.OK);
        }
        public APIResponse<List<string>> ComparaValorAquisicaoComPOC(int ano)
        {
            ContabilidadeService contabilidadeService=new ContabilidadeService();
            return new APIResponse<List<string>>(contabilidadeService.ComparaValorAquisicaoComPOC(ano), true, "", "",
                System.Net.HttpStatusCode.OK);
        }
        /// <summary>
        /// Single-month overload; the three-argument overload below answers the range route.
        /// </summary>
        public APIResponse<List<ContabilidadeService.AmortizacaoCorrente>> GetAmortizacoesCorrentesDoMes(int Ano, int Mes)
        {
            
            ContabilidadeService contabilidadeService=new ContabilidadeService();
            return new APIResponse<List<ContabilidadeService.AmortizacaoCorrente>>(contabilidadeService.GetAmortizacoesCorrentesDoMes(Ano,Mes), true, "", "",System.Net.HttpStatusCode.OK);
        }

        public APIResponse<List<ContabilidadeService.AmortizacaoCorrente>> GetAmortizacoesCorrentesDoMes(int ano, int mesInicial, int mesFinal)
        {
            
            ContabilidadeService contabilidadeService=new ContabilidadeService();
            return new APIResponse<List<ContabilidadeService.AmortizacaoCorrente>>(contabilidadeService.GetAmortizacoesCorrentesDoMes(ano,mesInicial,mesFinal), true, "", "",System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Delegates the comparison to the service and returns its list of strings with success set
        /// to true.
        /// </summary>
        public APIResponse<List<string>> ComparaAmortizacoesComContabilidade(int anoEconomico, int mesInicial, int mesFinal)
        {
            
            ContabilidadeService contabilidadeService=new ContabilidadeService();
            return new APIResponse<List<string>>(contabilidadeService.ComparaAmortizacoesComContabilidade(anoEconomico,mesInicial,mesFinal), true, "", "",System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns the service list unwrapped, so this route's JSON has no APIResponse envelope.
        /// </summary>
        public List<CInfo> GetBensSemClassPatrimonial()
        {
            ContabilidadeService contabilidadeService=new ContabilidadeService();
            return contabilidadeService.GetBensSemClassPatrimonial();
        }

        public List<CInfo> GetBensComClassPatrimonialInvalidas()
        {
            ContabilidadeService contabilidadeService=new ContabilidadeService();
            var lstInfo= contabilidadeService.GetBensComClassPatrimonialInvalidas();
            // Keeps only the entries whose Msg contains the word "inválida", using
            // String.Contains, which is ordinal and case-sensitive.
            return lstInfo.FindAll(x => x.Msg.Contains("inválida"));
        }

        public APIResponse<List<ValorAlterPatrimoniaisPorConta>> GetValorAcrescimosPorConta(int ano)
        {
            AtivosFixosService ativosFixosService=new AtivosFixosService();
            return new APIResponse<List<ValorAlterPatrimoniaisPorConta>>(ativosFixosService.GetValorAcrescimosPorConta(ano), true, "", "",System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Parameterless overload used by the route without a year segment.
        /// </summary>
        public APIResponse<List<ValorAlterPatrimoniaisPorConta>> GetValorAcrescimosPorConta()
        {
            AtivosFixosService ativosFixosService=new AtivosFixosService();
            return new APIResponse<List<ValorAlterPatrimoniaisPorConta>>(ativosFixosService.GetValorAcrescimosPorConta(), true, "", "",System.Net.HttpStatusCode.OK);
        }

        public APIResponse<List<ValorAlterPatrimoniaisPorConta>> GetValorDiminuicoesPorConta(int ano)
        {
            AtivosFixosService ativosFixosService=new AtivosFixosService();
            return new APIResponse<List<ValorAlterPatrimoniaisPorConta>>(ativosFixosService.GetValorDiminuicoesPorConta(ano), true, "", "",System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Parameterless counterpart of the yearly diminutions query, used by the route without a
        /// year segment.
        /// </summary>
        public APIResponse<List<ValorAlterPatrimoniaisPorConta>> GetValorDiminuicoesPorConta()
        {
            AtivosFixosService ativosFixosService=new AtivosFixosService();
            return new APIResponse<List<ValorAlterPatrimoniaisPorConta>>(ativosFixosService.GetValorDiminuicoesPorConta(), true, "", "",System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Yearly values by account for acquisitions; the next method is the same query for
        /// abatements.
        /// </summary>
        public APIResponse<List<ValorPorContaTipoAquisicaoAbate>> GetValoresPorContaTipoAquisicao(int ano)
        {
            AtivosFixosService ativosFixosService=new AtivosFixosService();
            return new APIResponse<List<ValorPorContaTipoAquisicaoAbate>>(ativosFixosService.GetValoresPorContaTipoAquisicao(ano), true, "", "",System.Net.HttpStatusCode.OK);
        }

        public APIResponse<List<ValorPorContaTipoAquisicaoAbate>> GetValoresPorContaTipoAbate(int ano)
        {
            AtivosFixosService ativosFixosService=new AtivosFixosService();
            return new APIResponse<List<ValorPorContaTipoAquisicaoAbate>>(ativosFixosService.GetValoresPorContaTipoAbate(ano), true, "", "",System.Net.HttpStatusCode.OK);
        }
        /// <summary>
        /// Only the first apikey header value is checked. A missing header makes FirstOrDefault
        /// return null, and any value other than the expected constant also gives Unauthorized with
        /// an empty list.
        /// </summary>
        public APIResponse<List<InventarioTipoAquisicao>> GetNumInventarioValoresPorTipoAquisicao(int ano)
        {
            //Validar se o request tem autenticação feita ...
            var apikey = base.Context.Request.Headers["apikey"].FirstOrDefault();
            //validar a apikey ....
            if (apikey == null)
                return new APIResponse<List<InventarioTipoAquisicao>>(new List<InventarioTipoAquisicao>(), false, "Requer autenticação", "",
                    System.Net.HttpStatusCode.Unauthorized);
            // Both failure branches return the same message, so a missing key and a wrong key look
            // the same to the caller.
            if (apikey != "API_KEY_PLACEHOLDER")
                return new APIResponse<List<InventarioTipoAquisicao>> (new List<InventarioTipoAquisicao>(), false, "Requer autenticação", "",
                    System.Net.HttpStatusCode.Unauthorized);
            // Reached only after the key check passes; it queries the ContabilidadeSNC service for
            // the year.
            ContabilidadeSNC cs=new ContabilidadeSNC();
            return new APIResponse<List<InventarioTipoAquisicao>>(cs.GetNumInventarioValoresPorTipoAquisicao(ano), true, "","",System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Guarded by the same apikey check as the other ContabilidadeSNC endpoints before it runs
        /// the validation for the year.
        /// </summary>
        public APIResponse<Dictionary<string, double[]>> ValidaMapaFinanceiro_MovimentosContab(int ano)
        {
            //Validar se o request tem autenticação feita ...
            var apikey = base.Context.Request.Headers["apikey"].FirstOrDefault();
            //validar a apikey ....
            if (apikey == null)
                return new APIResponse<Dictionary<string, double[]>>(new Dictionary<string, double[]>(), false, "Requer autenticação", "",
                    System.Net.HttpStatusCode.Unauthorized);
            if (apikey != "API_KEY_PLACEHOLDER")
                return new APIResponse<Dictionary<string, double[]>> (new Dictionary<string, double[]>(), false, "Requer autenticação", "",
                    System.Net.HttpStatusCode.Unauthorized);
            ContabilidadeSNC cs=new ContabilidadeSNC();
            // The second and third arguments are fixed at 12 and true, so the route can set only
            // the year.
            return new APIResponse<Dictionary<string, double[]>>(cs.ValidaMapaFinanceiro_MovimentosContab(ano, 12, true), true, "","",System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Guarded by the same apikey check; it returns the abatement messages as one flat list.
        /// </summary>
        public APIResponse<List<string>> AbateDiferenteUltimaAmortizacao(int ano)
        {
            //Validar se o request tem autenticação feita ...
            var apikey = base.Context.Request.Headers["apikey"].FirstOrDefault();
            //validar a apikey ....
            if (apikey == null)
                return new APIResponse<List<string>>(new List<string>(), false, "Requer autenticação", "",
                    System.Net.HttpStatusCode.Unauthorized);
            if (apikey != "API_KEY_PLACEHOLDER")
                return new APIResponse<List<string>> (new List<string>(), false, "Requer autenticação", "",
                    System.Net.HttpStatusCode.Unauthorized);
            ContabilidadeSNC cs=new ContabilidadeSNC();
            var dcAbates= cs.AbateDiferenteUltimaAmortizacao(ano);
            // Flattens the dictionary values into one list in the order the dictionary enumerates
            // them, dropping the keys.
            return new APIResponse<List<string>>(dcAbates.SelectMany(x=>x.Value).ToList(), true, "","",System.Net.HttpStatusCode.OK);
        }
        #endregion
    }
}
