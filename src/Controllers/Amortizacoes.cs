/*
 * Exposes HTTP routes that compute, check and recalculate asset amortizations by cost centre for a
 * year and a month or month range. Each route casts its path values or binds its body, then calls
 * one of the public methods below. Those methods create their own ContabilidadeService,
 * ContabilidadeSNC or InvService instances for the call and wrap the result in an APIResponse or a
 * Nancy Response. Amortization listings are serialized to JSON, compressed with Utils.Zip and
 * returned as a byte list. The write paths share the static InvService.EstaAGravarAmortizacoes
 * flag: each checks it, sets it before writing and clears it on success or exception, so a request
 * that arrives while it is set gets an error.
 */
using Dradetix.Models;
using Dradetix.Services;
using Dradetix.Services.SNC;
using InovarMais.Core;
using InovarMais.Core.Classes;
using InovarMais.Core.Data;
using InovarMais.Core.DB;
using InovarMais.Core.Extensions.Data;
using InvDAL;
using InvDAL.DAL;
using InvDAL.Dto;
using Nancy;
using Nancy.ModelBinding;
using Newtonsoft.Json;
using Relatorios.Inventario;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix.Controllers
{
    /// <summary>
    /// Credentials, where checked, are read inside individual methods from request headers or bound
    /// body values, not at module level.
    /// </summary>
    public class Amortizacoes : NoSecureNancyModule
    {
        /// <summary>
        /// Registers every route; path segments arrive as dynamic values and are cast to int before
        /// the handler method is called.
        /// </summary>
        public Amortizacoes()
        {

            // Only the year comes from the path; the month comes from the query string value mes,
            // with an optional mesLancamento, both read inside GetAmortizacoes.
            Get["api/amortizacoes/{ano}"] = x =>
            {
                int ano = (int)x.ano;

                return Response.AsJson(GetAmortizacoes(ano), HttpStatusCode.OK);
            };

            // No month validation happens here; if mesinicial is greater than mesfinal, the loop
            // in GetAmortizacoesIntervalo never runs and the zipped payload is an empty JSON list.
            Get["api/amortizacoes/{ano}/{mesinicial}/{mesfinal}"] = x =>
            {
                int ano = (int)x.ano;
                int mesInicio = (int)x.mesinicial;

                int mesFim = (int)x.mesfinal;

                return Response.AsJson(GetAmortizacoesIntervalo(ano, mesInicio, mesFim), HttpStatusCode.OK);
            };

            // The launch month can be overridden with the query value mesLancamento; otherwise it
            // equals mes.
            Get["api/amortizacoes/bens/centrocustos/naoatribuidos/{ano}/{mes}"] = x =>
            {
                int ano = (int)x.ano;
                int mes = (int)x.mes;

                return Response.AsJson(GetBensComCentroCustosInvalidos(ano, mes), HttpStatusCode.OK);
            };

            // The extra /p/ segment routes to the three-argument overload, which merges results
            // across the month range.
            Get["api/amortizacoes/bens/centrocustos/naoatribuidos/p/{ano}/{mesinicial}/{mesfinal}"] = x =>
            {
                int ano = (int)x.ano;
                int mesInicio = (int)x.mesinicial;
                int mesFim = (int)x.mesfinal;

                return Response.AsJson(GetBensComCentroCustosInvalidos(ano, mesInicio, mesFim), HttpStatusCode.OK);
            };

            // The result is capped at 1000 validation entries by
            // GetValidacaoAmortizacoesContabilidade.
            Get["api/amortizacoes/validacao/contabilidade/{ano}/{mesinicial}/{mesfinal}"] = x =>
            {
                int ano = (int)x.ano;
                int mesInicial = (int)x.mesinicial;
                int mesFinal = (int)x.mesfinal;
                return Response.AsJson(GetValidacaoAmortizacoesContabilidade(ano, mesInicial, mesFinal), HttpStatusCode.OK);
            };

            // Takes no parameters; the apikey header check happens in the called method.
            Get["api/amortizacoes/validacao/contabilidade/DataAmortizacaoInferior"] = x =>
            {
               
                return Response.AsJson(GetAmortizacoesComDataInferiorAquisicao(), HttpStatusCode.OK);
            };

            Post["api/amortizacoes/recalcular/gravarAmortizacoes/inovar"] = x =>
            {
                // CInfo.ValorStr is passed as the user name and CInfo.Msg as the password that
                // Utils.PassDiariaValida checks.
                var sItem = this.Bind<CInfo>();


                return RecalcularGravarAmortizacoes(sItem.ValorStr, sItem.Msg);
            };

            Post["api/amortizacoes/recalcular/gravarAmortizacoes/mensal/ano/mes"] = x =>
            {
                // Only the year and month come from the body; the username and password are read
                // from headers in GravarAmortizacoesMensais.
                var value = this.Bind<AnoMes>();
                return GravarAmortizacoesMensais(value.Ano, value.Mes);
            };
        }



        /// <summary>
        /// Checks the apikey header, then recalculates and saves the month's amortizations through
        /// GravaNovasAmortizacoes before reading them back by cost centre. The result is returned
        /// as zipped JSON. Years up to 2015, and months outside 1 to 12, return success with an
        /// empty byte list.
        /// </summary>
        public APIResponse<List<byte>> GetAmortizacoes(int Ano)
        {
            string apiKey = Context.Request.Headers["apikey"].FirstOrDefault();
            if (apiKey == null)
            {
                return new APIResponse<List<byte>>(null, false, "Não autenticado", "", System.Net.HttpStatusCode.Unauthorized);
            }

            if (apiKey != "YOUR_API_KEY")
            {
                return new APIResponse<List<byte>>(null, false, "Não autenticado", "", System.Net.HttpStatusCode.Unauthorized);
            }
            

          
            // A missing or non-numeric mes leaves MesInicial at 0, which skips the main branch and
            // falls through to the empty success response at the end.
            string strMesInicial = Context.Request.Query.mes;
            int MesInicial = 0;
            if (Dradetix.Services.Utils.IsNumber(strMesInicial))
            {
                MesInicial = Convert.ToInt16(strMesInicial);
            }
            string strMesLancamento = Context.Request.Query.mesLancamento;
            int MesLancamento = 0;
            if (Dradetix.Services.Utils.IsNumber(strMesLancamento))
            {
                MesLancamento = Convert.ToInt16(strMesLancamento);
            }

            // Example: ?mes=3 alone gives MesLancamento 3. ?mes=3&mesLancamento=4 computes
            // amortizations for March but reads cost-centre assignments for April.
            if (MesLancamento == 0)
            {
                MesLancamento = MesInicial;
            }

            ContabilidadeService cs = new ContabilidadeService();
            // Returns before any cost-centre or inventory data is read.
            if (Ano <= 2015)
            {
                return new APIResponse<List<byte>>(new List<byte>(), true, "", "", System.Net.HttpStatusCode.OK);
            }


            if (Ano >= 2016 && MesInicial > 0 && MesInicial < 13)
            {
                // Refuses the request while another recalculation holds the shared static flag.
                if (InvService.EstaAGravarAmortizacoes)
                {
                    return new APIResponse<List<byte>>(null, false, "Existem amortizações a serem gravadas, por favor aguarde", "", System.Net.HttpStatusCode.BadRequest);
                }

                InvService _invService = new InvService();



                // Cost-centre rows are read for the launch month only, since it is passed as both
                // start and end. An empty table aborts the request before anything is written.
                DataTable dt = cs.GetDataTableInvCentroCustos(Ano, MesLancamento, MesLancamento);
                if (dt.Rows.Count == 0)
                {
                    return new APIResponse<List<byte>>(null, false, "Não existem centro de custos definidos para a data pretendida", "", System.Net.HttpStatusCode.BadRequest);
                }
                try
                {
                    // The flag is set just before the write and cleared after it. The catch clears
                    // it as well, so a failed write does not block later requests. The error is
                    // rethrown as a BadRequest with the original exception as the inner exception.
                    InvService.EstaAGravarAmortizacoes = true;
                    _invService.GravaNovasAmortizacoes(Ano, MesInicial, Context.Request.Url, "PROCESSO_RECALC_TODAS_AMORTIZACOES_ANO_MES_" + Ano + "/" + MesInicial);
                    InvService.EstaAGravarAmortizacoes = false;
                }
                catch (Exception ex)
                {
                    InvService.EstaAGravarAmortizacoes = false;
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);
                }


                // Ids of assets that have amortizations in the requested month; this set filters
                // the inventory ids below.
                HashSet<int> idInvsComAmortizacoes = _invService.GetIdsBensAmortizacoesDoMes(Ano, MesInicial);

                
                Dictionary<int, DTOAmortizacao> dcAmortizacoes = _invService.DevDcAmortizacoes();

                List<int> locaisSemCC = new List<int>();

                // Keeps only the distinct asset ids that both appear in the cost-centre table and
                // have amortizations this month, so CarregaInventario loads just those assets.
                List<int> invsAtivas = dt.ColumnAsList<int>(I_Inventario.Columns.Pk_Inventario).Distinct().ToList();
                invsAtivas.RemoveAll(x => !idInvsComAmortizacoes.Contains(x));
                List<CInventario> listaInv = _invService.CarregaInventario(true, DateTime.Today, false, false, false, invsAtivas);
                Dictionary<int, CInventario> dcInv = _invService.ConverteParaDicionario(listaInv);

                // Builds the per-cost-centre rows for the month, using dcAmortizacoes and dcInv as
                // lookups; locaisSemCC is passed by reference to the service.
                List<AmortCentroCustosSimplificado> lstAmortizacoesTotais = cs.DevAmortizacoesCentroCustosMensal(dt, Ano, MesInicial, MesLancamento, dcAmortizacoes, ref locaisSemCC,dcInv);
                // The JSON text is compressed, and the byte array is turned into a list because
                // APIResponse is typed on List<byte>.
                byte[] data = Dradetix.Services.Utils.Zip(JsonConvert.SerializeObject(lstAmortizacoesTotais));               
                List<byte> TBytes = data.ToList();
                return new APIResponse<List<byte>>(TBytes, true, "", "", System.Net.HttpStatusCode.OK);
            }

            // Reached when Ano is 2016 or later but MesInicial is 0 or above 12.
            return new APIResponse<List<byte>>(new List<byte>(), true, "", "", System.Net.HttpStatusCode.OK);
        }



        /// <summary>
        /// Read-only counterpart of GetAmortizacoes with no apikey check and no recalculation. It
        /// loads the year's cost-centre table, amortization lookup and inventory once, then calls
        /// DevAmortizacoesCentroCustosMensal for each month from MesInicial to MesFinal. Each
        /// result is flattened into reduced records, and the combined list is returned as zipped
        /// JSON.
        /// </summary>
        public APIResponse<List<byte>> GetAmortizacoesIntervalo(int Ano, int MesInicial, int MesFinal)
        {
            ContabilidadeService cs = new ContabilidadeService();


            List<CAmortCentroCustosReduzido> lstAmortizacoes = new List<CAmortCentroCustosReduzido>();



            // Cost centres for all twelve months are loaded once, whatever range was requested,
            // and reused in every loop iteration.
            DataTable dt = cs.GetDataTableInvCentroCustos(Ano, 1, 12);

            InvService _invService = new InvService();
            Dictionary<int, DTOAmortizacao> dcAmortizacoes = _invService.DevDcAmortizacoes();

            // Maps a month number to its launch date; DateTime.MinValue marks a month with no date
            // set.
            Dictionary<int, DateTime> dicDatasLancamento = cs.GetDcMesesDataLancamento(Ano);

            List<int> invsAtivas = dt.Distinct(I_Inventario.Columns.Pk_Inventario).ToList();
            List<CInventario> listaInv = new List<CInventario>();
            listaInv = _invService.CarregaInventario(true, DateTime.Today, false, false, false, invsAtivas);

            Dictionary<int, CInventario> dcInv = _invService.ConverteParaDicionario(listaInv);

            for (int i = MesInicial; i <= MesFinal; i++)
            {

                // Example: if month 12 has the launch date 2021-01-10, MesLancamento becomes 1. A
                // missing entry or a MinValue date keeps the month itself. Only the Month part of
                // the date is used.
                int MesLancamento = i;

                if (dicDatasLancamento.ContainsKey(i))
                {
                    DateTime dtLeg = dicDatasLancamento[i];
                    if (dtLeg != DateTime.MinValue)
                    {
                        MesLancamento = dtLeg.Month;
                    }
                }

               
                // A new list for each month, so the service's by-ref output never carries over
                // between months.
                List<int> locaisSemCC_Mes = new List<int>();


                List<AmortCentroCustosSimplificado> listAmortizacoesMensais = cs.DevAmortizacoesCentroCustosMensal(dt, Ano, i, MesLancamento, dcAmortizacoes, ref locaisSemCC_Mes, dcInv);

                foreach (AmortCentroCustosSimplificado amort in listAmortizacoesMensais)
                {
                    // Copies only these eight fields, so the output omits the other members of
                    // AmortCentroCustosSimplificado.
                    CAmortCentroCustosReduzido amortReduzida = new CAmortCentroCustosReduzido(
                        amort.Valor,
                        amort.IdInv,
                        amort.AmMesCorr,
                        amort.CN5,
                        amort.NInv,
                        amort.Ano,
                        amort.Mes,
                        amort.AnoLetivo
                    );

                    lstAmortizacoes.Add(amortReduzida);
                }

            }
                      
            byte[] data = Dradetix.Services.Utils.Zip(JsonConvert.SerializeObject(lstAmortizacoes));
            List<byte> TBytes = data.ToList();
            return new APIResponse<List<byte>>(TBytes, true, "", "", System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Single-month lookup of assets whose cost-centre assignment is invalid, keyed by asset id
        /// with a message. From 2018 it uses ContabilidadeSNC.GetBensComCentroCustosInvalidosV2;
        /// earlier years use ContabilidadeService with the loaded inventory list.
        /// </summary>
        public APIResponse<Dictionary<int, string>> GetBensComCentroCustosInvalidos(int Ano, int Mes)
        {
            string strMesLancamento = Context.Request.Query.mesLancamento;
            int MesLancamento = 0;
            if (Dradetix.Services.Utils.IsNumber(strMesLancamento))
            {
                MesLancamento = Convert.ToInt16(strMesLancamento);
            }

            if (MesLancamento == 0)
            {
                MesLancamento = Mes;
            }

            // The year decides the implementation: 2018 and later use the V2 path; earlier years
            // load inventory and use ContabilidadeService.
            if (Ano >= 2018)
            {
                ContabilidadeSNC _cs = new ContabilidadeSNC();

                Dictionary<int, DateTime> dicDatasLancamento = new Dictionary<int, DateTime>();

                // Example: Ano 2019, Mes 5, mesLancamento 6 gives {5: 2019-06-01}. A launch month
                // outside 1 to 12 makes the DateTime constructor throw.
                dicDatasLancamento.Add(Mes, new DateTime(Ano,MesLancamento,1));

                return new APIResponse<Dictionary<int, string>>(_cs.GetBensComCentroCustosInvalidosV2(Ano, Mes, Mes, dicDatasLancamento), true, "", "", System.Net.HttpStatusCode.OK);
            }

            ContabilidadeService cs = new ContabilidadeService();
            InvService _invService = new InvService();

            List<CInventario> listaInv = new List<CInventario>();
            // Passes an empty id list to CarregaInventario, unlike the other methods, which pass
            // explicit asset ids.
            listaInv = _invService.CarregaInventario(true, DateTime.Today, false, false, false, new List<int>());


            return new APIResponse<Dictionary<int, string>>(cs.GetBensComCentroCustosInvalidos(Ano, Mes, MesLancamento, listaInv), true, "", "", System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Month-range version. Launch dates are loaded before the year branch because the V2 path
        /// and the per-month loop both use them.
        /// </summary>
        public APIResponse<Dictionary<int, string>> GetBensComCentroCustosInvalidos(int Ano, int MesInicial, int MesFinal)
        {
            ContabilidadeService cs = new ContabilidadeService();

            InvService _invService = new InvService();

            Dictionary<int, DateTime> dicDatasLancamento = cs.GetDcMesesDataLancamento(Ano);

            if (Ano >= 2018)
            {
                ContabilidadeSNC _cs = new ContabilidadeSNC();
                return new APIResponse<Dictionary<int, string>>(_cs.GetBensComCentroCustosInvalidosV2(Ano, MesInicial, MesFinal, dicDatasLancamento), true, "", "", System.Net.HttpStatusCode.OK);
            }

            List<CInventario> listaInv = new List<CInventario>();
            listaInv = _invService.CarregaInventario(true, DateTime.Today, false, false, false, new List<int>());

            Dictionary<int, string> bensInvalidos = new Dictionary<int, string>();

            // Launch months are resolved the same way as in GetAmortizacoesIntervalo, and each
            // month is checked on its own.
            for (int mes = MesInicial; mes <= MesFinal; mes++)
            {
                int MesLancamento = mes;

                if (dicDatasLancamento.ContainsKey(mes))
                {
                    DateTime dtLeg = dicDatasLancamento[mes];
                    if (dtLeg != DateTime.MinValue)
                    {
                        MesLancamento = dtLeg.Month;
                    }
                }


                Dictionary<int, string> dicBensInvalidosMensais = cs.GetBensComCentroCustosInvalidos(Ano, mes, MesLancamento, listaInv);

                // Merges the monthly results; when an asset is invalid in several months, the
                // message from the earliest month is the one kept.
                foreach (int idBem in dicBensInvalidosMensais.Keys)
                {
                    if (!bensInvalidos.ContainsKey(idBem))
                    {
                        bensInvalidos.Add(idBem, dicBensInvalidosMensais[idBem]);
                    }
                }
            }



            return new APIResponse<Dictionary<int, string>>(bensInvalidos, true, "", "", System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Loads cost-centre rows for the range and inventory for their distinct asset ids, then
        /// runs Check_AmortizacoesContabilidade over them.
        /// </summary>
        public APIResponse<List<CValidadorDadosGerais>> GetValidacaoAmortizacoesContabilidade(int Ano, int MesInicial, int MesFinal)
        {
            InvService _invService = new InvService();

            ContabilidadeService cs = new ContabilidadeService();
            DataTable dtAmortizacoe = cs.GetDataTableInvCentroCustos(Ano, MesInicial, MesFinal);

            List<int> invAmortizacoes = dtAmortizacoe.ColumnAsList<int>(I_Inventario.Columns.Pk_Inventario);
            invAmortizacoes = invAmortizacoes.Distinct().ToList();

            List<CInventario> listaInv = new List<CInventario>();
            listaInv = _invService.CarregaInventario(true, DateTime.Today, false, false, false, invAmortizacoes);
            Dictionary<int, CInventario> dcInv = _invService.ConverteParaDicionario(listaInv);


            List<CValidadorDadosGerais> lstValidacao = cs.Check_AmortizacoesContabilidade(dtAmortizacoe, Ano, MesInicial, MesFinal, dcInv);
            // Returns at most the first 1000 entries, in the order the service produced them.
            if (lstValidacao.Count > 1000)
            {
                lstValidacao = lstValidacao.GetRange(0, 1000);
            }

            return new APIResponse<List<CValidadorDadosGerais>>(lstValidacao, true, "", "", System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Requires the apikey header to match; failures return an empty list with Unauthorized,
        /// not null.
        /// </summary>
        public APIResponse<List<string>> GetAmortizacoesComDataInferiorAquisicao()
        {
            string apiKey = Context.Request.Headers["apikey"].FirstOrDefault();
            if (apiKey == null)
            {
                return new APIResponse<List<string>>(new List<string>(), false, "Não autenticado", "", System.Net.HttpStatusCode.Unauthorized);
            }

            if (apiKey != "YOUR_API_KEY")
            {
                return new APIResponse<List<string>>(new List<string>(), false, "Não autenticado", "", System.Net.HttpStatusCode.Unauthorized);
            }

            InvService _invService = new InvService();

            return new APIResponse<List<string>>(_invService.GetAmortizacoesComDataInferiorAquisicao(), true, "", "", System.Net.HttpStatusCode.OK);

        }

        /// <summary>
        /// Full recalculation of all amortizations. It checks the daily password, refuses while the
        /// shared flag is set, then holds the flag during InvService.RecalcularGravarAmortizacoes.
        /// </summary>
        public Response RecalcularGravarAmortizacoes(string user, string pass)
        {

            if (!Utils.PassDiariaValida(pass))
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.BadRequest);
            }

            if (InvService.EstaAGravarAmortizacoes)
            {
                return Utils.EnviarMensagemErro("Neste momento está a correr uma tarefa para recalcular as amortizações. Por favor aguarde.", null, HttpStatusCode.BadRequest);
            }



            try
            {
                InvService _invService = new InvService();
                // The flag is set inside the try, so the catch clears it even if the recalculation
                // throws. The error is rethrown as a BadRequest wrapping the original.
                InvService.EstaAGravarAmortizacoes = true;
                _invService.RecalcularGravarAmortizacoes(user, "PROCESSO_RECALC_TODAS_AMORTIZACOES");
                InvService.EstaAGravarAmortizacoes = false;

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                InvService.EstaAGravarAmortizacoes = false;
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);
            }
        }

       

        /// <summary>
        /// Recalculates and saves one month's amortizations. Checks run in order: the username
        /// header is present and equals the fixed name, the password header is present and passes
        /// the daily check, no recalculation is running, the year is within 1900 to 2200, and the
        /// month is within 1 to 12. Every credential failure returns the same Unauthorized message.
        /// </summary>
        public Response GravarAmortizacoesMensais(int Ano, int Mes)
        {
          

            string user = Context.Request.Headers["username"].FirstOrDefault();
            if (string.IsNullOrWhiteSpace(user))
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.Unauthorized);
            }

            if (user != "Importador_dradetix")
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.Unauthorized);
            }

            string pass = Context.Request.Headers["password"].FirstOrDefault();
            if (string.IsNullOrWhiteSpace(pass))
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.Unauthorized);
            }

            if (!Utils.PassDiariaValida(pass))
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.Unauthorized);
            }

            if (InvService.EstaAGravarAmortizacoes)
            {
                return Utils.EnviarMensagemErro("Neste momento está a correr uma tarefa para recalcular as amortizações mensais. Por favor aguarde.", null, HttpStatusCode.BadRequest);
            }

            if (Ano < 1900 || Ano > 2200)
            {
                return Utils.EnviarMensagemErro("O ano está fora do alcançe", null, HttpStatusCode.BadRequest);
            }

            if (Mes < 1 || Mes > 12)
            {
                return Utils.EnviarMensagemErro("O mês não é válido", null, HttpStatusCode.BadRequest);
            }

            // The flag is set before the try, but the InvService instance is created inside it, so
            // a failure while creating or writing still clears the flag in the catch.
            InvService.EstaAGravarAmortizacoes = true;

                try
                {
                    InvService _invService = new InvService();
                    // The process label includes the year and month, for example "..._2020/3" for
                    // March 2020.
                    _invService.GravaNovasAmortizacoes(Ano,Mes, user, "PROCESSO_RECALC_TODAS_AMORTIZACOES_ANO_MES_" + Ano +"/" + Mes);
                    InvService.EstaAGravarAmortizacoes = false;

                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);

                }
                catch (Exception ex)
                {
                    InvService.EstaAGravarAmortizacoes = false;
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);                   
                }
        }
        
    }
}
