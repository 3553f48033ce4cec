// Stands in for the maker's Amortizacoes library (class Amortizacoes.Services.AmortizacaoService):
// the straight-line depreciation schedule from 2016 on, month by month, worked out from
// CInventario's own yearly schedule (before 2016) and its callers, not from the library.
//  - The first row is the opening one, at the start date, with no charge.
//  - Each month from the start month to the month of the final date gets a row on its last day
//    charging ValorBruto x Taxa / 100 / 12 (rounded to cents); the month the asset starts in counts
//    in full. The last month of the life, or a charge larger than the net value, takes what is left,
//    so the net value stops at 0 exactly; after that no more rows.
//  - A value change re-bases the asset as CInventario does before 2016: the new gross value is the
//    net value plus the change (minus it for a decrease), spread over the months of life left (the
//    change's month included) plus the change's own years (taken off for a decrease). The change's
//    row comes before its month's charge, and the rows after it carry its code.
//  - The full write-down (DataAmortizTotal) writes off the whole net value on that date; the
//    month-end rows after it are not made.
//  - The disposal month is not charged; the disposal row repeats the last row's values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Amortizacoes.Services
{
    public class AmortizacaoService
    {
        /// <summary>
        /// Fills linha as the disposal row on data: the gross and net values, rate and life of anterior,
        /// no charge. linha keeps its own CodTipo and ValorVariacao (the disposal's code and revenue).
        /// </summary>
        public Amortizacao CreateLinhaAbate(Amortizacao linha, Amortizacao anterior, DateTime data, string descricaoCodigo)
        {
            linha.Data = data;
            linha.ValorBruto = anterior.ValorBruto;
            linha.ValorLiquido = anterior.ValorLiquido;
            linha.Taxa = anterior.Taxa;
            linha.VidaUtil = anterior.VidaUtil;
            linha.MesesRestantes = anterior.MesesRestantes;
            linha.ValorAmortizacao = 0;
            linha.Tipo = "Abate";
            linha.TipoVisivel = "Abate";
            linha.Descricao = descricaoCodigo ?? "";
            if (linha.CodTipo == null) linha.CodTipo = "";
            return linha;
        }

        /// <summary>The schedule of inv from inv.Data up to the month of dataFinal (see the top of the file).</summary>
        public List<Amortizacao> ProcessaAmortizacao(Inventario inv, DateTime dataFinal)
        {
            var lst = new List<Amortizacao>();
            DateTime inicio = inv.Data.Date;
            decimal bruto = inv.ValorBruto, liquido = inv.ValorLiquido, taxa = inv.Taxa, variacao = inv.ValorBruto;
            // Months of life left, the current one included; -1 when only the rate bounds the schedule.
            int meses = inv.VidaUtil > 0 ? inv.VidaUtil * 12 : -1;
            string cod = inv.CodigoTipoAq ?? "";
            bool temAbate = inv.Abate != null && !string.IsNullOrEmpty(inv.Abate.CodTipoAbate);
            DateTime? dataTotal = inv.DataAmortizTotal.HasValue && inv.DataAmortizTotal.Value.Date >= inicio ? inv.DataAmortizTotal.Value.Date : (DateTime?)null;

            lst.Add(new Amortizacao(inicio, bruto, liquido, taxa, inv.VidaUtil, cod, "Normal", 0, variacao, "",
                inicio == inv.DataAquisicao.Date ? "Aquisição" : "", meses));
            // A disposal before the start was already part of the schedule carried over.
            if (temAbate && inv.Abate.Data.Date < inicio)
                return lst;

            var alts = (inv.LstAlteracao ?? new List<Alteracao>())
                .Where(a => a.Data.Date >= inicio && (!dataTotal.HasValue || a.Data.Date < dataTotal.Value) && (!temAbate || a.Data.Date < inv.Abate.Data.Date))
                .OrderBy(a => a.Data).ToList();
            int ia = 0;
            DateTime mes = new DateTime(inicio.Year, inicio.Month, 1);
            DateTime limite = new DateTime(dataFinal.Year, dataFinal.Month, 1);
            for (; mes <= limite; mes = mes.AddMonths(1))
            {
                DateTime fimMes = mes.AddMonths(1).AddDays(-1);
                while (ia < alts.Count && alts[ia].Data.Date <= fimMes)
                {
                    var a = alts[ia++];
                    bruto = Arredonda(a.Diminuicao ? liquido - a.Valor : liquido + a.Valor);
                    liquido = bruto;
                    meses = Math.Max(0, Math.Max(meses, 0) + (a.Diminuicao ? -1 : 1) * a.VidaUtil * 12);
                    taxa = meses > 0 ? 1200m / meses : 0;
                    cod = a.CodTipoAlt ?? "";
                    variacao = a.Valor;
                    lst.Add(new Amortizacao(a.Data.Date, bruto, liquido, taxa, Anos(meses), cod, "Alteracao", 0, variacao, "", "Alteração", meses));
                }
                if (dataTotal.HasValue && dataTotal.Value < fimMes)
                {
                    lst.Add(new Amortizacao(dataTotal.Value, bruto, 0, 100, 0, cod, "Normal", liquido, inv.ValorBruto, "", "Amort. valor total", 0));
                    liquido = 0;
                    meses = 0;
                    dataTotal = null;
                }
                if (temAbate && inv.Abate.Data.Date <= fimMes)
                    break;
                if (taxa > 0 && liquido > 0 && meses != 0)
                {
                    int antes = meses;
                    decimal valor = Arredonda(bruto * taxa / 1200m);
                    if (meses == 1 || valor > liquido) valor = liquido;
                    liquido -= valor;
                    if (meses > 0) meses--;
                    lst.Add(new Amortizacao(fimMes, bruto, liquido, taxa, Anos(antes), cod, "Normal", valor, variacao, "", "", meses));
                }
                else if (ia >= alts.Count && !dataTotal.HasValue && !temAbate)
                    break;
            }
            if (dataTotal.HasValue && dataTotal.Value <= dataFinal.Date)
                lst.Add(new Amortizacao(dataTotal.Value, bruto, 0, 100, 0, cod, "Normal", liquido, inv.ValorBruto, "", "Amort. valor total", 0));
            if (temAbate)
                lst.Add(CreateLinhaAbate(new Amortizacao { CodTipo = inv.Abate.CodTipoAbate, ValorVariacao = inv.Abate.ValorAbate }, lst.Last(), inv.Abate.Data.Date, ""));
            return lst;
        }

        private static decimal Arredonda(decimal v)
        {
            return Math.Round(v, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>Whole years of life left for that many months (a started year counts).</summary>
        private static int Anos(int meses)
        {
            return meses <= 0 ? 0 : (meses + 11) / 12;
        }
    }
}
