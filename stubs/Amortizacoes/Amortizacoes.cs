// Stands in for the maker's depreciation library (Amortizacoes): from 2016 on, the schedule of an
// asset month by month (straight line over the remaining useful life), with value changes, a
// disposal and a full write-down. CInventario hands it the values carried over from the yearly
// schedule before 2016.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Amortizacoes
{
    /// <summary>One line of a schedule.</summary>
    public class Amortizacao
    {
        public DateTime Data { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorLiquido { get; set; }
        public decimal Taxa { get; set; }
        public int VidaUtil { get; set; }
        public string CodTipo { get; set; }
        public string Tipo { get; set; }
        public decimal ValorAmortizacao { get; set; }
        public decimal ValorVariacao { get; set; }
        public string Descricao { get; set; }
        public string TipoVisivel { get; set; }
        /// <summary>Months of useful life left after this line.</summary>
        public int MesesRestantes { get; set; }

        public Amortizacao()
        {
            CodTipo = "";
            Tipo = "";
            Descricao = "";
            TipoVisivel = "";
        }

        public Amortizacao(DateTime data, decimal valorBruto, decimal valorLiquido, decimal taxa, int vidaUtil, string codTipo, string tipo,
            decimal valorAmortizacao, decimal valorVariacao, string tipoVisivel, string descricao, int mesesRestantes)
        {
            Data = data;
            ValorBruto = valorBruto;
            ValorLiquido = valorLiquido;
            Taxa = taxa;
            VidaUtil = vidaUtil;
            CodTipo = codTipo ?? "";
            Tipo = tipo ?? "";
            ValorAmortizacao = valorAmortizacao;
            ValorVariacao = valorVariacao;
            TipoVisivel = tipoVisivel != "" ? tipoVisivel ?? "" : descricao ?? "";
            Descricao = descricao ?? "";
            MesesRestantes = mesesRestantes;
        }
    }

    /// <summary>An asset as the schedule starts from it.</summary>
    public class Inventario
    {
        public DateTime Data { get; set; }
        public DateTime DataAquisicao { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorLiquido { get; set; }
        public decimal Taxa { get; set; }
        public int VidaUtil { get; set; }
        public string CodigoTipoAq { get; set; }
        public DateTime? DataAmortizTotal { get; set; }
        public Abate Abate { get; set; }
        public List<Alteracao> LstAlteracao { get; set; }

        public Inventario()
        {
            CodigoTipoAq = "";
            LstAlteracao = new List<Alteracao>();
        }
    }

    public class Abate
    {
        public string CodTipoAbate { get; set; }
        public DateTime Data { get; set; }
        public string Tipo { get; set; }
        public decimal ValorAbate { get; set; }
    }

    public class Alteracao
    {
        public string CodTipoAlt { get; set; }
        public DateTime Data { get; set; }
        public decimal Taxa { get; set; }
        public decimal Valor { get; set; }
        public int VidaUtil { get; set; }
        public bool Diminuicao { get; set; }
    }
}

namespace Amortizacoes.Services
{
    public class AmortizacaoService
    {
        /// <summary>
        /// The schedule up to the end of DataFinal's month: an opening line on Inv.Data, then one line
        /// on the last day of each month from Inv.Data's month, each charging the net value over the
        /// months of life left (the last month takes the rest). A value change adds (or, Diminuicao,
        /// takes) its value to the gross and net values and its useful life to the months left; from
        /// the full write-down date nothing is left to charge; the disposal ends the charges the month
        /// before it and adds its line.
        /// </summary>
        public List<Amortizacao> ProcessaAmortizacao(Inventario Inv, DateTime DataFinal)
        {
            var res = new List<Amortizacao>();
            decimal bruto = Inv.ValorBruto, liquido = Inv.ValorLiquido, taxa = Inv.Taxa;
            int meses = Math.Max(0, Inv.VidaUtil) * 12;
            if (meses == 0 && taxa > 0)
                meses = (int)Math.Round(1200m / taxa);
            res.Add(new Amortizacao(Inv.Data, bruto, liquido, taxa, meses / 12, Inv.CodigoTipoAq, "Aquisicao", 0, bruto, "Aquisição", "", meses));

            var alteracoes = Inv.LstAlteracao.Where(a => a.Data >= Inv.Data.Date).OrderBy(a => a.Data).ToList();
            DateTime fim = new DateTime(DataFinal.Year, DataFinal.Month, DateTime.DaysInMonth(DataFinal.Year, DataFinal.Month));
            DateTime? abate = Inv.Abate != null && Inv.Abate.Data != DateTime.MinValue ? Inv.Abate.Data.Date : (DateTime?)null;
            bool totalFeita = false;
            for (DateTime mes = new DateTime(Inv.Data.Year, Inv.Data.Month, 1); mes <= fim; mes = mes.AddMonths(1))
            {
                DateTime fimMes = mes.AddMonths(1).AddDays(-1);
                if (abate.HasValue && abate.Value < mes)
                    break;
                foreach (var a in alteracoes.Where(a => a.Data <= fimMes && a.Data >= mes).ToList())
                {
                    decimal v = Math.Abs(a.Valor) * (a.Diminuicao ? -1 : 1);
                    bruto += v;
                    liquido = Math.Max(0, liquido + v);
                    meses = Math.Max(0, meses + (a.Diminuicao ? -1 : 1) * a.VidaUtil * 12);
                    if (meses == 0 && liquido > 0)
                        meses = Math.Max(1, a.VidaUtil * 12);
                    if (a.Taxa > 0) taxa = a.Taxa;
                    res.Add(new Amortizacao(a.Data, bruto, liquido, taxa, meses / 12, a.CodTipoAlt, "Alteracao", 0, v, "Alteração", "", meses));
                    alteracoes.Remove(a);
                }
                if (abate.HasValue && abate.Value <= fimMes)
                    break;
                if (!totalFeita && Inv.DataAmortizTotal.HasValue && Inv.DataAmortizTotal.Value.Date <= fimMes)
                {
                    res.Add(new Amortizacao(Inv.DataAmortizTotal.Value.Date, bruto, 0, 100, 0, "", "AmortizacaoTotal", liquido, bruto, "", "Amort. valor total", 0));
                    liquido = 0;
                    meses = 0;
                    totalFeita = true;
                    continue;
                }
                if (meses <= 0 || liquido <= 0)
                    continue;
                decimal valor = meses == 1 ? liquido : Math.Min(liquido, Math.Round(liquido / meses, 2, MidpointRounding.AwayFromZero));
                liquido -= valor;
                meses--;
                res.Add(new Amortizacao(fimMes, bruto, liquido, taxa, (meses + 11) / 12, "", "Normal", valor, 0, "", "", meses));
            }
            if (abate.HasValue && abate.Value <= fim)
                res.Add(CreateLinhaAbate(new Amortizacao(), res.Last(), abate.Value, Inv.Abate.CodTipoAbate, Inv.Abate.ValorAbate));
            return res;
        }

        /// <summary>The disposal line after Ultima: its gross and net values and rate, nothing charged.</summary>
        public Amortizacao CreateLinhaAbate(Amortizacao Linha, Amortizacao Ultima, DateTime Data, string CodigoAbate)
        {
            return CreateLinhaAbate(Linha, Ultima, Data, CodigoAbate, 0);
        }

        private static Amortizacao CreateLinhaAbate(Amortizacao Linha, Amortizacao Ultima, DateTime Data, string CodigoAbate, decimal Receita)
        {
            Linha.Data = Data;
            Linha.ValorBruto = Ultima.ValorBruto;
            Linha.ValorLiquido = Ultima.ValorLiquido;
            Linha.Taxa = Ultima.Taxa;
            Linha.VidaUtil = 0;
            Linha.CodTipo = CodigoAbate ?? "";
            Linha.Tipo = "Abate";
            Linha.TipoVisivel = "Abate";
            Linha.ValorAmortizacao = 0;
            Linha.ValorVariacao = Receita;
            return Linha;
        }
    }
}
