/*
 * Builds amortization figures for inventory assets in two forms: per-cost-centre monthly shares
 * for a given year and month, and accumulated amortization at the end of 2015 for opening
 * balances. Both methods read asset rows and map the asset's classification to class 6, 42 and 48
 * accounts through DevDcClasse42ParaClasseAmortizacoes. Each asset's schedule comes from recorded
 * amortizations when there are any, or is otherwise computed by
 * CInventario.ProcessaAmortizacaoAnualComMensal from its parameters, alterations, write-off and
 * acquisition. The monthly method handles years before 2018 itself and hands later years to
 * ContabilidadeSNC. It splits schedule entries by the cost centre's percentage and passes each
 * asset's rows to the TrataCasasDecimais methods, while the opening-balance method sums entries up
 * to its cut-off date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dradetix.Models;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InvDAL;
using InvDAL.DAL;
using InvDAL.Dto;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        #region Amortizações

        /// <summary>
        /// Returns one row per input cost-centre row that has a classification, was acquired by the
        /// end of the month and has a schedule entry in that month. Ids of assets left out for lack
        /// of amortization go into LstIdsSemAmort, once per cost-centre row, which the caller gets
        /// back through ref. Rows with no classification or no entry in DicAmortizacoes are dropped
        /// without being recorded there.
        /// </summary>
        public List<Models.AmortCentroCustosSimplificado> DevAmortizacoesCentroCustosMensal(DataTable DTInvCentroCustos,
            int Ano, int Mes, int MesLancamento, Dictionary<int, DTOAmortizacao> DicAmortizacoes,
            ref List<int> LstIdsSemAmort, Dictionary<int, Dradetix.Models.CInventario> DcInv)
        {
            // From 2018 on, ContabilidadeSNC does the whole calculation, including filling
            // LstIdsSemAmort, and nothing below runs.
            if (Ano >= 2018)
            {
                return new SNC.ContabilidadeSNC().DevAmortizacoesCentroCustosMensal(DTInvCentroCustos, Ano, Mes,
                    MesLancamento, DicAmortizacoes, ref LstIdsSemAmort, DcInv);
            }

            // Groups result rows by asset id, with a one-element tuple as key, so that per-asset
            // totals can be rounded after the loop.
            Dictionary<Tuple<int>, List<AmortCentroCustosSimplificado>> dcAmortizacoesSomaDB =
                new Dictionary<Tuple<int>, List<AmortCentroCustosSimplificado>>();
            // Replaces whatever list the caller passed in, so any earlier contents are discarded.
            LstIdsSemAmort = new List<int>();

            List<Models.AmortCentroCustosSimplificado> LstAmortizacoes = new List<AmortCentroCustosSimplificado>();
            // Maps the compacted classification code to its class 6, 42 and 48 accounts for the
            // year.
            Dictionary<string, ClasseAmortizacoes> dcClasse42ParaClasseAmortizacoes =
                DevDcClasse42ParaClasseAmortizacoes(Ano, false);

            InventarioService InventServ = new InventarioService();
            Services.MapasService MapasServ = new MapasService();

            DateTime dtFimAno = new DateTime(Ano, 12, 31);
            // Alterations and write-offs are loaded once, up to 31 December of the year, and then
            // filtered per asset inside the loop.
            List<Models.CInventarioAlteracao> lstAlteracao =
                MapasServ.DevListaAlteracoes(0, dtFimAno);
            
            Dictionary<int, string> dcCodigoAquisicao = InventServ.DevDcCodigoAquisicao();
            Dictionary<int, string> dcCodigoAbate = InventServ.DevDcCodigoAbate();
            Dictionary<int, string> dcCodigoAtividade = InventServ.DevDcCodigoAtividade();
            Dictionary<int, string> dcCodigoAlteracao = InventServ.DevDcCodigoAlteracao();
            List<CInventarioAbate> lstAbates = MapasServ.DevListaAbates(dtFimAno);
            Dictionary<int, List<CAmortizacaoInventario>> dcIdInvAmortizacao =
                new Dictionary<int, List<CAmortizacaoInventario>>();
            double val = 0;
            decimal cem = 100;
            // Last day of the requested month. For example, Ano 2016 with Mes 2 gives 29 February
            // 2016, and assets acquired after that day get no amortization.
            DateTime dtFimMes = new DateTime(Ano, Mes, DateTime.DaysInMonth(Ano, Mes));

            InvService InvServ = new InvService();
            // Chooses which academic year's cost-centre rows are used. With MesLancamento 9 to 12
            // it is the current year, otherwise the previous one. For example, Ano 2016 with
            // MesLancamento 8 uses AnoLetivo 2015 rows, and with MesLancamento 9 it uses AnoLetivo
            // 2016 rows.
            int anoGravacaoInv = Ano - 1;
            if (MesLancamento > 8)
                anoGravacaoInv = Ano;
            // Recorded schedules for the previous and current year, keyed by asset id. When an
            // asset has one, it takes precedence over a computed schedule.
            Dictionary<int, List<CAmortizacaoInventario>> dcIdInvAmortizacaoGravada =
                InvServ.GetDicIdInvAmortizacaoGravada(Ano-1, Ano);
            foreach (DataRow r in DTInvCentroCustos.Rows)
            {
                // Rows of any other academic year are skipped without trace.
                if (r.Try(I_CentroCustos.Columns.AnoLetivo, 0) == anoGravacaoInv)
                {
                    // Starts from a zeroed row, and only the fields set below carry data.
                    AmortCentroCustosSimplificado amortCC =
                        new AmortCentroCustosSimplificado(val, 0, "", "", "", val, val, val, "", "", "", "", "", "", 0,
                            val, 0, Ano, Mes, 0, "");

                    string desc = r.Try(I_Inventario.Columns.ClassificacaoPatrimonial, "");
                    if (desc != "")
                    {
                        amortCC.Desc = desc;
                        amortCC.Valor = r.Try("Valor", val);
                        amortCC.NInv = r.Try(I_Inventario.Columns.NumInventario, 0);
                        amortCC.CN1 = r.Try(I_CentroCustos.Columns.CodNivel1, "");
                        amortCC.CN2 = r.Try(I_CentroCustos.Columns.CodNivel2, "");
                        amortCC.CN3 = r.Try(I_CentroCustos.Columns.CodNivel3, "");
                        amortCC.CN4 = r.Try(I_CentroCustos.Columns.CodNivel4, "");
                        amortCC.CN5 = r.Try(I_CentroCustos.Columns.CodNivel5, "");
                        amortCC.IdEscola = r.Try(I_CentroCustos.Columns.IdEscola, 0);
                        amortCC.Perc = r.Try(I_CentroCustos.Columns.Percentagem, val);
                        amortCC.AnoLetivo = r.Try(I_CentroCustos.Columns.AnoLetivo, 0);
                        // Cost-centre percentage as a fraction, so 25 becomes 0.25. It scales
                        // every amount taken from the asset's schedule.
                        decimal perc = (decimal)amortCC.Perc / cem;
                        int IdInv = r.Try(I_Inventario.Columns.Pk_Inventario, 0);
                        amortCC.IdInv = IdInv;
                        DateTime dtAquisicao = r.Try(I_Inventario.Columns.Data, new DateTime(1900, 01, 01));

                        if (Utils.ToDate(dtAquisicao) > dtFimMes)
                        {
                            LstIdsSemAmort.Add(IdInv);
                            continue;
                        }

                        int Classificacao = r.Try(I_Inventario.Columns.Fk_ClassificacaoInventario, 0);
                        if (desc.IndexOf(" ") >= 0)
                        {
                            desc = desc.Remove(desc.IndexOf(" "));
                            desc = desc.Replace(".", "");
                        }

                        // An unmapped code does not drop the row; it is still processed, with
                        // empty class fields.
                        if (dcClasse42ParaClasseAmortizacoes.ContainsKey(desc))
                        {
                            var classAmort = dcClasse42ParaClasseAmortizacoes[desc];
                            amortCC.Cl6 = classAmort.Classe6;
                            amortCC.Cl42 = classAmort.Classe42.Replace(".", "");
                            amortCC.Cl48 = classAmort.Classe48;
                        }

                        Dradetix.Models.CInventario cinv = new Dradetix.Models.CInventario();
                        Dradetix.Models.CInventarioAquisicao cinvAs = new Dradetix.Models.CInventarioAquisicao();
                        cinv.Pk_Inventario = IdInv;
                        cinv.Fk_ClassificacaoInventario = Classificacao;
                        cinvAs.Valor = amortCC.Valor;
                        cinvAs.Fk_CodAquisicao = 0;
                        cinv.Data = dtAquisicao;
                        // A missing total-amortization date comes back as DateTime.MinValue and is
                        // stored as null.
                        DateTime? dataAmortizFinal =
                            r.Try (I_Inventario.Columns.DataAmortizTotal, DateTime.MinValue);
                        if (dataAmortizFinal == default(DateTime))
                            dataAmortizFinal = null;
                        cinv.DataAmortizTotal = dataAmortizFinal;
                        // Assets without amortization parameters stop here and are not added to
                        // LstIdsSemAmort.
                        DTOAmortizacao dtoAmort = DicAmortizacoes.Try(cinv.Pk_Inventario);
                        if (dtoAmort != null)
                        {
                            List<CInventarioAlteracao> lstAlteracoes = lstAlteracao.FindAll(x => x.Fk_Inventario == cinv.Pk_Inventario);
                            if (lstAlteracoes != null)
                            {
                                CInventarioAbate cinvAb = lstAbates.FirstOrDefault(x => x.Fk_Inventario == cinv.Pk_Inventario);
                                cinv.LstAlteracao = lstAlteracoes;
                                cinv.Aquisicao = cinvAs;
                                cinv.Abate = cinvAb;
                                // A recorded schedule is used when there is one. Otherwise the
                                // schedule is computed once per asset and cached in
                                // dcIdInvAmortizacao, so further cost-centre rows of the same
                                // asset reuse it.
                                if (dcIdInvAmortizacaoGravada.ContainsKey(cinv.Pk_Inventario))
                                    cinv.LstAmortizacao = dcIdInvAmortizacaoGravada[cinv.Pk_Inventario];
                                else if (!dcIdInvAmortizacao.ContainsKey(cinv.Pk_Inventario))
                                {
                                    // Fills cinv.LstAmortizacao from the parameters, alteration
                                    // codes, write-off and acquisition data, with DateTime.Today
                                    // as the last argument.
                                    cinv.ProcessaAmortizacaoAnualComMensal(dtoAmort, dcCodigoAlteracao, dcCodigoAbate, dcCodigoAquisicao,
                                        lstAlteracoes, cinvAb, cinvAs, DateTime.Today);
                                    dcIdInvAmortizacao.Add(cinv.Pk_Inventario, cinv.LstAmortizacao);
                                }
                                else
                                    cinv.LstAmortizacao = dcIdInvAmortizacao[cinv.Pk_Inventario];

                                if (cinv.LstAmortizacao != null)
                                {
                                    // A schedule with a single entry and a zero useful life counts
                                    // as no amortization.
                                    if (cinv.LstAmortizacao.Count == 1 && dtoAmort.Vida == 0)
                                    {
                                        LstIdsSemAmort.Add(cinv.Pk_Inventario);
                                        continue;
                                    }

                                    amortCC.AmAnoAnt = 0;
                                    amortCC.AmMesCorr = 0;

                                    // Takes the last entry dated December of the previous year,
                                    // scaled to this cost centre's share and rounded to 6
                                    // decimals. For example, 120.00 at 0.25 gives 30.000000, and
                                    // without such an entry AmAnoAnt stays 0.
                                    var lastAmortAnoAnt = cinv.LstAmortizacao.FindAll(x =>
                                        x.Data.Year == (Ano - 1) && x.Data.Month == 12).LastOrDefault();
                                    if (lastAmortAnoAnt != null)
                                    {
                                        decimal amortCalc = (decimal)lastAmortAnoAnt.ValorAmortizacao * perc;
                                        amortCC.AmAnoAnt = (double)Math.Round(amortCalc, 6);
                                    }

                                    // Sums this year's entries up to the previous month. For
                                    // example, Mes 4 adds the January to March entries, so three
                                    // entries of 10.00 at 0.25 give 7.500000. In January nothing
                                    // comes before, so the value is 0.
                                    if (Mes > 1)
                                    {
                                        int MesAnterior = Mes - 1;
                                        decimal TotalAteMesAnterior = cinv.LstAmortizacao.FindAll(x =>
                                                x.Data.Year == Ano && !(x.Data.Month > MesAnterior))
                                            .Sum(x => (decimal)x.ValorAmortizacao);
                                        amortCC.AmMesAnt = (double)Math.Round(TotalAteMesAnterior * perc, 6);
                                    }
                                    else
                                        amortCC.AmMesAnt = 0;

                                    // The month's own amount is the last entry dated in that
                                    // month. With none, the asset is listed as without
                                    // amortization and the row is not returned, even though
                                    // AmAnoAnt and AmMesAnt were already set.
                                    var lastAmort = cinv.LstAmortizacao.FindAll(x =>
                                        x.Data.Year == Ano && x.Data.Month == Mes).LastOrDefault();
                                    if (lastAmort == null)
                                    {
                                        LstIdsSemAmort.Add(cinv.Pk_Inventario);
                                        continue;
                                    }

                                    // Uses the same 6-decimal rounding as the other two amounts.
                                    amortCC.AmMesCorr = (double)Math.Round((decimal)lastAmort.ValorAmortizacao * perc, 6);
                                    amortCC.Ano = Ano;
                                    amortCC.Mes = Mes;
                                    amortCC.Perc = Math.Round(amortCC.Perc, 6);
                                    LstAmortizacoes.Add(amortCC);
                                    Tuple<int> chaveInv = new Tuple<int>(amortCC.IdInv);
                                    if (!dcAmortizacoesSomaDB.ContainsKey(chaveInv))
                                    {
                                        dcAmortizacoesSomaDB.Add(chaveInv, new List<AmortCentroCustosSimplificado>());
                                    }

                                    dcAmortizacoesSomaDB[chaveInv].Add(amortCC);
                                }
                            }
                        }
                    }
                }
            }

            // For each asset, the 6-decimal shares of all its cost centres are summed and rounded
            // to 2 decimals. The TrataCasasDecimais methods get these totals. For example, three
            // centres at 33.333333% of 10.00 give 3.333333 each, and the rounded total is 10.00.
            // The rows in lstAmortInv are the same objects held in LstAmortizacoes.
            foreach (Tuple<int> chaveInv in dcAmortizacoesSomaDB.Keys)
            {
                List<AmortCentroCustosSimplificado> lstAmortInv = dcAmortizacoesSomaDB[chaveInv];
                decimal totalmescorr = Utils.Arrendonda2casas(lstAmortInv.Sum(x => (decimal)x.AmMesCorr));
                decimal totalanoant = Utils.Arrendonda2casas(lstAmortInv.Sum(x => (decimal)x.AmAnoAnt));
                decimal totalmesant = Utils.Arrendonda2casas(lstAmortInv.Sum(x => (decimal)x.AmMesAnt));

                // Each of the three amounts is adjusted per asset against its own rounded total.
                TrataCasasDecimaisMesCorrente(ref lstAmortInv, totalmescorr);
                TrataCasasDecimaisAnoAnterior(ref lstAmortInv, totalanoant);
                TrataCasasDecimaisMesAnterior(ref lstAmortInv, totalmesant);
            }

            // Rows come back in the order of the input table.
            return LstAmortizacoes;
        }

        /// <summary>
        /// Builds opening balances for academic year 2016. For each asset acquired by the end of
        /// 2015 with a mapped classification and amortization parameters, it gives the acquisition
        /// value and the amortization accumulated up to that date.
        /// </summary>
        public List<CSaldosIniciais> DevValoresAmortizacoesSaldosIniciais()
        {
            // The year and cut-off are fixed. Setting the cut-off at 23:59:59 keeps assets dated
            // at any time on 31 December 2015.
            int AnoLetivo = 2016;
            List<CSaldosIniciais> lstSaldosIniciais = new List<CSaldosIniciais>();
            DateTime DataCorte = new DateTime(2015, 12, 31, 23, 59, 59);
            // Reads assets inner-joined with their acquisitions, exposing the acquisition value as
            // column "Valor". An asset with several acquisition rows yields several rows here.
            DataTable dtInventario = DB.Select(I_Inventario.Columns.Pk_Inventario, I_Inventario.Columns.Data,
                    I_Inventario.Columns.Fk_ClassificacaoInventario, I_Inventario.Columns.ClassificacaoPatrimonial,
                    I_InventarioAquisicao.ValorColumn.QualifiedName + " AS Valor", I_Inventario.DataAmortizTotalColumn.QualifiedName)
                .From(I_Inventario.Schema)
                .InnerJoin(I_InventarioAquisicao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                .Where(I_Inventario.Columns.ClassificacaoPatrimonial).IsNotEqualTo("")
                .And(I_Inventario.Columns.Data).IsLessThanOrEqualTo(DataCorte)
                .ExecuteDataSet().Tables[0];

            Dictionary<string, ClasseAmortizacoes> dcClasse42ParaClasseAmortizacoes =
                DevDcClasse42ParaClasseAmortizacoes(AnoLetivo, false);
            InventarioService InventServ = new InventarioService();
            InvService InvServ = new InvService();
            MapasService MapasServ = new MapasService();
            List<Models.CInventarioAlteracao> lstAlteracao =
                MapasServ.DevListaAlteracoes(0, DataCorte);
            // Unlike the monthly method, this one loads the amortization parameters itself instead
            // of taking them from the caller.
            Dictionary<int, DTOAmortizacao> dcAmortData = InvServ.DevDcAmortizacoes();
            Dictionary<int, string> dcCodigoAquisicao = InventServ.DevDcCodigoAquisicao();
            Dictionary<int, string> dcCodigoAbate = InventServ.DevDcCodigoAbate();
            Dictionary<int, string> dcCodigoAtividade = InventServ.DevDcCodigoAtividade();
            Dictionary<int, string> dcCodigoAlteracao = InventServ.DevDcCodigoAlteracao();
            List<CInventarioAbate> lstAbates = MapasServ.DevListaAbates(DataCorte);
            double val = 0;
            // Recorded schedules for every year up to 2015, which take precedence over computed
            // ones below.
            Dictionary<int, List<CAmortizacaoInventario>> dcIdInvAmortizacaoGravada =
                InvServ.GetDicIdInvAmortizacaoGravada(0, DataCorte.Year);
            foreach (DataRow r in dtInventario.Rows)
            {
                {
                    CSaldosIniciais csi = new CSaldosIniciais();

                    string desc = r.Try(I_Inventario.Columns.ClassificacaoPatrimonial, "");
                    if (desc != "")
                    {
                        csi.DescricaoConta = desc;
                        csi.Valor = r.Try("Valor", val);
                        csi.AnoEconomico = AnoLetivo;
                        int IdInv = r.Try(I_Inventario.Columns.Pk_Inventario, 0);
                        csi.IdInventario = IdInv;
                        DateTime dtAquisicao = r.Try(I_Inventario.Columns.Data, new DateTime(1900, 01, 01));
                        int Classificacao = r.Try(I_Inventario.Columns.Fk_ClassificacaoInventario, 0);
                        if (desc.IndexOf(" ") >= 0)
                        {
                            desc = desc.Remove(desc.IndexOf(" "));
                            desc = desc.Replace(".", "");
                        }

                        // Here an unmapped classification drops the asset. CodigoConta keeps the
                        // class 42 code with its dots, unlike Cl42 in the monthly method.
                        if (dcClasse42ParaClasseAmortizacoes.ContainsKey(desc))
                        {
                            var classAmort = dcClasse42ParaClasseAmortizacoes[desc];
                            csi.Classe6 = classAmort.Classe6;
                            csi.CodigoConta = classAmort.Classe42;
                            csi.Classe48 = classAmort.Classe48;

                            Dradetix.Models.CInventario cinv = new Dradetix.Models.CInventario();
                            Dradetix.Models.CInventarioAquisicao cinvAs = new Dradetix.Models.CInventarioAquisicao();
                            cinv.Pk_Inventario = IdInv;
                            cinv.Fk_ClassificacaoInventario = Classificacao;
                            cinvAs.Valor = csi.Valor;
                            cinv.Data = dtAquisicao;
                            DateTime? dataAmortizFinal =
                                r.Try (I_Inventario.Columns.DataAmortizTotal, DateTime.MinValue);
                            if (dataAmortizFinal == default(DateTime))
                                dataAmortizFinal = null;
                            cinv.DataAmortizTotal = dataAmortizFinal;
                            DTOAmortizacao dtoAmort = dcAmortData.Try(cinv.Pk_Inventario);
                            if (dtoAmort != null)
                            {
                                List<CInventarioAlteracao> lstAlteracoes = lstAlteracao.FindAll(x => x.Fk_Inventario == cinv.Pk_Inventario);
                                if (lstAlteracoes != null)
                                {
                                    CInventarioAbate cinvAb =
                                        lstAbates.FirstOrDefault(x => x.Fk_Inventario == cinv.Pk_Inventario);
                                    // Assets with a write-off dated after the cut-off and a
                                    // positive write-off code are left out of the balances.
                                    if (cinvAb != null && Utils.ToDate(cinvAb.Data) > DataCorte && cinvAb.Fk_CodAbate > 0)
                                    {
                                        continue;
                                    }
                                    
                                    // No cache is kept here, so a schedule that was not recorded
                                    // is computed again for each row.
                                    if(dcIdInvAmortizacaoGravada.ContainsKey(cinv.Pk_Inventario))
                                        cinv.LstAmortizacao = dcIdInvAmortizacaoGravada[cinv.Pk_Inventario];
                                    else
                                        cinv.ProcessaAmortizacaoAnualComMensal(dtoAmort, dcCodigoAlteracao, dcCodigoAbate, dcCodigoAquisicao,
                                            lstAlteracoes, cinvAb, cinvAs, DateTime.Today);
                                    if (cinv.LstAmortizacao != null)
                                    {
                                        csi.ValorAmortizacao = 0;
                                        // Accumulated amortization is the sum of every schedule
                                        // entry dated up to the cut-off, across all years. For
                                        // example, entries of 50.00 in 2014 and 2015 and 20.00 in
                                        // 2016 give 100.00.
                                        List<CAmortizacaoInventario>
                                            lstAmort = cinv.LstAmortizacao.FindAll(x => Utils.ToDate(x.Data) <= DataCorte);
                                        csi.ValorAmortizacao = lstAmort.Sum(x => x.ValorAmortizacao);
                                        lstSaldosIniciais.Add(csi);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Assets dropped above simply do not appear, and unlike the monthly method no list of
            // skipped ids is returned.
            return lstSaldosIniciais;
        }

        #endregion
    }
}
