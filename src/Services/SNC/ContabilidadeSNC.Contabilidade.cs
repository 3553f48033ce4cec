/*
 * Links inventory assets to SNC accounting in three ways. It resolves each SNC asset account to
 * its equivalence: a class 6 cost account and a class 48 accumulated depreciation account. It
 * splits each month's depreciation, and each disposal's values, across an asset's cost centres. It
 * also checks inventory totals and asset data against the accounting entries. The posting methods
 * read depreciation lines from DcInv, a dictionary of loaded assets, where a line of type "Abate"
 * marks the disposal. Lines are grouped per asset so ContabilidadeService can settle rounding
 * against each asset's two-decimal total. The checks normalise account keys through Soma and
 * report only differences that do not round to zero at two decimals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using Dradetix.Models;
using Dradetix.Models.SNC;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using InvDAL.Dto;

namespace Dradetix.Services.SNC
{
    /// <summary>
    /// The link to the accounting program under the SNC standard (years from 2018): assets are
    /// posted by their SNC account (ContaSNC), depreciated monthly.
    /// </summary>
    public partial class ContabilidadeSNC
    {
        /// <summary>
        /// The SNC accounts of the disposal codes: gains or losses on disposal (01), transfer without
        /// charge (02), losses from theft, loss or accident (03, 04, 07), write-off (05), others (06, 08).
        /// </summary>
        private static readonly Dictionary<string, string> CodigoAbateParaClasse6 = new Dictionary<string, string>
        {
            { "01", "6872" }, { "02", "594" }, { "03", "6873" }, { "04", "6873" }, { "07", "6873" }, { "05", "6874" }, { "06", "6878" }, { "08", "6878" }
        };

        /// <summary>The equivalences, read once per instance (DevClasseContaSNC).</summary>
        private Dictionary<string, ContabilidadeService.ClasseAmortizacoes> equivalencias;

        /// <summary>
        /// The equivalence of an SNC asset account: the one whose SNC account is the longest start of
        /// it (empty when none).
        /// </summary>
        public ContabilidadeService.ClasseAmortizacoes DevClasseContaSNC(string ContaSNC)
        {
            // Dots are removed so that "43.2.1" and "4321" compare alike. A null account becomes
            // "", which matches no equivalence because entries with an empty ContaSNC are excluded
            // below.
            string conta = (ContaSNC ?? "").Replace(".", "");
            // Loaded on the first call and kept in the field for the rest of the instance's life.
            // Later calls on the same instance reuse it and never read the table again.
            if (equivalencias == null)
                equivalencias = CarregaDcEquivalenciasContas();
            // The longest prefix wins: for "4321" with equivalences "43" and "432", "432" is
            // returned. Empty ContaSNC entries are filtered out because every string starts with
            // "". A new default object is returned instead of null, so callers can read Classe6
            // and Classe48 without a null check.
            return equivalencias.Values.Where(x => x.ContaSNC != "" && conta.StartsWith(x.ContaSNC))
                .OrderByDescending(x => x.ContaSNC.Length).FirstOrDefault() ?? new ContabilidadeService.ClasseAmortizacoes();
        }

        /// <summary>
        /// One line per asset and cost centre (of school year Ano - 1, or Ano from posting month 9)
        /// depreciated in the month: previous years' depreciation, the year's up to the previous month
        /// and the month's, each weighted by the centre's share; rounding is settled per asset. Assets
        /// with no depreciation that month go to LstIdsSemAmort.
        /// </summary>
        public List<AmortCentroCustosSimplificado> DevAmortizacoesCentroCustosMensal(DataTable DTInvCentroCustos, int Ano, int Mes, int MesLancamento,
            Dictionary<int, DTOAmortizacao> DicAmortizacoes, ref List<int> LstIdsSemAmort, Dictionary<int, CInventario> DcInv)
        {
            // The caller's list is replaced, not appended to. After the call it holds only the
            // assets found here without depreciation.
            LstIdsSemAmort = new List<int>();
            var lista = new List<AmortCentroCustosSimplificado>();
            var porBem = new Dictionary<int, List<AmortCentroCustosSimplificado>>();
            // Posting months 9 to 12 belong to the school year that starts in Ano. For example,
            // MesLancamento 10 of 2023 gives 2023, and MesLancamento 3 gives 2022. Cost-centre
            // rows of any other school year are skipped.
            int anoLetivo = MesLancamento > 8 ? Ano : Ano - 1;
            // Last day of the depreciation month. An asset registered after it is treated as not
            // yet depreciable.
            DateTime fimMes = new DateTime(Ano, Mes, DateTime.DaysInMonth(Ano, Mes));
            foreach (DataRow r in DTInvCentroCustos.Rows)
            {
                // Rows of another school year are dropped silently and are not listed as without
                // depreciation.
                if (r.Try(I_CentroCustos.Columns.AnoLetivo, 0) != anoLetivo)
                    continue;
                string contaSNC = r.Try(I_Inventario.Columns.ContaSNC, "");
                int idInv = r.Try(I_Inventario.Columns.Pk_Inventario, 0);
                // Assets with no SNC account are skipped without being added to LstIdsSemAmort.
                // GetBensComCentroCustosInvalidos reports them instead.
                if (contaSNC == "")
                    continue;
                // An asset missing from DcInv, or dated after the month end, is listed as without
                // depreciation. The list gets one entry per cost-centre row of that asset.
                if (!DcInv.ContainsKey(idInv) || r.Try(I_Inventario.Columns.Data, DateTime.MinValue).Date > fimMes)
                {
                    LstIdsSemAmort.Add(idInv);
                    continue;
                }
                // A null line list counts as empty, so the asset falls into the no-depreciation
                // branch below.
                List<CAmortizacaoInventario> linhas = DcInv[idInv].LstAmortizacao ?? new List<CAmortizacaoInventario>();
                var doMes = linhas.FindAll(x => x.Data.Year == Ano && x.Data.Month == Mes);
                if (doMes.Count == 0)
                {
                    LstIdsSemAmort.Add(idInv);
                    continue;
                }
                var cla = DevClasseContaSNC(contaSNC);
                // The share is a percentage from 0 to 100. Converting it to decimal keeps the
                // products exact: 25 becomes a factor of 0.25.
                double perc = r.Try(I_CentroCustos.Columns.Percentagem, 0.0);
                decimal fator = (decimal)perc / 100;
                // The three amounts are: lines of years before Ano, lines of Ano before Mes, and
                // lines of Mes. Each is multiplied by the factor and kept to six decimals so the
                // rounding pass below has precision to work with. For example, 100.00 split three
                // ways gives 33.333333 per centre.
                var a = new AmortCentroCustosSimplificado(r.Try("Valor", 0.0), idInv, cla.Classe6, contaSNC, cla.Classe48,
                    (double)Math.Round(linhas.FindAll(x => x.Data.Year < Ano).Sum(x => (decimal)x.ValorAmortizacao) * fator, 6),
                    (double)Math.Round(linhas.FindAll(x => x.Data.Year == Ano && x.Data.Month < Mes).Sum(x => (decimal)x.ValorAmortizacao) * fator, 6),
                    (double)Math.Round(doMes.Sum(x => (decimal)x.ValorAmortizacao) * fator, 6),
                    r.Try(I_CentroCustos.Columns.CodNivel1, ""), r.Try(I_CentroCustos.Columns.CodNivel2, ""), r.Try(I_CentroCustos.Columns.CodNivel3, ""),
                    r.Try(I_CentroCustos.Columns.CodNivel4, ""), r.Try(I_CentroCustos.Columns.CodNivel5, ""), contaSNC,
                    r.Try(I_Inventario.Columns.NumInventario, 0), Math.Round(perc, 6), r.Try(I_CentroCustos.Columns.IdEscola, 0), Ano, Mes, anoLetivo, contaSNC);
                lista.Add(a);
                // Each asset's centre lines are gathered here so that its rounding is settled as a
                // whole.
                if (!porBem.ContainsKey(idInv))
                    porBem.Add(idInv, new List<AmortCentroCustosSimplificado>());
                porBem[idInv].Add(a);
            }
            // One ContabilidadeService instance serves all the rounding calls.
            var cs = new ContabilidadeService();
            foreach (var l in porBem.Values)
            {
                // The foreach variable cannot be passed by ref, so it is copied to a local first.
                var lst = l;
                // Each target is the sum of the asset's unrounded shares, rounded to two decimals.
                // For example, 3 × 33.333333 = 99.999999 gives a target of 100.00, which the
                // helper receives with the asset's lines.
                decimal mesCorr = Utils.Arrendonda2casas(lst.Sum(x => (decimal)x.AmMesCorr));
                decimal anoAnt = Utils.Arrendonda2casas(lst.Sum(x => (decimal)x.AmAnoAnt));
                decimal mesAnt = Utils.Arrendonda2casas(lst.Sum(x => (decimal)x.AmMesAnt));
                cs.TrataCasasDecimaisMesCorrente(ref lst, mesCorr);
                cs.TrataCasasDecimaisAnoAnterior(ref lst, anoAnt);
                cs.TrataCasasDecimaisMesAnterior(ref lst, mesAnt);
            }
            // The returned list holds the same objects as porBem, so changes the helpers make to
            // those objects appear here. A different list the helpers assign to lst by ref would
            // not.
            return lista;
        }

        /// <summary>
        /// One line per asset disposed of in the month and cost centre (of the school year of the
        /// posting month): acquisition value, depreciation of the previous years and of the year up to
        /// the previous month, and the net value at disposal, weighted by the centre's share; rounding
        /// is settled per asset.
        /// </summary>
        public List<CAbateBensCentroCustos> DevValorLiquidoAbateBensCentroCustosMensal(int Ano, int Mes, int MesLancamento, Dictionary<int, CInventario> DcInv)
        {
            // Same school-year rule as the monthly depreciation: posting months after August give
            // Ano.
            int anoLetivo = MesLancamento > 8 ? Ano : Ano - 1;
            // The inner joins return one row per cost centre of the school year for each asset
            // with an SNC account disposed of in Ano/Mes. Assets without an acquisition row, or
            // without a centre in that school year, are not returned. Rows come in
            // inventory-number and centre order.
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.Pk_Inventario, I_Inventario.NumInventario, I_Inventario.ContaSNC, I_InventarioAquisicao.Valor, " +
                "I_CodAbate.Codigo AS CodAbate, I_CodAbate.Designacao AS DescricaoCodAbate, I_CentroCustos.* " +
                "FROM I_Inventario INNER JOIN I_InventarioAquisicao ON I_InventarioAquisicao.Fk_Inventario = I_Inventario.Pk_Inventario " +
                "INNER JOIN I_CentroCustos ON I_CentroCustos.FK_Inventario = I_Inventario.Pk_Inventario " +
                "INNER JOIN I_InventarioAbate ON I_InventarioAbate.Fk_Inventario = I_Inventario.Pk_Inventario " +
                "INNER JOIN I_CodAbate ON I_CodAbate.Pk_CodAbate = I_InventarioAbate.Fk_CodAbate " +
                "WHERE ISNULL(I_Inventario.ContaSNC, '') <> '' AND I_InventarioAbate.Fk_CodAbate > 0 AND YEAR(I_InventarioAbate.Data) = @Ano " +
                "AND MONTH(I_InventarioAbate.Data) = @Mes AND I_CentroCustos.AnoLetivo = @AnoLetivo ORDER BY I_Inventario.NumInventario, I_CentroCustos.PK_CentroCustos",
                SQL.Parameter("Ano", Ano), SQL.Parameter("Mes", Mes), SQL.Parameter("AnoLetivo", anoLetivo));
            var cs = new ContabilidadeService();
            var lista = new List<CAbateBensCentroCustos>();
            var porBem = new Dictionary<int, List<CAbateBensCentroCustos>>();
            foreach (DataRow r in dt.Rows)
            {
                int idInv = r.Try(I_Inventario.Columns.Pk_Inventario, 0);
                // Assets not loaded, or loaded without depreciation lines, get no disposal line.
                if (!DcInv.ContainsKey(idInv) || DcInv[idInv].LstAmortizacao == null)
                    continue;
                var linhas = DcInv[idInv].LstAmortizacao;
                string contaSNC = r.Try(I_Inventario.Columns.ContaSNC, "");
                var cla = DevClasseContaSNC(contaSNC);
                // Descricao, ContaSNC and ClPatrimonial all take the SNC account. CentroCustos
                // takes the level-5 code.
                var c = new CAbateBensCentroCustos
                {
                    IdInventario = idInv,
                    NumInventario = r.Try(I_Inventario.Columns.NumInventario, 0),
                    Descricao = contaSNC,
                    ContaSNC = contaSNC,
                    ClPatrimonial = contaSNC,
                    Classe48 = cla.Classe48,
                    ValorAq = Utils.Arrendonda2casas(r.Try("Valor", 0.0)),
                    CodAbate = r.Try("CodAbate", ""),
                    DescricaoCodAbate = r.Try("DescricaoCodAbate", ""),
                    Percent = r.Try(I_CentroCustos.Columns.Percentagem, 0.0),
                    CentroCustos = r.Try(I_CentroCustos.Columns.CodNivel5, ""),
                    CodNivel1 = r.Try(I_CentroCustos.Columns.CodNivel1, ""),
                    CodNivel2 = r.Try(I_CentroCustos.Columns.CodNivel2, ""),
                    CodNivel3 = r.Try(I_CentroCustos.Columns.CodNivel3, ""),
                    CodNivel4 = r.Try(I_CentroCustos.Columns.CodNivel4, ""),
                    CodNivel5 = r.Try(I_CentroCustos.Columns.CodNivel5, ""),
                    Nivel1 = r.Try(I_CentroCustos.Columns.Nivel1, ""),
                    Nivel2 = r.Try(I_CentroCustos.Columns.Nivel2, ""),
                    Nivel3 = r.Try(I_CentroCustos.Columns.Nivel3, ""),
                    Nivel4 = r.Try(I_CentroCustos.Columns.Nivel4, ""),
                    Nivel5 = r.Try(I_CentroCustos.Columns.Nivel5, ""),
                    IdEscola = r.Try(I_CentroCustos.Columns.IdEscola, 0),
                    TipoCusto = r.Try(I_CentroCustos.Columns.TipoCusto, ""),
                    TipoEnsino = r.Try(I_CentroCustos.Columns.TipoEnsino, ""),
                    NivelEnsino = r.Try(I_CentroCustos.Columns.NivelEnsino, 0),
                    CodigoEscola = r.Try(I_CentroCustos.Columns.CodigoEscola, ""),
                    Ano = Ano,
                    Mes = Mes
                };
                // The disposal code chooses the class 6 account, for example "03" gives "6873". A
                // code missing from the table leaves Classe6 as "".
                c.Classe6 = CodigoAbateParaClasse6.ContainsKey(c.CodAbate) ? CodigoAbateParaClasse6[c.CodAbate] : "";
                c.ContaRefletida = cs.DevContaRefletida(c.CodNivel1, "4");
                // Unlike the monthly method, these products are plain doubles left unrounded.
                // Rounding happens only in the per-asset pass below.
                double fator = c.Percent / 100;
                c.AmortAnoAnterior = linhas.FindAll(x => x.Data.Year < Ano).Sum(x => x.ValorAmortizacao) * fator;
                c.AmortMesAnterior = linhas.FindAll(x => x.Data.Year == Ano && x.Data.Month < Mes).Sum(x => x.ValorAmortizacao) * fator;
                // The net value comes from the last "Abate" line. With none, ValorLiquido keeps
                // its default.
                var abate = linhas.LastOrDefault(x => x.Tipo == "Abate");
                if (abate != null)
                    c.ValorLiquido = abate.ValorLiquido * fator;
                lista.Add(c);
                // Centre lines are grouped per asset, as in the monthly method, for the rounding
                // pass.
                if (!porBem.ContainsKey(idInv))
                    porBem.Add(idInv, new List<CAbateBensCentroCustos>());
                porBem[idInv].Add(c);
            }
            foreach (var l in porBem.Values)
            {
                // Copied to a local so it can be passed by ref.
                var lst = l;
                // Targets are each asset's summed shares rounded to two decimals: net value,
                // previous years' depreciation, and depreciation of the year before the month.
                decimal liquido = Utils.Arrendonda2casas(lst.Sum(x => (decimal)x.ValorLiquido));
                decimal anoAnt = Utils.Arrendonda2casas(lst.Sum(x => (decimal)x.AmortAnoAnterior));
                decimal mesAnt = Utils.Arrendonda2casas(lst.Sum(x => (decimal)x.AmortMesAnterior));
                cs.TrataCasasDecimaisAbateValorLiquido(ref lst, liquido);
                cs.TrataCasasDecimaisAbateAnoAnterior(ref lst, anoAnt);
                cs.TrataCasasDecimaisAbateMesAnterior(ref lst, mesAnt);
            }
            return lista;
        }

        /// <summary>
        /// The assets depreciated in the month with no cost centre in the school year of the posting
        /// month, or with one but no SNC account; one message per asset.
        /// </summary>
        public Dictionary<int, string> GetBensComCentroCustosInvalidos(int Ano, int Mes, int MesLancamento, List<CInventario> LstInv)
        {
            // Keyed by asset, so each asset gets at most one message.
            var res = new Dictionary<int, string>();
            int anoLetivo = MesLancamento > 8 ? Ano : Ano - 1;
            // Assets having at least one cost-centre row in the school year derived from the
            // posting month.
            var comCentroCustos = new HashSet<int>(SQL.Q(BdItem.Inventario, "SELECT DISTINCT FK_Inventario FROM I_CentroCustos WHERE AnoLetivo = @AnoLetivo",
                SQL.Parameter("AnoLetivo", anoLetivo)).ColumnAsList<int>("FK_Inventario"));
            foreach (var inv in LstInv)
            {
                // Only assets with a depreciation line in Ano/Mes are checked. An asset already
                // reported is skipped, which guards against repeats in LstInv.
                if (res.ContainsKey(inv.Pk_Inventario) || inv.LstAmortizacao == null || !inv.LstAmortizacao.Exists(x => x.Data.Year == Ano && x.Data.Month == Mes))
                    continue;
                // The missing-centre test comes first. An asset lacking both a centre and an SNC
                // account gets only the centre message, with the school year shown as, for
                // example, "2023/2024".
                if (!comCentroCustos.Contains(inv.Pk_Inventario))
                    res.Add(inv.Pk_Inventario, "Nº Inv. " + inv.NumInventario + ", Data: " + inv.Data.ToString("dd-MM-yyyy") + ", Valor: " + inv.Aquisicao.Valor +
                        ", sem C.Custos no Ano Letivo " + anoLetivo + "/" + (anoLetivo + 1));
                else if (string.IsNullOrEmpty(inv.ContaSNC))
                    res.Add(inv.Pk_Inventario, "Nº Inv:" + inv.NumInventario + ", com centro de custos, mas sem conta SNC");
            }
            return res;
        }

        /// <summary>
        /// The same check over a month range; a month's posting date (DcDatasLancamento) gives the
        /// school year of its cost centres.
        /// </summary>
        public Dictionary<int, string> GetBensComCentroCustosInvalidosV2(int Ano, int MesInicial, int MesFinal, Dictionary<int, DateTime> DcDatasLancamento)
        {
            var res = new Dictionary<int, string>();
            DateTime fim = new DateTime(Ano, MesFinal, DateTime.DaysInMonth(Ano, MesFinal));
            // The inventory is loaded once, up to the last day of MesFinal, and shared by every
            // month's check.
            List<CInventario> lstInv = new InvService().CarregaInventario(true, fim, false, false, false, new List<int>());
            for (int mes = MesInicial; mes <= MesFinal; mes++)
            {
                // A month's posting date, when present and not MinValue, sets its school year. For
                // example, August posted in September gives mesLancamento 9, so the school year is
                // Ano. Otherwise the month itself is used.
                int mesLancamento = DcDatasLancamento != null && DcDatasLancamento.ContainsKey(mes) && DcDatasLancamento[mes] != DateTime.MinValue ? DcDatasLancamento[mes].Month : mes;
                // For an asset flagged in several months, the first month's message is kept.
                foreach (var e in GetBensComCentroCustosInvalidos(Ano, mes, mesLancamento, lstInv))
                    if (!res.ContainsKey(e.Key))
                        res.Add(e.Key, e.Value);
            }
            return res;
        }

        /// <summary>
        /// Compares the year's acquisitions per SNC account beginning with Conta (43, 44) with the
        /// acquisition entries of the accounting on those accounts (reversals left out). An empty list
        /// means they agree.
        /// </summary>
        public List<string> ComparaValorAquisicaoComMovimentosContas(int Ano, string Conta)
        {
            var lst = new List<string>();
            var inventario = new Dictionary<string, decimal>();
            // LIKE with Conta + "%" takes every SNC account beginning with Conta, for example
            // "43%". Acquisition values are summed per account as stored, then normalised by Soma.
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.ContaSNC, SUM(I_InventarioAquisicao.Valor) AS Valor FROM I_Inventario " +
                "INNER JOIN I_InventarioAquisicao ON I_InventarioAquisicao.Fk_Inventario = I_Inventario.Pk_Inventario " +
                "WHERE YEAR(I_Inventario.Data) = @Ano AND I_Inventario.ContaSNC LIKE @Conta GROUP BY I_Inventario.ContaSNC",
                SQL.Parameter("Ano", Ano), SQL.Parameter("Conta", Conta + "%"));
            foreach (DataRow r in dt.Rows)
                Soma(inventario, r.Try("ContaSNC", ""), r.Try("Valor", 0m));

            // The entries table and its field prefix depend on the year. The prefix is joined into
            // every column name of the query.
            TabMLancPoc tab = UtilsSNCService.GetTableNameLancamentosPOC(Ano);
            string cp = tab._NomeTabelaPCampos;
            // Only school key 1 and the entry types AQUISICAOBENS and RDF are read. Each entry
            // adds debit minus credit to its account.
            DataTable dtLanc = SQL.Q(BdItem.Contabilidade,
                "SELECT " + cp + "PK_LancamentoPOC, " + cp + "AnulacaoDePK_LancamentoPOC, " + cp + "ContaPOC, " + cp + "ValorDebito, " + cp + "ValorCredito " +
                "FROM " + tab._NomeTabela + " WHERE " + cp + "AnoEconomico = @Ano AND " + cp + "FK_Escola = 1 AND " + cp + "ContaPOC LIKE @Conta " +
                "AND " + cp + "CodigoTipoLancamento IN ('AQUISICAOBENS', 'RDF')",
                SQL.Parameter("Ano", Ano), SQL.Parameter("Conta", Conta + "%"));
            var contabilidade = new Dictionary<string, decimal>();
            // Reversed entries and their reversals are removed before summing.
            foreach (var l in ContasService.GetLancamentosSemAnulacoes(new ContasService().BuildDTOLancamentoPOC_v2(new Dictionary<string, string>(), dtLanc)))
                Soma(contabilidade, l._ContaPOC, (decimal)l._ValorDebito - (decimal)l._ValorCredito);

            // The union of both sides' accounts, sorted, so each account is reported once even
            // when only one side has it.
            foreach (string c in inventario.Keys.Union(contabilidade.Keys).OrderBy(x => x))
            {
                decimal vi = inventario.ContainsKey(c) ? inventario[c] : 0, vc = contabilidade.ContainsKey(c) ? contabilidade[c] : 0;
                // Differences that round to zero at two decimals, such as 0.004, are not reported.
                if (Math.Round(vi - vc, 2) == 0)
                    continue;
                // The message depends on which side lacks the account. When both have it, both
                // values are shown.
                if (!contabilidade.ContainsKey(c))
                    lst.Add("SNC " + Conta + " - A Conta " + c + ", com valor " + vi.ToString("0.00") + " não foi encontrada nos movimentos da contabilidade");
                else if (!inventario.ContainsKey(c))
                    lst.Add("SNC " + Conta + " - A Conta " + c + ", com valor " + vc.ToString("0.00") + " não existe nos 'Bens' do inventário");
                else
                    lst.Add("SNC " + Conta + " - A Conta " + c + ", tem no inventário o valor " + vi.ToString("0.00") + " e na contabilidade " + vc.ToString("0.00"));
            }
            // Totals are compared apart from the per-account lines. When they differ, the total
            // message is put first in the list.
            decimal totalInv = inventario.Values.Sum(), totalCont = contabilidade.Values.Sum();
            if (Math.Round(totalInv - totalCont, 2) != 0)
                lst.Insert(0, "SNC " + Conta + " - O valor total no inventário das contas " + Conta + " em " + Ano + " é de " + totalInv.ToString("0.00") +
                    " e na contabilidade é de " + totalCont.ToString("0.00"));
            return lst;
        }

        /// <summary>Adds the value to the account's total; the account without its "#…" suffix and dots.</summary>
        private static void Soma(Dictionary<string, decimal> totais, string conta, decimal valor)
        {
            // A null account is added under "".
            conta = conta ?? "";
            // Drops the suffix from the first '#', as in "43.2.1#05" becoming "4321". A '#' in the
            // first position is left in place.
            if (conta.IndexOf('#') > 0)
                conta = conta.Substring(0, conta.IndexOf('#'));
            conta = conta.Replace(".", "");
            // Adds to the existing total, or starts from 0 for a new account.
            totais[conta] = (totais.ContainsKey(conta) ? totais[conta] : 0) + valor;
        }

        /// <summary>The month's depreciation of every asset on an SNC account 43 or 44 acquired by then.</summary>
        public List<ContabilidadeService.AmortizacaoCorrente> GetAmortizacoesCorrentesDoMes(int AnoEconomico, int Mes)
        {
            // A one-month range.
            return GetAmortizacoesCorrentesDoMes(AnoEconomico, Mes, Mes);
        }

        /// <summary>
        /// One entry per asset on an SNC account 43 or 44 acquired by the end of MesFinal and per month
        /// of the range: the depreciation of that month (TemAmort false and 0 when there is none).
        /// </summary>
        public List<ContabilidadeService.AmortizacaoCorrente> GetAmortizacoesCorrentesDoMes(int AnoEconomico, int MesInicial, int MesFinal)
        {
            var res = new List<ContabilidadeService.AmortizacaoCorrente>();
            // The last day of MesFinal. The query below pushes it to 23:59:59 so that assets dated
            // at any time that day count.
            DateTime fim = new DateTime(AnoEconomico, MesFinal, DateTime.DaysInMonth(AnoEconomico, MesFinal));
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT Pk_Inventario FROM I_Inventario WHERE LEFT(ContaSNC, 2) IN ('43', '44') AND Data <= @Fim",
                SQL.Parameter("Fim", fim.AddDays(1).AddSeconds(-1)));
            List<int> ids = dt.ColumnAsList<int>("Pk_Inventario");
            // With no asset on accounts 43 or 44, nothing is loaded and an empty list is returned.
            if (ids.Count == 0)
                return res;
            // Assets are loaded as of today, and only their lines of AnoEconomico are read. Each
            // asset gets one entry per month of the range, including months with no line.
            foreach (var inv in new InvService().CarregaInventario(true, DateTime.Today, false, false, false, ids, false))
                for (int mes = MesInicial; mes <= MesFinal; mes++)
                {
                    var linhas = inv.LstAmortizacao.FindAll(x => x.Data.Year == AnoEconomico && x.Data.Month == mes);
                    // The month's amounts are summed and rounded to two decimals. TemAmort is true
                    // only when at least one line exists.
                    res.Add(new ContabilidadeService.AmortizacaoCorrente(inv.Pk_Inventario, inv.NumInventario, Utils.Arrendonda2casas(linhas.Sum(x => x.ValorAmortizacao)),
                        linhas.Count > 0, AnoEconomico, mes, inv.Cpatrimonial ?? "", inv.ContaSNC ?? ""));
                }
            return res;
        }

        /// <summary>The assets acquired in the year per acquisition code: their inventory numbers and total value.</summary>
        public List<InventarioTipoAquisicao> GetNumInventarioValoresPorTipoAquisicao(int Ano)
        {
            // One row per acquisition of the year, in code and inventory-number order.
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_CodAquisicao.Codigo, I_CodAquisicao.Designacao, I_Inventario.NumInventario, I_InventarioAquisicao.Valor FROM I_Inventario " +
                "INNER JOIN I_InventarioAquisicao ON I_InventarioAquisicao.Fk_Inventario = I_Inventario.Pk_Inventario " +
                "INNER JOIN I_CodAquisicao ON I_CodAquisicao.Pk_CodAquisicao = I_InventarioAquisicao.Fk_CodAquisicao " +
                "WHERE YEAR(I_Inventario.Data) = @Ano ORDER BY I_CodAquisicao.Codigo, I_Inventario.NumInventario",
                SQL.Parameter("Ano", Ano));
            // GroupBy keeps the order in which codes first appear, so the result stays sorted by
            // code. The description comes from each group's first row, and the total is summed in
            // decimal before rounding.
            return dt.Rows.Cast<DataRow>().GroupBy(r => r.Try("Codigo", "")).Select(g => new InventarioTipoAquisicao
            {
                CodAquisicao = g.Key,
                Descricao = g.First().Try("Designacao", ""),
                LstNumInventario = g.Select(r => r.Try("NumInventario", 0)).ToList(),
                Valor = (double)Utils.Arrendonda2casas(g.Sum(r => r.Try("Valor", 0m)))
            }).ToList();
        }

        /// <summary>
        /// The financial map at the end of the month against the accounting: per SNC asset account
        /// (43, 44) its value, and per accumulated depreciation account its depreciation, each as
        /// { inventory, accounting balance of the year's entries up to the month, difference }; with
        /// SoDiferencas only the accounts that differ.
        /// </summary>
        public Dictionary<string, double[]> ValidaMapaFinanceiro_MovimentosContab(int Ano, int Mes, bool SoDiferencas)
        {
            var inventario = new Dictionary<string, decimal>();
            var contasAmortizacao = new HashSet<string>();
            // Each balance adds its value to its asset account. When it has a class 48 account,
            // its depreciation is added there too, and that account is recorded as a depreciation
            // account.
            foreach (var s in new ContabilidadeService().DevValoresAmortizacoesSaldosIniciais(Ano, Mes, true))
            {
                Soma(inventario, s.CodigoConta, (decimal)s.Valor);
                if (s.Classe48 != "")
                {
                    contasAmortizacao.Add(s.Classe48);
                    Soma(inventario, s.Classe48, (decimal)s.ValorAmortizacao);
                }
            }
            TabMLancPoc tab = UtilsSNCService.GetTableNameLancamentosPOC(Ano);
            string cp = tab._NomeTabelaPCampos;
            // Entries of school key 1 in the year up to month Mes, on accounts beginning 43 or 44.
            // Each adds debit minus credit.
            DataTable dt = SQL.Q(BdItem.Contabilidade,
                "SELECT " + cp + "PK_LancamentoPOC, " + cp + "AnulacaoDePK_LancamentoPOC, " + cp + "ContaPOC, " + cp + "ValorDebito, " + cp + "ValorCredito " +
                "FROM " + tab._NomeTabela + " WHERE " + cp + "AnoEconomico = @Ano AND " + cp + "FK_Escola = 1 AND MONTH(" + cp + "DataLancamento) <= @Mes " +
                "AND LEFT(" + cp + "ContaPOC, 2) IN ('43', '44')",
                SQL.Parameter("Ano", Ano), SQL.Parameter("Mes", Mes));
            var contabilidade = new Dictionary<string, decimal>();
            // Reversed entries are removed before summing, as in the acquisition check.
            foreach (var l in ContasService.GetLancamentosSemAnulacoes(new ContasService().BuildDTOLancamentoPOC_v2(new Dictionary<string, string>(), dt)))
                Soma(contabilidade, l._ContaPOC, (decimal)l._ValorDebito - (decimal)l._ValorCredito);
            // Accumulated depreciation accounts have credit balances.
            foreach (string c in contabilidade.Keys.ToList())
                if (contasAmortizacao.Contains(c) || c.StartsWith("438") || c.StartsWith("448"))
                    contabilidade[c] = -contabilidade[c];
            var res = new Dictionary<string, double[]>();
            // The union of accounts from both sides, sorted. An account missing on one side counts
            // as 0 there.
            foreach (string c in inventario.Keys.Union(contabilidade.Keys).OrderBy(x => x))
            {
                decimal vi = inventario.ContainsKey(c) ? inventario[c] : 0, vc = contabilidade.ContainsKey(c) ? contabilidade[c] : 0;
                // Each array holds {inventory, accounting, difference}, all at two decimals. For
                // example, 1000.004 against 1000 gives a difference of 0.00, which SoDiferencas
                // leaves out.
                decimal dif = Math.Round(vi - vc, 2);
                if (SoDiferencas && dif == 0)
                    continue;
                res.Add(c, new[] { (double)Math.Round(vi, 2), (double)Math.Round(vc, 2), (double)dif });
            }
            return res;
        }

        /// <summary>
        /// The assets disposed of in the year whose net value at disposal differs from the net value
        /// of their last depreciation line before it, with one message each.
        /// </summary>
        public Dictionary<int, List<string>> AbateDiferenteUltimaAmortizacao(int Ano)
        {
            var res = new Dictionary<int, List<string>>();
            // Assets with a disposal code set and a disposal dated in the year.
            List<int> ids = SQL.Q(BdItem.Inventario, "SELECT DISTINCT Fk_Inventario FROM I_InventarioAbate WHERE Fk_CodAbate > 0 AND YEAR(Data) = @Ano",
                SQL.Parameter("Ano", Ano)).ColumnAsList<int>("Fk_Inventario");
            if (ids.Count == 0)
                return res;
            // Loaded as of 31 December of the year, so the disposal line falls inside the loaded
            // schedule.
            foreach (var inv in new InvService().CarregaInventario(true, new DateTime(Ano, 12, 31), false, false, false, ids, false))
            {
                var linhas = inv.LstAmortizacao ?? new List<CAmortizacaoInventario>();
                // The last "Abate" line is used. An index of -1 (no disposal line) or 0 (no line
                // before it) skips the asset.
                int i = linhas.FindLastIndex(x => x.Tipo == "Abate");
                if (i <= 0)
                    continue;
                var abate = linhas[i];
                var ultima = linhas[i - 1];
                // The net values are compared at two decimals. A mismatch gives one message
                // showing both dates and values.
                if (Math.Round(abate.ValorLiquido - ultima.ValorLiquido, 2) != 0)
                    res.Add(inv.Pk_Inventario, new List<string> { "Nº Inv. " + inv.NumInventario + ", abatido em " + abate.Data.ToString("dd-MM-yyyy") +
                        " com o valor líquido " + abate.ValorLiquido.ToString("0.00") + ", e a última amortização (" + ultima.Data.ToString("dd-MM-yyyy") +
                        ") deixa o valor líquido " + ultima.ValorLiquido.ToString("0.00") });
            }
            return res;
        }

        /// <summary>The key of the school year's account of the analytic (cost) plan with that code (0 when there is none).</summary>
        public int GetPkContaCustos(int AnoLetivo, string Conta)
        {
            // Only school key 1. With several matching rows, LIMIT 1 after ORDER BY returns the
            // lowest key. A null code is searched as "".
            DataTable dt = SQL.Q(BdItem.Contabilidade,
                "SELECT PK_PlanoAnalitico FROM D_PlanoAnalitico WHERE FK_Escola = 1 AND AnoLetivo = @AnoLetivo AND Conta = @Conta ORDER BY PK_PlanoAnalitico LIMIT 1",
                SQL.Parameter("AnoLetivo", AnoLetivo), SQL.Parameter("Conta", Conta ?? ""));
            // 0 when no account matches.
            return dt.Rows.Count == 0 ? 0 : dt.Rows[0].Try("PK_PlanoAnalitico", 0);
        }
    }
}
