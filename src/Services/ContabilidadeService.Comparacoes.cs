/*
 * Compares the inventory register with the accounting data and writes cost-centre replacements
 * from one into the other. Before 2018, the methods build their own SQL over the inventory and
 * accounting databases. From 2018 on, ComparaValorAquisicaoComPOC and both
 * GetAmortizacoesCorrentesDoMes overloads hand the work to ContabilidadeSNC.
 * ComparaAmortizacoesComContabilidade takes the register's monthly amortization from the
 * month-range GetAmortizacoesCorrentesDoMes and matches it, per asset and month, with the amounts
 * stored in accounting, returning one text line per mismatch. CorrigeContasAnalitica first
 * rewrites I_CentroCustos rows for the chosen assets, then passes the same replacement, keyed by
 * the old account, to CorrigeContasAnaliticaAmortizacoes and CorrigeContasAnaliticaEncerramento
 * and logs it.
 */
using Dradetix.Models;
using Dradetix.Services.SNC;
using ContabilidadeDAL;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using DALContab = ContabilidadeDAL.DALContab;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InovarMais.Core.Extensions.Data;
using InvDAL.DAL;
using SubSonic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix.Services
{

    public partial class ContabilidadeService
    {

        /// <summary>
        /// Collects the difference lines produced by the four-argument overload, which receives the
        /// inventory sums per classification, the accounting entries and a label for each
        /// comparison.
        /// </summary>
        public List<string> ComparaValorAquisicaoComPOC(int Ano)
        {
            // From 2018 on, ContabilidadeSNC does the comparison, once for account prefix "43" and
            // once for "44", with the "44" lines appended after the "43" ones.
            if (Ano >= 2018)
            {
                var contabSNC = new ContabilidadeSNC();
                List<string> lstDifSNC = contabSNC.ComparaValorAquisicaoComMovimentosContas(Ano, "43");
                lstDifSNC.AddRange(contabSNC.ComparaValorAquisicaoComMovimentosContas(Ano, "44"));
                return lstDifSNC;
            }

            // Before 2018 the comparison runs in two passes over the same year, each pairing an
            // inventory sum query with an accounting entries query.
            var lstDif = new List<string>();

            // Sums acquisition values per patrimonial classification by joining each item to its
            // acquisitions and their codes. The WHERE and GROUP BY are appended as text, and each
            // fragment ends in a space so the next one stays separate.
            var sql = DB.Select(
                    string.Concat("SUM(", I_InventarioAquisicao.ValorColumn.QualifiedName, ") As Valor"),
                    I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName
                )
                .From(I_Inventario.Schema)
                .InnerJoin(I_InventarioAquisicao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                .InnerJoin(I_CodAquisicao.Pk_CodAquisicaoColumn, I_InventarioAquisicao.Fk_CodAquisicaoColumn)
                .BuildSqlStatement();
            // Only classifications starting with "42", items dated in Ano and the listed
            // acquisition codes are summed; code "01" is left for the second pass below.
            sql += "WHERE LEFT(" + I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName + ",2)='42' ";
            sql += "AND YEAR(" + I_Inventario.DataColumn.QualifiedName + ")=@Ano ";
            sql += "AND I_CodAquisicao.Codigo IN ('02','03','04','05','06','08','09') ";
            sql += "GROUP BY " + I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName;

            // dt holds one row per classification with its summed Valor.
            var dt = SQL.Q(BdItem.Inventario, sql, SQL.Parameter("Ano", Ano));

            // The entries table and its column prefix depend on the year; cp is put before every
            // column name in the hand-built SQL.
            var infoTab = UtilsSNCService.GetTableNameLancamentosPOC(Ano);
            var cp = infoTab._NomeTabelaPCampos;

            // ValorDebito comes back as debit minus credit, so an entry with 100 debit and 30
            // credit yields 70, and a pure credit yields a negative value.
            sql = "SELECT " + cp + "PK_LancamentoPOC," + cp + "AnulacaoDePK_LancamentoPOC," + cp + "ContaPOC," + cp + "ValorDebito - " + cp + "ValorCredito AS ValorDebito ";
            sql += "FROM " + infoTab._NomeTabela + " ";
            sql += "WHERE " + cp + "AnoEconomico=@Ano ";
            sql += "AND LEFT(" + cp + "ContaPOC,2)='42' ";
            // The first pass compares only entries of school 1 with type AQUISICAOBENS.
            sql += "AND " + cp + "FK_Escola=1 ";
            sql += "AND " + cp + "CodigoTipoLancamento ='AQUISICAOBENS' ";
            var dtPoc = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("Ano", Ano));

            ContasService contas = new ContasService();
            // The rows become DTOs and go through GetLancamentosSemAnulacoes before the comparison
            // labelled "AQUIS.".
            List<DTOLancamentoContaPOC> lanPoc = contas.BuildDTOLancamentoPOC_v2(new Dictionary<string, string>(), dtPoc);
            lanPoc = ContasService.GetLancamentosSemAnulacoes(lanPoc);
            lstDif.AddRange(ComparaValorAquisicaoComPOC(Ano, dt, lanPoc, "AQUIS."));

            // This is the same summing query as the first pass, restricted to acquisition code
            // "01". The table info and cp are reused because the year has not changed.
            sql = DB.Select(
                    string.Concat("SUM(", I_InventarioAquisicao.ValorColumn.QualifiedName, ") As Valor"),
                    I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName
                )
                .From(I_Inventario.Schema)
                .InnerJoin(I_InventarioAquisicao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                .InnerJoin(I_CodAquisicao.Pk_CodAquisicaoColumn, I_InventarioAquisicao.Fk_CodAquisicaoColumn)
                .BuildSqlStatement();
            sql += "WHERE LEFT(" + I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName + ",2)='42' ";
            sql += "AND YEAR(" + I_Inventario.DataColumn.QualifiedName + ")=@Ano ";
            sql += "AND I_CodAquisicao.Codigo IN ('01') ";
            sql += "GROUP BY " + I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName;

            dt = SQL.Q(BdItem.Inventario, sql, SQL.Parameter("Ano", Ano));

            sql = "SELECT " + cp + "PK_LancamentoPOC," + cp + "AnulacaoDePK_LancamentoPOC," + cp + "ContaPOC," + cp + "ValorDebito - " + cp + "ValorCredito AS ValorDebito ";
            sql += "FROM " + infoTab._NomeTabela + " ";
            sql += "WHERE " + cp + "AnoEconomico=@Ano ";
            sql += "AND LEFT(" + cp + "ContaPOC,2)='42' ";
            sql += "AND " + cp + "FK_Escola=1 ";
            // Code "01" items are matched against RDF entries of school 1 with FK_Encargo or
            // FK_EncargoSASE above zero. These lines are labelled "COMP." and come after the
            // "AQUIS." ones.
            sql += "AND " + cp + "CodigoTipoLancamento ='RDF' ";
            sql += "AND  (" + cp + "FK_Encargo>0 OR " + cp + "FK_EncargoSASE>0) ";
            dtPoc = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("Ano", Ano));


            lanPoc = contas.BuildDTOLancamentoPOC_v2(new Dictionary<string, string>(), dtPoc);
            lanPoc = ContasService.GetLancamentosSemAnulacoes(lanPoc);
            lstDif.AddRange(ComparaValorAquisicaoComPOC(Ano, dt, lanPoc, "COMP."));

            return lstDif;
        }

        /// <summary>
        /// Returns one message per asset and month in MesInicial..MesFinal where register and
        /// accounting amortization differ by more than 0.01. Returns an empty list when
        /// TemContabilidade is false.
        /// </summary>
        public List<string> ComparaAmortizacoesComContabilidade(int AnoEconomico, int MesInicial, int MesFinal)
        {
            List<string> result = new List<string>();
            if (!TemContabilidade())
            {
                return result;
            }
            // Register values come from the month-range overload below, so from 2018 on they come
            // from ContabilidadeSNC.
            List<AmortizacaoCorrente> lstBens = GetAmortizacoesCorrentesDoMes(AnoEconomico, MesInicial, MesFinal);
            // Entries are keyed by (asset id, month). lstChaves keeps the register keys in order,
            // and keys found only in accounting are appended after them.
            Dictionary<Tuple<int, int>, AmortizacaoCorrente> dcAmortInventario = new Dictionary<Tuple<int, int>, AmortizacaoCorrente>();
            List<Tuple<int, int>> lstChaves = new List<Tuple<int, int>>();
            foreach (AmortizacaoCorrente item in lstBens)
            {
                // If the register yields the same asset twice for a month, only the first entry is
                // compared.
                var itemKey = new Tuple<int, int>(item.IdInv, item.Mes);
                if (!dcAmortInventario.ContainsKey(itemKey))
                {
                    dcAmortInventario.Add(itemKey, item);
                    lstChaves.Add(itemKey);
                }
            }




            // Reads current-month amortization from accounting, summed per year, month, asset id
            // and inventory number. The year and month filters sit in the ON clause, which for an
            // inner join filters the same rows as WHERE would.
            string sql = "SELECT D_POCEAmortizacoes.Ano,D_POCEAmortizacoes.Mes, SUM(D_POCEAmortizacoesValores.AmortMesCorrente) AS MesCorrente,D_POCEAmortizacoesValores.FkInventario,D_POCEAmortizacoesValores.NumInventario ";
            sql += "FROM D_POCEAmortizacoes INNER JOIN D_POCEAmortizacoesValores ";
            sql += "ON D_POCEAmortizacoesValores.FK_POCEAmortizacoes=D_POCEAmortizacoes.PK_POCEAmortizacoes ";
            sql += "AND D_POCEAmortizacoes.Ano=@AnoEconomico AND D_POCEAmortizacoes.Mes BETWEEN @MesInicial AND @MesFinal ";
            sql += "GROUP BY D_POCEAmortizacoes.Ano,D_POCEAmortizacoes.Mes,D_POCEAmortizacoesValores.FkInventario,D_POCEAmortizacoesValores.NumInventario ";
            // With the descending order, when one asset id appears under several inventory
            // numbers, dcAmortContabilidade keeps the row with the highest number.
            sql += "ORDER BY D_POCEAmortizacoesValores.NumInventario Desc";
            var dt = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("AnoEconomico", AnoEconomico),
                SQL.Parameter("MesInicial", MesInicial), SQL.Parameter("MesFinal", MesFinal));

            double amortCor = 0;
            Dictionary<Tuple<int, int>, AmortizacaoCorrente> dcAmortContabilidade = new Dictionary<Tuple<int, int>, AmortizacaoCorrente>();
            foreach (DataRow row in dt.Rows)
            {
                // Missing values fall back to the defaults passed here: 0 for ids and months, and
                // amortCor (0) for the amount.
                var Ano = DataRows.Try(row, "Ano", 0);
                var Mes = DataRows.Try(row, "Mes", 0);
                var MesCorrente = DataRows.Try<double>(row, "MesCorrente", amortCor);
                var NumInventario = DataRows.Try(row, "NumInventario", 0);
                var FkInventario = DataRows.Try(row, "FkInventario", 0);
                // temAmort is set only for a positive sum; zero or negative sums are stored with
                // it false.
                bool temAmort = false;
                if (MesCorrente > 0)
                {
                    temAmort = true;
                }
                Tuple<int, int> chaveContab = new Tuple<int, int>(FkInventario, Mes);
                // As for the register above, a key is listed once, at its first row.
                if (!dcAmortContabilidade.ContainsKey(chaveContab))
                {
                    dcAmortContabilidade.Add(chaveContab, new AmortizacaoCorrente(FkInventario, NumInventario, MesCorrente, temAmort, Ano, Mes, "", ""));
                    if (!dcAmortInventario.ContainsKey(chaveContab))
                    {
                        // Because these keys join the list, an accounting charge with no register
                        // entry is still reported, compared against a register value of 0.
                        lstChaves.Add(chaveContab);
                    }
                }
            }

            // Each key is checked once. A key found on only one side compares against 0 for the
            // other, so accounting 12.50 with no register entry gives a difference of 12.50 and is
            // reported.
            foreach (var chave in lstChaves)
            {
                double amortContabilidade = 0;
                double amortInventario = 0;
                var fkInv = chave.Item1;
                var mes = chave.Item2;
                int numInv = 0;
                string clPat = "";
                string contaSNC = "";
                if (dcAmortContabilidade.ContainsKey(chave))
                {
                    amortContabilidade = dcAmortContabilidade[chave].AmortCor;
                    numInv = dcAmortContabilidade[chave].NumInv;
                }
                // When both sides have the key, the register's inventory number overwrites the
                // accounting one. clPat and contaSNC come only from the register, so they stay
                // empty for accounting-only keys.
                if (dcAmortInventario.ContainsKey(chave))
                {
                    amortInventario = dcAmortInventario[chave].AmortCor;
                    numInv = dcAmortInventario[chave].NumInv;
                    clPat = dcAmortInventario[chave].Clpat;
                    contaSNC = dcAmortInventario[chave].ContaSNC;
                }

                // The tolerance is one cent: 10.005 against 10.000 (difference 0.005) is not
                // reported, but 10.02 against 10.00 is.
                if ((decimal)Math.Abs(amortContabilidade - amortInventario) > 0.01m)
                {
                    // From 2018 on the message shows the SNC account; earlier years show the
                    // patrimonial classification. Amounts are printed with four decimals.
                    if (AnoEconomico >= 2018)
                    {
                        result.Add("Nº Inv. " + numInv + ", ano " + AnoEconomico + ", mês " + mes + ", Conta SNC: " + contaSNC + ", tem valor amortiz. " + amortInventario.ToString("0.0000") + ", e na contabilidade está como " + amortContabilidade.ToString("0.0000"));
                    } else
                    {
                        result.Add("Nº Inv. " + numInv + ", ano " + AnoEconomico + ", mês " + mes + ", Cl. Patri: " + clPat + ", tem valor amortiz. " + amortInventario.ToString("0.0000") + ", e na contabilidade está como " + amortContabilidade.ToString("0.0000"));
                    }
                    
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one entry per register asset whose classification starts with "42" or "43" and
        /// whose date is on or before the end of the given month. Each entry carries that month's
        /// amortization, or 0 with TemAmort false.
        /// </summary>
        public List<AmortizacaoCorrente> GetAmortizacoesCorrentesDoMes(int AnoEconomico, int Mes)
        {
            if (AnoEconomico >= 2018)
            {
                return new ContabilidadeSNC().GetAmortizacoesCorrentesDoMes(AnoEconomico, Mes);
            }
            var result = new List<AmortizacaoCorrente>();

            // The upper bound is the month's last day: for 2016 and month 2 it is 2016-02-29, sent
            // as the string "20160229". A Mes outside 1..12 makes the DateTime constructor throw.
            var ultimoDiaMes = new DateTime(AnoEconomico, Mes, DateTime.DaysInMonth(AnoEconomico, Mes));
            

            var ultimoDiaMesStr = ultimoDiaMes.ToString("yyyyMMdd");

            string sql = DB.Select(I_Inventario.Pk_InventarioColumn.QualifiedName, I_Inventario.NumInventarioColumn.QualifiedName, I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName)
                .From(I_Inventario.Schema).BuildSqlStatement();
            
            sql += "WHERE LEFT(" + I_Inventario.Columns.ClassificacaoPatrimonial + ",2) IN ('42','43') ";
            sql += "AND " + I_Inventario.Columns.Data + "<= @DataMaxStr ";

            var dt = SQL.Q(BdItem.Inventario, sql, SQL.Parameter("DataMaxStr", ultimoDiaMesStr));
            if (dt.Rows.Count == 0)
            {
                return result;
            }

            // The distinct ids of the matching items are loaded through InvService, and their
            // LstAmortizacao lists are searched below.
            var lstIds = dt.Distinct(I_Inventario.Columns.Pk_Inventario).ToList();
            if (lstIds.Count == 0)
            {
                return result;
            }

            InvService invService = new InvService();
            var lstInventario = invService.CarregaInventario(true, DateTime.Today, false, false, false, lstIds, false);
            var dicInventario = invService.ConverteParaDicionario(lstInventario);
            AmortizacaoCorrente temp;
            foreach (var key in dicInventario.Keys)
            {
                var dataInv = dicInventario[key];

                // When several records fall in the month, the last one in LstAmortizacao's order
                // is used. If there is none, AmortCor stays 0 and TemAmort stays false.
                var amort = dataInv.LstAmortizacao.FindAll(x => x.Data.Year == AnoEconomico && x.Data.Month == Mes).LastOrDefault();

                double defaultValue = 0;
                temp = new AmortizacaoCorrente(dataInv.Pk_Inventario, dataInv.NumInventario, defaultValue, false, AnoEconomico, Mes, dataInv.Cpatrimonial, "");
                if (amort != null)
                {
                    temp.TemAmort = true;
                    temp.AmortCor = amort.ValorAmortizacao;
                }
                result.Add(temp);
            }

            return result;
        }

        /// <summary>
        /// Same selection as the single-month overload, but the date bound is the end of MesFinal
        /// and each asset gets one entry for every month from MesInicial to MesFinal. For example,
        /// months 3 to 5 for 10 assets give 30 entries, including months with no amortization.
        /// </summary>
        public List<AmortizacaoCorrente> GetAmortizacoesCorrentesDoMes(int AnoEconomico, int MesInicial, int MesFinal)
        {
            if (AnoEconomico >= 2018)
            {
                return new ContabilidadeSNC().GetAmortizacoesCorrentesDoMes(AnoEconomico, MesInicial, MesFinal);
            }
            var result = new List<AmortizacaoCorrente>();

            var ultimoDiaMesFinal = new DateTime(AnoEconomico, MesFinal, DateTime.DaysInMonth(AnoEconomico, MesFinal));

            var ultimoDiaMesStrE = ultimoDiaMesFinal.ToString("yyyyMMdd");

            string sql = DB.Select(I_Inventario.Pk_InventarioColumn.QualifiedName, I_Inventario.NumInventarioColumn.QualifiedName, I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName)
                .From(I_Inventario.Schema).BuildSqlStatement();

            sql += "WHERE LEFT(" + I_Inventario.Columns.ClassificacaoPatrimonial + ",2) IN ('42','43') ";
            sql += "AND " + I_Inventario.Columns.Data + " <= @DataMaxStr ";

            var dt = SQL.Q(BdItem.Inventario, sql, SQL.Parameter("DataMaxStr", ultimoDiaMesStrE));
            if (dt.Rows.Count == 0)
            {
                return result;
            }

            var lstIds = dt.Distinct(I_Inventario.Columns.Pk_Inventario).ToList();
            if (lstIds.Count == 0)
            {
                return result;
            }

            InvService invService = new InvService();
            var lstInventario = invService.CarregaInventario(true, DateTime.Today, false, false, false, lstIds, false);
            var dicInventario = invService.ConverteParaDicionario(lstInventario);
            AmortizacaoCorrente temp;
            foreach (var key in dicInventario.Keys)
            {
                var dataInv = dicInventario[key];
                // An asset dated inside the range still gets entries for the earlier months of the
                // range. A MesInicial greater than MesFinal produces no entries at all.
                for (var Mes = MesInicial; Mes <= MesFinal; Mes++)
                {
                    var amort = dataInv.LstAmortizacao.FindAll(x => x.Data.Year == AnoEconomico && x.Data.Month == Mes).LastOrDefault();

                    double defaultValue = 0;
                    temp = new AmortizacaoCorrente(dataInv.Pk_Inventario, dataInv.NumInventario, defaultValue, false, AnoEconomico, Mes, dataInv.Cpatrimonial, "");
                    if (amort != null)
                    {
                        temp.TemAmort = true;
                        temp.AmortCor = amort.ValorAmortizacao;
                    }
                    result.Add(temp);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ids of accounting amortization records for AnoEconomico whose values
        /// reference any of the given inventory ids. Returns an empty list when there is no
        /// accounting or the id list is empty, so the IN list is never built from nothing.
        /// </summary>
        public List<int> GetIdsAmortizacoesContabilidade(int AnoEconomico, int AnoLetivo, List<int> LstIdsInventario)
        {
            if (!TemContabilidade())
            {
                return new List<int>();
            }

            if (LstIdsInventario.Count == 0)
            {
                return new List<int>();
            }
            // Months 1 to 8 are the default; when the economic year equals the school year, the
            // range runs from DefinicoesAnoLetivo.MES_INICIO to 12. CorrigeContasAnalitica calls
            // this for AnoLetivo and for AnoLetivo + 1, so one call gets MES_INICIO..12 and the
            // other 1..8.
            int MesInicial = 1;
            int MesFinal = 8;
            if (AnoEconomico == AnoLetivo)
            {
                MesInicial = DefinicoesAnoLetivo.MES_INICIO;
                MesFinal = 12;
            }

            var sql = DALContab.DB.Select(DALContab.D_POCEAmortizacoes.Columns.PK_POCEAmortizacoes).From(DALContab.D_POCEAmortizacoes.Schema).InnerJoin(
                DALContab.D_POCEAmortizacoesValores.FK_POCEAmortizacoesColumn, DALContab.D_POCEAmortizacoes.PK_POCEAmortizacoesColumn).BuildSqlStatement();

            sql += "WHERE " + DALContab.D_POCEAmortizacoes.Columns.Ano + "=@AnoEconomico ";
            sql += "AND " + DALContab.D_POCEAmortizacoes.Columns.Mes + ">=@MesInicial ";
            sql += "AND " + DALContab.D_POCEAmortizacoes.Columns.Mes + "<=@MesFinal ";
            // Utils.BuildIN writes the inventory ids into the SQL as an IN list; they are not
            // passed as parameters.
            sql += "AND " + DALContab.D_POCEAmortizacoesValores.Columns.FkInventario + " IN " + Utils.BuildIN(LstIdsInventario) + " ";

            var dt = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("AnoEconomico", AnoEconomico), SQL.Parameter("MesInicial", MesInicial), SQL.Parameter("MesFinal", MesFinal));
            if (dt.Rows.Count == 0)
            {
                return new List<int>();
            }

            return dt.ColumnAsList<int>(DALContab.D_POCEAmortizacoes.Columns.PK_POCEAmortizacoes);
        }

        /// <summary>
        /// Replaces the analytic cost-centre account ContaSubstituir with the levels in InfoConta
        /// for assets of school year AnoLetivo, then passes the same replacement to the
        /// amortization and closing steps and logs it.
        /// </summary>
        public void CorrigeContasAnalitica(ContasSubstituir InfoContaSubstituir, CDadosAnalitica InfoConta, int AnoLetivo, List<CDadosAnalitica> LstContas, List<int> LstIdsAplicar, bool AplicarValidos, string UtilizadorLOG)
        {
            var itemC = InfoContaSubstituir;
            var InfoConta2 = InfoConta;
            var lstIdsAplicar = new List<int>();


            // Candidate ids come from three lists: DevIdsBensComCentroCustos for the school year,
            // and DevIdsBensComCentroCustosContabilidade for economic years AnoLetivo and
            // AnoLetivo + 1. The first list is added to each of the other two, and those two are
            // kept apart for the per-year steps below.
            var lstIdProd = DevIdsBensComCentroCustos(AnoLetivo, itemC.ContaSubstituir);

            var lstIdAmortContabilidade = DevIdsBensComCentroCustosContabilidade(AnoLetivo, AnoLetivo, itemC.ContaSubstituir);
            lstIdAmortContabilidade.AddRange(lstIdProd);
            var lstIdAmortContabilidade2 = DevIdsBensComCentroCustosContabilidade(AnoLetivo + 1, AnoLetivo, itemC.ContaSubstituir);
            lstIdAmortContabilidade2.AddRange(lstIdProd);


            lstIdsAplicar.AddRange(lstIdAmortContabilidade);
            lstIdsAplicar.AddRange(lstIdAmortContabilidade2);
            // The union is made distinct so each id appears once in the UPDATE's IN list.
            lstIdsAplicar = lstIdsAplicar.Distinct().ToList();

            // With AplicarValidos, only ids also in the caller's LstIdsAplicar are kept. An empty
            // result ends the method before anything is written or logged.
            if (AplicarValidos)
            {
                lstIdsAplicar.RemoveAll(x => !(LstIdsAplicar.Contains(x)));
            }

            if (lstIdsAplicar.Count == 0)
            {
                return;
            }


            //alterar inventário (no inventario e no histórico)
            var conta = new ContabilidadeAnaliticaService();
            var dcContasSubstituir = new Dictionary<string, DTODadosAnalitica>();

            var contaCorrente = itemC;
            var infoContaCorrente = InfoConta2;

            var TipoEnsino = infoContaCorrente.TipoEnsino;
            var NivelEnsino = infoContaCorrente.NivelEnsino;

            // One statement overwrites every level code and name, the school, teaching type and
            // level. It touches only rows that still hold ContaSubstituir as CodNivel5 for
            // AnoLetivo, and sets ModifiedBy to the fixed marker 'SUBS.C.A'.
            var sql = "UPDATE I_CentroCustos SET CodNivel1=@CodNivel1, CodNivel2=@CodNivel2, CodNivel3=@CodNivel3," +
                "CodNivel4=@CodNivel4, CodNivel5=@CodNivel5,IdEscola=@IdEscola, Nivel1=@Nivel1, Nivel2=@Nivel2," +
                "Nivel3=@Nivel3, Nivel4=@Nivel4, Nivel5=@Nivel5, TipoEnsino=@TipoEnsino, NivelEnsino=@NivelEnsino," +
                "ModifiedOn=GETDATE(),ModifiedBy='SUBS.C.A' WHERE CodNivel5=@ContaSubstituir AND AnoLetivo=@AnoLetivo AND FK_Inventario IN " + Utils.BuildIN(lstIdsAplicar) + "";
            // Null strings are sent as empty strings; IdEscola and NivelEnsino are passed as they
            // are.
            SQL.X(BdItem.Inventario, sql,
                SQL.Parameter("CodNivel1", infoContaCorrente.CodNivel1 ?? ""),
                SQL.Parameter("CodNivel2", infoContaCorrente.CodNivel2 ?? ""),
                SQL.Parameter("CodNivel3", infoContaCorrente.CodNivel3 ?? ""),
                SQL.Parameter("CodNivel4", infoContaCorrente.CodNivel4 ?? ""),
                SQL.Parameter("CodNivel5", infoContaCorrente.CodNivel5 ?? ""),
                SQL.Parameter("IdEscola", infoContaCorrente.IdEscola),
                SQL.Parameter("Nivel1", infoContaCorrente.Nivel1 ?? ""),
                SQL.Parameter("Nivel2", infoContaCorrente.Nivel2 ?? ""),
                SQL.Parameter("Nivel3", infoContaCorrente.Nivel3 ?? ""),
                SQL.Parameter("Nivel4", infoContaCorrente.Nivel4 ?? ""),
                SQL.Parameter("Nivel5", infoContaCorrente.Nivel5 ?? ""),
                SQL.Parameter("TipoEnsino", TipoEnsino ?? ""),
                SQL.Parameter("NivelEnsino", NivelEnsino),
                SQL.Parameter("ContaSubstituir", contaCorrente.ContaSubstituir ?? ""),
                SQL.Parameter("AnoLetivo", AnoLetivo));

            // The DTO carries the new account to the later steps. Unlike the UPDATE, it keeps
            // nulls, derives ContaRefletida from CodNivel5, stores NivelEnsino as IdNivel and
            // turns TipoEnsino into its description.
            var analiticaDTO = new DTODadosAnalitica();
            analiticaDTO.CodNivel1 = infoContaCorrente.CodNivel1;
            analiticaDTO.CodNivel2 = infoContaCorrente.CodNivel2;
            analiticaDTO.CodNivel3 = infoContaCorrente.CodNivel3;
            analiticaDTO.CodNivel4 = infoContaCorrente.CodNivel4;
            analiticaDTO.CodNivel5 = infoContaCorrente.CodNivel5;
            analiticaDTO.ContaRefletida = ContabilidadeAnaliticaService.DevContaRefletida(infoContaCorrente.CodNivel5);
            analiticaDTO.IdEscola = infoContaCorrente.IdEscola;
            analiticaDTO.IdNivel = infoContaCorrente.NivelEnsino;
            analiticaDTO.Nivel1 = infoContaCorrente.Nivel1;
            analiticaDTO.Nivel2 = infoContaCorrente.Nivel2;
            analiticaDTO.Nivel3 = infoContaCorrente.Nivel3;
            analiticaDTO.Nivel4 = infoContaCorrente.Nivel4;
            analiticaDTO.Nivel5 = infoContaCorrente.Nivel5;
            analiticaDTO.TipoEnsino = ContabilidadeAnaliticaService.GetTipoEnsinoDescricao(infoContaCorrente.TipoEnsino);
            // dcContasSubstituir maps the old account to its replacement and holds only this one
            // entry.
            dcContasSubstituir.Add(contaCorrente.ContaSubstituir, analiticaDTO);

            //contas refletidas das amortizações
            var lstIdAmortizacoes = GetIdsAmortizacoesContabilidade(AnoLetivo, AnoLetivo, lstIdAmortContabilidade);
            // Each economic year uses its own id list: AnoLetivo uses lstIdAmortContabilidade and
            // AnoLetivo + 1 uses lstIdAmortContabilidade2, and the AplicarValidos filter was
            // applied to neither.
            CorrigeContasAnaliticaAmortizacoes(AnoLetivo, AnoLetivo, dcContasSubstituir, lstIdAmortizacoes, lstIdAmortContabilidade, "");

            lstIdAmortizacoes = GetIdsAmortizacoesContabilidade(AnoLetivo + 1, AnoLetivo, lstIdAmortContabilidade2);
            CorrigeContasAnaliticaAmortizacoes(AnoLetivo + 1, AnoLetivo, dcContasSubstituir, lstIdAmortizacoes, lstIdAmortContabilidade2, "");

            int AnoEncAnalitica = AnoLetivo + 1;
            CorrigeContasAnaliticaEncerramento(AnoEncAnalitica, dcContasSubstituir, UtilizadorLOG);



            var log = new ServicoLog();
            // The log entry names the span AnoLetivo/AnoLetivo + 1 and records the old account and
            // the new CodNivel5.
            log.RegistarLog("SUBSTITUIR C.CUSTOS (" + AnoLetivo + "/" + (AnoLetivo + 1) + ")", 0, contaCorrente.ContaSubstituir, infoContaCorrente.CodNivel5, UtilizadorLOG);
        }

        public void CorrigeContasAnaliticaAmortizacoes(int AnoEconomico, int AnoLetivo, Dictionary<string, DTODadosAnalitica> Dc,
            List<int> LstIdAmortizacoes, List<int> LstIdsInventario, string UtilizadorLOG)
        {
            throw new Exception("De momento não é possivel executar este método");
        }

        private void CorrigeContasAnaliticaEncerramento(int AnoEncAnalitica, Dictionary<string, DTODadosAnalitica> Dc, string UtilizadorLOG)
        {
            throw new Exception("De momento não é possivel executar este método");
        }


        public void CorrigeContasAnaliticaSaldosIniciais(int AnoEconomico, List<int> LstMeses, Dictionary<string, DTODadosAnalitica> Dc, string UtilizadorLOG)
        {
            throw new Exception("De momento não é possivel executar este método");
        }

        /// <summary>
        /// Returns the trial-balance values row for account Conta in month Mes of FkAnoEconomico,
        /// or null when none exists; if several rows match, only the first is used.
        /// </summary>
        public DTOBalancetePOC GetLinhaBalancetePorConta(int FkAnoEconomico, int Mes, string Conta)
        {
            string sql = DALContab.DB.Select(DALContab.Tables.M_BalancetePOCValores + ".*")
                .From(DALContab.M_BalancetePOC.Schema)
                .InnerJoin(DALContab.M_BalancetePOCValores.FK_BalancetePOCColumn, DALContab.M_BalancetePOC.PK_BalancetePOCColumn).BuildSqlStatement();

            sql += "Where " + DALContab.M_BalancetePOC.MesColumn.QualifiedName + "=@Mes And " + DALContab.M_BalancetePOC.FK_AnoEconomicoColumn.QualifiedName + "=@FkAnoEconomico ";
            sql += "And " + DALContab.M_BalancetePOCValores.ContaPOCColumn.QualifiedName + "=@Conta ";

            var dt = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("Mes", Mes), SQL.Parameter("FkAnoEconomico", FkAnoEconomico), SQL.Parameter("Conta", Conta));

            if (dt.Rows.Count == 0)
            {
                return null;
            }
            var row = dt.Rows[0];
            // notNumberSaldoInicial is the 0 fallback that DataRows.Try gets for every amount
            // column; text columns get an empty-string fallback.
            double notNumberSaldoInicial = 0;

            var PK_BalancetePOCValor = DataRows.Try(row, DALContab.M_BalancetePOCValores.Columns.PK_BalancetePOCValor, 0);
            var ContaPOC = DataRows.Try<string>(row, DALContab.M_BalancetePOCValores.Columns.ContaPOC, "");
            var Descricao = DataRows.Try<string>(row, DALContab.M_BalancetePOCValores.Columns.Descricao, "");
            var AnoAnteriorDebito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.AnoAnteriorDebito, notNumberSaldoInicial);
            var AnoAnteriorCredito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.AnoAnteriorCredito, notNumberSaldoInicial);
            var AcumuladoDebito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.AcumuladoDebito, notNumberSaldoInicial);
            var AcumuladoCredito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.AcumuladoCredito, notNumberSaldoInicial);
            var SaldoAnteriorDebito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.SaldoAnteriorDebito, notNumberSaldoInicial);
            var SaldoAnteriorCredito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.SaldoAnteriorCredito, notNumberSaldoInicial);
            var AtualDebito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.AtualDebito, notNumberSaldoInicial);
            var AtualCredito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.AtualCredito, notNumberSaldoInicial);
            var SaldoDebito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.SaldoDebito, notNumberSaldoInicial);
            var SaldoCredito = DataRows.Try<double>(row, DALContab.M_BalancetePOCValores.Columns.SaldoCredito, notNumberSaldoInicial);

            // The returned line is built editable and allowing zero.
            bool IsReadOnly = false;
            bool IsAllowZero = true;
            
            return new DTOBalancetePOC(PK_BalancetePOCValor, ContaPOC, Descricao, AnoAnteriorDebito, AnoAnteriorCredito, AcumuladoDebito, AcumuladoCredito,
                                                SaldoAnteriorDebito, SaldoAnteriorCredito, AtualDebito, AtualCredito, SaldoDebito, SaldoCredito, IsReadOnly, IsAllowZero);
        }
    }

}
