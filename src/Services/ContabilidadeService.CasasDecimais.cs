/*
 * Groups routines for linking inventory assets to the accounting module. One routine checks that
 * cost-centre codes stay unique per asset after an account substitution. Others load analytic
 * accounts, from a local service or a REST endpoint depending on the school year, and look up
 * commitment, RDF and requisition numbers per inventory id. A further six routines share one
 * algorithm: they round a field on a list of cost-centre split lines and push the leftover cent
 * difference onto a single line, so the split adds up to a given total. Most database-backed
 * methods first check TemContabilidade and return an empty or sentinel result when it is false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dradetix.Models;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALContab;
using DB = ContabilidadeDAL.DALContab.DB;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InovarMais.Core.Extensions.Data;
using InvDAL.Dto;
using InvDAL.DAL;
using RestSharp;
using ContabilidadeDAL.DALDTOs;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        /// <summary>
        /// Builds the set of eligible asset ids from three sources, rewrites in memory the analytic
        /// lines that carry the substituted account, then checks each asset for repeated CodNivel5
        /// codes. Returns distinct user messages, one per repeated code. LstIdsValidos ends up
        /// holding only the assets that are eligible, exist in the inventory and have no repeats.
        /// </summary>
        public List<String> ValidaRepeticoesCentroDeCustos(int AnoLetivo, ContasSubstituir InfoContaSubs, ref List<int> LstIdsValidos)
        {
            // Replaces whatever list the caller passed, so earlier contents never leak into the
            // result.
            LstIdsValidos = new List<int>();
            //CEI - chave = IdInventario
            Dictionary<int, DTOInventario> dcBensInd = new InventarioService().DevDcInventario();

            ContasSubstituir InfoContasSubstituir = InfoContaSubs;

            // Distinct is needed because ToDictionary throws on a duplicate key; the dictionary
            // only serves as a lookup set, and its values are unused.
            var dcIdBensSubs = DevIdsBensComCentroCustos(AnoLetivo, InfoContasSubstituir.ContaSubstituir).Distinct().ToDictionary(k => k, v => 0);

            //Verificar bens no benspatrimonio
            //1º - Anos anterior
            List<int> lstIdsAnoAnterior = DevIdsBensComCentroCustosContabilidade(AnoLetivo, AnoLetivo, InfoContasSubstituir.ContaSubstituir);
            //2º - Anos posterior
            List<int> lstIdsAnoPosterior = DevIdsBensComCentroCustosContabilidade(AnoLetivo + 1, AnoLetivo, InfoContasSubstituir.ContaSubstituir);

            // Merges ids from the current-year and next-year queries; the ContainsKey guard avoids
            // the ArgumentException that Add raises on an existing key.
            foreach (int id in lstIdsAnoAnterior)
            {
                if (!dcIdBensSubs.ContainsKey(id)) dcIdBensSubs.Add(id, 0);
            }

            foreach (int id in lstIdsAnoPosterior)
            {
                if (!dcIdBensSubs.ContainsKey(id)) dcIdBensSubs.Add(id, 0);
            }

            //Atribui o valor correcto aquela conta que vai ser substituida
            Dictionary<string, CDadosAnalitica> dcCentrocustosEncontradosTalaoesSubs = new Dictionary<string, CDadosAnalitica>();
            // Single-entry map: the key is the account code being replaced, and the value's
            // CodNivel5 is the code that takes its place.
            dcCentrocustosEncontradosTalaoesSubs.Add(InfoContasSubstituir.ContaSubstituir, InfoContasSubstituir.Dados);

            var dcCentroCustosEncontrados = DevDcContasCentroCustos(AnoLetivo);

            // The flattened list holds the same objects as dcCentroCustosEncontrados, since the
            // loop below assigns to members, which only compiles for a class. Rewriting CodNivel5
            // here therefore changes what the per-asset duplicate check sees.
            var LstAnalitcasParaSubs = dcCentroCustosEncontrados.SelectMany(x => x.Value).ToList();

            foreach (CDadosAnalitica dado in LstAnalitcasParaSubs)
            {
                if (dcCentrocustosEncontradosTalaoesSubs.ContainsKey(dado.CodNivel5))
                {
                    // A line whose code equals ContaSubstituir receives Dados.CodNivel5, so after
                    // substitution it may collide with a code the asset already has.
                    dado.CodNivel5 = dcCentrocustosEncontradosTalaoesSubs[dado.CodNivel5].CodNivel5;
                }
            }

            List<String> LstMsgDupla = new List<string>();

            // Starts from every asset and removes those that fail; keys are unique, so each Remove
            // drops at most one entry.
            LstIdsValidos = dcCentroCustosEncontrados.Keys.ToList();

            foreach (int IdInventario in dcCentroCustosEncontrados.Keys)
            {
                //Garantir que apenas bens válidos são substituidos
                if (!dcIdBensSubs.ContainsKey(IdInventario))
                {
                    LstIdsValidos.Remove(IdInventario);
                    continue;
                }

                // Also prevents the dictionary indexer below from throwing for an id that is
                // missing from the inventory.
                if (!dcBensInd.ContainsKey(IdInventario))
                {
                    LstIdsValidos.Remove(IdInventario);
                    continue;
                }

                DTOInventario dtoBem = dcBensInd[IdInventario];

                List<CDadosAnalitica> lstAnaliticasUmBem = dcCentroCustosEncontrados[IdInventario];

                List<String> LstCodNivel5Bem = new List<string>();

                // Quadratic scan: a code already seen for this asset marks a repeat. With three
                // equal codes two identical messages are produced, and a second Remove on an
                // already removed id just returns false.
                foreach (CDadosAnalitica nivel in lstAnaliticasUmBem)
                {
                    if (LstCodNivel5Bem.Contains(nivel.CodNivel5))
                    {
                        LstIdsValidos.Remove(IdInventario);
                        LstMsgDupla.Add($@"Não é possivel aplicar a conta no 'Bem' nº {dtoBem.NumInventario} porque fica com a C.Custos {nivel.CodNivel5} repetido");
                    }

                    LstCodNivel5Bem.Add(nivel.CodNivel5);
                }
            }

            // Distinct collapses the identical messages produced by triple or higher repeats.
            return LstMsgDupla.Distinct().ToList();
        }

        /// <summary>
        /// Loads the configuration again on every call and returns only its accounting endpoint.
        /// </summary>
        public String GetEndPointContabilidade()
        {
            InventarioService inventarioService = new InventarioService();

            I_Configuracao dados = inventarioService.CarregaConfiguracoes();

            return dados.EPointContab;
        }

        /// <summary>
        /// From school year 2019 on, the accounts come from the local service, and AnoEconomico is
        /// ignored. Earlier years call GET api/contasAnalitica/{AnoEconomico}/{AnoLetivo} on the
        /// configured endpoint. The REST branch returns null on any failure, so callers must handle
        /// null as well as an empty dictionary.
        /// </summary>
        public Dictionary<string, DTODadosAnalitica> GetContasAnaliticaContabilidade(int AnoEconomico, int AnoLetivo)
        {
            if (AnoLetivo >= 2019)
            {
                // Keeps only accounts whose CodNivel5 ends in "4".
                var contasAnaliticas = new DadosAnaliticaService().GetContasAnalticaAtivas(1, AnoLetivo).Values.ToList().FindAll(x => Utils.StrRight(x.CodNivel5, 1) == "4");
                Dictionary<string, DTODadosAnalitica> dcDadosAnaliticos = new Dictionary<string, DTODadosAnalitica>();
                
                foreach (var dadoAnalitico in contasAnaliticas)
                {
                    // Keyed by CodNivel5; when several accounts share a code, the first one listed
                    // wins.
                    if (!dcDadosAnaliticos.ContainsKey(dadoAnalitico.CodNivel5))
                        dcDadosAnaliticos.Add(dadoAnalitico.CodNivel5,dadoAnalitico);
                }
                return dcDadosAnaliticos;
            }
            
            String URL = new InventarioService().CarregaConfiguracoes().EPointContab;

            try
            {
                RestClient Cliente = new RestClient(URL);

                RestRequest request = new RestRequest("api/contasAnalitica/" + AnoEconomico + "/" + AnoLetivo, Method.GET);
                request.RequestFormat = DataFormat.Json;
                // RestSharp deserialises the JSON body into the dictionary type given as the
                // generic argument.
                IRestResponse<Dictionary<string, DTODadosAnalitica>> Resposta = Cliente.Execute<Dictionary<string, DTODadosAnalitica>>(request);

                // RestSharp's Execute reports transport errors through the response rather than
                // throwing, so a status of 0 also ends up returning null here.
                if (Resposta.StatusCode != System.Net.HttpStatusCode.OK)
                    return null;

                return Resposta.Data;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Two-step lookup: the first query finds the commitment linked to the inventory id, and
        /// the second reads that commitment's RDF and requisition numbers. Each failed step returns
        /// an Encargo built with two nulls.
        /// </summary>
        public Encargo getNumRDFContabilidade(int IdInventario)
        {
            // Needed because the query below maps a null FkInv to 0, so id 0 would match every
            // unlinked row.
            if(IdInventario == 0)
            {
                return new Encargo(null, null);
            }
            if (!this.TemContabilidade())
                return new Encargo(null, null);

            string Query = @"SELECT DISTINCT M_CompromissosInventario.FK_Encargo, M_CompromissosInventario.EncargoDoSASE FROM M_CompromissosInventario INNER JOIN  M_CompromissosInventarioValores ON FK_CompromissosInventario=PK_CompromissosInventario WHERE ISNULL(M_CompromissosInventarioValores.FkInv,0)=@IdInventario AND ISNULL(M_CompromissosInventarioValores.NumInv,0)<>'0'";

            DataTable Dados = SQL.Q(BdItem.Contabilidade, Query, SQL.Parameter<int>("IdInventario", IdInventario));

            if (Dados.Rows.Count == 0)
                return new Encargo(null, null);

            // Only the first row is used; if DISTINCT yields several, which one comes first
            // depends on the database's row order.
            DataRow Linha = Dados.Rows[0];

            int FkEncargo = Linha.Try("FK_Encargo", 0);

            if (FkEncargo == 0)
                return new Encargo(null, null);

            // Selects which column the second query matches: FK_EncargoSASE when true, PK_Encargo
            // otherwise.
            bool EncargoDoSASE = Linha.Try<bool>("EncargoDoSASE", false);

            // Rows with NumeroRDF of 0 or below are excluded, so a commitment without an RDF gives
            // the null result.
            Query = "SELECT DISTINCT M_Encargo.NumeroRDF,M_Encargo.NumeroRequisicao FROM M_Encargo WHERE M_Encargo.NumeroRDF>0 ";
            if (EncargoDoSASE)
                Query += "AND FK_EncargoSASE=@idEncargo ";
            else
                Query += "AND PK_Encargo=@idEncargo ";

            Query = string.Format(Query, FkEncargo);

            Dados = SQL.Q(BdItem.Contabilidade, Query, SQL.Parameter<int>("idEncargo", FkEncargo));

            if (Dados.Rows.Count == 0)
                return new Encargo(null, null);

            Linha = Dados.Rows[0];

            // A null column falls back to 0 and so becomes the string "0", not null.
            String NumeroRDF = Linha.Try("NumeroRDF", 0).ToString();
            String NumeroRequisicao = Linha.Try("NumeroRequisicao", 0).ToString();

            return new Encargo(NumeroRDF, NumeroRequisicao);
        }

        /// <summary>
        /// Maps each inventory id to every commitment of the given economic year. The UNION's first
        /// branch joins M_Encargo on PK_Encargo for direct commitments (EncargoDoSASE=0). The
        /// second joins on FK_EncargoSASE for SASE ones (EncargoDoSASE=1). Without accounting the
        /// result is an empty dictionary, not null.
        /// </summary>
        public Dictionary<int, List<Encargo>> getDicIdInvEncargoContabilidade(int ano)
        {
            var dic = new Dictionary<int, List<Encargo>>();

            if (!this.TemContabilidade())
                return dic;

            string Query =
@"SELECT DISTINCT M_Encargo.NumeroRDF, M_Encargo.ValorTotalComIva, M_CompromissosInventario.FK_Encargo, M_CompromissosInventario.EncargoDoSASE, M_CompromissosInventarioValores.FkInv FROM M_CompromissosInventario INNER JOIN  M_CompromissosInventarioValores ON FK_CompromissosInventario=PK_CompromissosInventario INNER JOIN M_Encargo ON M_Encargo.PK_Encargo=M_CompromissosInventario.FK_Encargo WHERE ISNULL(M_CompromissosInventarioValores.FkInv,0)<>0 AND ISNULL(M_CompromissosInventarioValores.NumInv,0)<>'0' AND M_CompromissosInventario.AnoEconomico=@ano AND M_CompromissosInventario.FK_Encargo>0 AND M_CompromissosInventario.EncargoDoSASE=0 UNION SELECT DISTINCT M_Encargo.NumeroRDF, M_Encargo.ValorTotalComIva, M_CompromissosInventario.FK_Encargo, M_CompromissosInventario.EncargoDoSASE, M_CompromissosInventarioValores.FkInv FROM M_CompromissosInventario INNER JOIN  M_CompromissosInventarioValores ON FK_CompromissosInventario=PK_CompromissosInventario INNER JOIN M_Encargo ON M_Encargo.FK_EncargoSASE=M_CompromissosInventario.FK_Encargo WHERE ISNULL(M_CompromissosInventarioValores.FkInv,0)<>0 AND ISNULL(M_CompromissosInventarioValores.NumInv,0)<>'0' AND M_CompromissosInventario.AnoEconomico=@ano AND M_CompromissosInventario.FK_Encargo>0 AND M_CompromissosInventario.EncargoDoSASE=1 AND M_Encargo.FK_EncargoSASE>0";

            DataTable dt = SQL.Q(BdItem.Contabilidade, Query, SQL.Parameter<int>("ano", ano));

            // One inventory id can collect several Encargo entries, one per distinct row of the
            // union.
            foreach (DataRow dr in dt.Rows)
            {
                int idInv = dr.Try("FkInv", 0);
                int FkEncargo = dr.Try("FK_Encargo", 0);

                // Skips rows without a commitment id, although the query already filters
                // FK_Encargo>0.
                if (FkEncargo == 0)
                    continue;

                bool EncargoDoSASE = dr.Try<bool>("EncargoDoSASE", false);
                int NumeroRDF = dr.Try("NumeroRDF", 0);
                double ValorTotalComIva = dr.Try<double>("ValorTotalComIva", 0);

                if (!dic.ContainsKey(idInv))
                    dic.Add(idInv, new List<Encargo>());

                dic[idInv].Add(new Encargo(FkEncargo, NumeroRDF, ValorTotalComIva, EncargoDoSASE));
            }

            return dic;
        }

        /// <summary>
        /// Rounds AmMesCorr on every line and sums the results. The difference from ValorTotal goes
        /// onto one line with a non-empty CN5: the largest when the sum is too high, the smallest
        /// when too low. Example: total 10.00 and rounded lines summing to 9.99 give Diferenca
        /// 0.01, which is added to the first line holding the minimum. Lines with an empty CN5
        /// count in the sum but never take the adjustment; a null CN5 counts as found.
        /// </summary>
        public void TrataCasasDecimaisMesCorrente(ref List<AmortCentroCustosSimplificado> Linhas, decimal ValorTotal)
        {
            var LstEncontradas = Linhas.FindAll(x => x.CN5 != "").ToList();
            // With no line that has a CN5, the method returns before rounding anything.
            if (LstEncontradas.Count == 0)
                return;

            decimal ValorTotalEncontrado = 0;

            foreach (var c in Linhas)
            {
                c.AmMesCorr = Utils.Arrendonda2casas(c.AmMesCorr);

                ValorTotalEncontrado += (decimal)c.AmMesCorr;
            }

            decimal Diferenca = ValorTotal - ValorTotalEncontrado;
            if (Diferenca < 0)
            {
                // Max is taken in decimal, and Find compares it back as a double, picking the
                // first line with that value.
                decimal MaiorValor = LstEncontradas.Max(x => (decimal)x.AmMesCorr);
                AmortCentroCustosSimplificado Linha = LstEncontradas.Find(x => x.AmMesCorr == (double)MaiorValor);
                if (((decimal)Linha.AmMesCorr + Diferenca) < 0)
                {
                    // Zeroes every line, including those without a CN5.
                    Linhas.ForEach(x => x.AmMesCorr = 0);
                    LstEncontradas[0].AmMesCorr = (double)ValorTotal;
                    return;
                }
                Linha.AmMesCorr = Utils.Arrendonda2casas(Linha.AmMesCorr + (double)Diferenca);
            }
            else if (Diferenca > 0)
            {
                // A positive difference goes to the smallest CN5 line, so it never drives a value
                // below zero.
                decimal MenorValor = LstEncontradas.Min(x => (decimal)x.AmMesCorr);
                AmortCentroCustosSimplificado Linha = LstEncontradas.Find(x => x.AmMesCorr == (double)MenorValor);
                Linha.AmMesCorr = Utils.Arrendonda2casas(Linha.AmMesCorr + (double)Diferenca);
            }
        }

        /// <summary>
        /// Same rounding-and-adjust algorithm as the current-month variant, applied to AmMesAnt.
        /// </summary>
        public void TrataCasasDecimaisMesAnterior(ref List<AmortCentroCustosSimplificado> Linhas, decimal ValorTotal)
        {
            var LstEncontradas = Linhas.FindAll(x => x.CN5 != "").ToList();
            if (LstEncontradas.Count == 0)
                return;

            decimal ValorTotalEncontrado = 0;

            foreach (var c in Linhas)
            {
                c.AmMesAnt = Utils.Arrendonda2casas(c.AmMesAnt);

                ValorTotalEncontrado += (decimal)c.AmMesAnt;
            }

            decimal Diferenca = ValorTotal - ValorTotalEncontrado;
            if (Diferenca < 0)
            {
                decimal MaiorValor = LstEncontradas.Max(x => (decimal)x.AmMesAnt);
                AmortCentroCustosSimplificado Linha = LstEncontradas.Find(x => x.AmMesAnt == (double)MaiorValor);
                if (((decimal)Linha.AmMesAnt + Diferenca) < 0)
                {
                    Linhas.ForEach(x => x.AmMesAnt = 0);
                    LstEncontradas[0].AmMesAnt = (double)ValorTotal;
                    return;
                }
                Linha.AmMesAnt = Utils.Arrendonda2casas(Linha.AmMesAnt + (double)Diferenca);
            }
            else if (Diferenca > 0)
            {
                decimal MenorValor = LstEncontradas.Min(x => (decimal)x.AmMesAnt);
                AmortCentroCustosSimplificado Linha = LstEncontradas.Find(x => x.AmMesAnt == (double)MenorValor);
                Linha.AmMesAnt = Utils.Arrendonda2casas(Linha.AmMesAnt + (double)Diferenca);
            }
        }

        /// <summary>
        /// Same algorithm applied to AmAnoAnt; the negative-total fallback gives the whole total to
        /// the first CN5 line.
        /// </summary>
        public void TrataCasasDecimaisAnoAnterior(ref List<AmortCentroCustosSimplificado> Linhas, decimal ValorTotal)
        {
            var LstEncontradas = Linhas.FindAll(x => x.CN5 != "").ToList();
            if (LstEncontradas.Count == 0)
                return;

            decimal ValorTotalEncontrado = 0;

            foreach (var c in Linhas)
            {
                c.AmAnoAnt = Utils.Arrendonda2casas(c.AmAnoAnt);

                ValorTotalEncontrado += (decimal)c.AmAnoAnt;
            }

            decimal Diferenca = ValorTotal - ValorTotalEncontrado;
            if (Diferenca < 0)
            {
                decimal MaiorValor = LstEncontradas.Max(x => (decimal)x.AmAnoAnt);
                AmortCentroCustosSimplificado Linha = LstEncontradas.Find(x => x.AmAnoAnt == (double)MaiorValor);
                if (((decimal)Linha.AmAnoAnt + Diferenca) < 0)
                {
                    Linhas.ForEach(x => x.AmAnoAnt = 0);
                    LstEncontradas[0].AmAnoAnt = (double)ValorTotal;
                    return;
                }
                Linha.AmAnoAnt = Utils.Arrendonda2casas(Linha.AmAnoAnt + (double)Diferenca);
            }
            else if (Diferenca > 0)
            {
                decimal MenorValor = LstEncontradas.Min(x => (decimal)x.AmAnoAnt);
                AmortCentroCustosSimplificado Linha = LstEncontradas.Find(x => x.AmAnoAnt == (double)MenorValor);
                Linha.AmAnoAnt = Utils.Arrendonda2casas(Linha.AmAnoAnt + (double)Diferenca);
            }
        }

        /// <summary>
        /// Same algorithm for write-off lines, on ValorLiquido, with CodNivel5 deciding which lines
        /// may take the adjustment.
        /// </summary>
        public void TrataCasasDecimaisAbateValorLiquido(ref List<CAbateBensCentroCustos> Linhas, decimal ValorTotal)
        {
            var LstEncontradas = Linhas.FindAll(x => x.CodNivel5 != "").ToList();
            if (LstEncontradas.Count == 0)
                return;

            decimal ValorTotalEncontrado = 0;

            foreach (var c in Linhas)
            {
                c.ValorLiquido = Utils.Arrendonda2casas(c.ValorLiquido);

                ValorTotalEncontrado += (decimal)c.ValorLiquido;
            }

            decimal Diferenca = ValorTotal - ValorTotalEncontrado;
            if (Diferenca < 0)
            {
                // The largest net value absorbs a negative difference, provided it stays at or
                // above zero.
                decimal MaiorValor = LstEncontradas.Max(x => (decimal)x.ValorLiquido);
                CAbateBensCentroCustos Linha = LstEncontradas.Find(x => x.ValorLiquido == (double)MaiorValor);
                if (((decimal)Linha.ValorLiquido + Diferenca) < 0)
                {
                    Linhas.ForEach(x => x.ValorLiquido = 0);
                    // As in the amortization variants, the total goes to the first line with a CN5.
                    LstEncontradas[0].ValorLiquido = (double)ValorTotal;
                    return;
                }
                Linha.ValorLiquido = Utils.Arrendonda2casas(Linha.ValorLiquido + (double)Diferenca);
            }
            else if (Diferenca > 0)
            {
                // A positive difference is added to the smallest net value.
                decimal MenorValor = LstEncontradas.Min(x => (decimal)x.ValorLiquido);
                CAbateBensCentroCustos Linha = LstEncontradas.Find(x => x.ValorLiquido == (double)MenorValor);
                Linha.ValorLiquido = Utils.Arrendonda2casas(Linha.ValorLiquido + (double)Diferenca);
            }
        }

        /// <summary>
        /// Same algorithm on AmortMesAnterior of write-off lines.
        /// </summary>
        public void TrataCasasDecimaisAbateMesAnterior(ref List<CAbateBensCentroCustos> Linhas, decimal ValorTotal)
        {
            var LstEncontradas = Linhas.FindAll(x => x.CodNivel5 != "").ToList();
            if (LstEncontradas.Count == 0)
                return;

            decimal ValorTotalEncontrado = 0;

            foreach (var c in Linhas)
            {
                c.AmortMesAnterior = Utils.Arrendonda2casas(c.AmortMesAnterior);

                ValorTotalEncontrado += (decimal)c.AmortMesAnterior;
            }

            decimal Diferenca = ValorTotal - ValorTotalEncontrado;
            if (Diferenca < 0)
            {
                decimal MaiorValor = LstEncontradas.Max(x => (decimal)x.AmortMesAnterior);
                CAbateBensCentroCustos Linha = LstEncontradas.Find(x => x.AmortMesAnterior == (double)MaiorValor);
                if (((decimal)Linha.AmortMesAnterior + Diferenca) < 0)
                {
                    Linhas.ForEach(x => x.AmortMesAnterior = 0);
                    LstEncontradas[0].AmortMesAnterior = (double)ValorTotal;
                    return;
                }
                Linha.AmortMesAnterior = Utils.Arrendonda2casas(Linha.AmortMesAnterior + (double)Diferenca);
            }
            else if (Diferenca > 0)
            {
                decimal MenorValor = LstEncontradas.Min(x => (decimal)x.AmortMesAnterior);
                CAbateBensCentroCustos Linha = LstEncontradas.Find(x => x.AmortMesAnterior == (double)MenorValor);
                Linha.AmortMesAnterior = Utils.Arrendonda2casas(Linha.AmortMesAnterior + (double)Diferenca);
            }
        }

        /// <summary>
        /// Same algorithm on AmortAnoAnterior of write-off lines.
        /// </summary>
        public void TrataCasasDecimaisAbateAnoAnterior(ref List<CAbateBensCentroCustos> Linhas, decimal ValorTotal)
        {
            var LstEncontradas = Linhas.FindAll(x => x.CodNivel5 != "").ToList();
            if (LstEncontradas.Count == 0)
                return;

            decimal ValorTotalEncontrado = 0;

            foreach (var c in Linhas)
            {
                c.AmortAnoAnterior = Utils.Arrendonda2casas(c.AmortAnoAnterior);

                ValorTotalEncontrado += (decimal)c.AmortAnoAnterior;
            }

            decimal Diferenca = ValorTotal - ValorTotalEncontrado;
            if (Diferenca < 0)
            {
                decimal MaiorValor = LstEncontradas.Max(x => (decimal)x.AmortAnoAnterior);
                CAbateBensCentroCustos Linha = LstEncontradas.Find(x => x.AmortAnoAnterior == (double)MaiorValor);
                if (((decimal)Linha.AmortAnoAnterior + Diferenca) < 0)
                {
                    Linhas.ForEach(x => x.AmortAnoAnterior = 0);
                    LstEncontradas[0].AmortAnoAnterior = (double)ValorTotal;
                    return;
                }
                Linha.AmortAnoAnterior = Utils.Arrendonda2casas(Linha.AmortAnoAnterior + (double)Diferenca);
            }
            else if (Diferenca > 0)
            {
                decimal MenorValor = LstEncontradas.Min(x => (decimal)x.AmortAnoAnterior);
                CAbateBensCentroCustos Linha = LstEncontradas.Find(x => x.AmortAnoAnterior == (double)MenorValor);
                Linha.AmortAnoAnterior = Utils.Arrendonda2casas(Linha.AmortAnoAnterior + (double)Diferenca);
            }
        }

        /// <summary>
        /// Returns −1 when accounting is unavailable and 0 when no row is flagged active; otherwise
        /// returns the Ano of the first active row.
        /// </summary>
        public int GetAnoEconomicoAtivoContabilidade()
        {
            if (!this.TemContabilidade())
                return -1;

            DataTable dt = DB.Select(D_AnoEconomico.Columns.Ano).From(D_AnoEconomico.Schema).Where(D_AnoEconomico.Columns.Ativo).IsEqualTo(1).ExecuteDataSet().Tables[0];

            if (dt.Rows.Count == 0)
                return 0;

            //será sempre só 1 visto que só vai ser selecionado o ativo
            return dt.Rows[0].Try(D_AnoEconomico.Columns.Ano, 0);
        }

        /// <summary>
        /// True when any D_AnoEconomico row has this Ano; the Ativo flag is not checked here,
        /// unlike the method above.
        /// </summary>
        public bool AnoEconomicoAberto(int ano)
        {
            if (!this.TemContabilidade())
                return false;

            return DB.Select(D_AnoEconomico.Columns.Ano).From(D_AnoEconomico.Schema).Where(D_AnoEconomico.Columns.Ano).IsEqualTo(ano).ExecuteDataSet().Tables[0].Rows.Count > 0;
        }
    }
}
