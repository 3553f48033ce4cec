using System;
using System.Collections.Generic;
using System.Linq;
using Dradetix.Services;

namespace Dradetix.Models
{
    /// <summary>
    /// One asset's line of the map of inventoried assets (F4) for a year: its worth at the start of
    /// the year (gross and net), what the year added (acquisition, revaluations and other increases,
    /// major repairs) and took away (the year's depreciation, the net value and the accumulated
    /// depreciation of a disposal, decreases in value), and its worth at the end with the change.
    /// </summary>
    public class CFBensInv
    {
        public string Classe { get; set; }
        public string TipoBem { get; set; }
        public string Bem { get; set; }
        public string Descricao { get; set; }
        public int NumInventario { get; set; }
        public double PatrimonioInicialBruto { get; set; }
        public double PatrimonioInicialLiquido { get; set; }
        public double AcresAquisicoes { get; set; }
        public double AcresReavalicoes { get; set; }
        public double AcresGrandesReparacoes { get; set; }
        public double AcresTotal { get; set; }
        public double DiminAmortExercicio { get; set; }
        public double DiminAmortAcumul { get; set; }
        public double DiminAbates { get; set; }
        public double DiminDesvalorizacoes { get; set; }
        public double DiminTotal { get; set; }
        public double PatriFinalBruto { get; set; }
        public double PatriFinalLiquido { get; set; }
        public double VarPatriFinalBruto { get; set; }
        public double VarPatriLiquido { get; set; }

        /// <summary>The lines as one .xls sheet: a header row, then one row per asset, amounts as numbers.</summary>
        public static byte[] CriarExcel(List<CFBensInv> Lista)
        {
            string[] titulos = { "Classe", "Tipo", "Bem", "Designação", "Nº Inventário", "Património Inicial Bruto", "Património Inicial Líquido",
                "Acrésc. Aquisições", "Acrésc. Reavaliações/Outras Alterações", "Acrésc. Grandes Reparações", "Acrésc. Total",
                "Dimin. Amort. do Exercício", "Dimin. Amort. Acumuladas", "Dimin. Abates", "Dimin. Desvalorizações", "Dimin. Total",
                "Património Final Bruto", "Património Final Líquido", "Variação Patrimonial Bruto", "Variação Patrimonial Líquido" };
            return Utils.CriaFolhaExcel("Mapa de Bens Inventariados", titulos, (Lista ?? new List<CFBensInv>()).Select(b => new object[] {
                b.Classe ?? "", b.TipoBem ?? "", b.Bem ?? "", b.Descricao ?? "", b.NumInventario }.Concat(new[] { b.PatrimonioInicialBruto,
                b.PatrimonioInicialLiquido, b.AcresAquisicoes, b.AcresReavalicoes, b.AcresGrandesReparacoes, b.AcresTotal, b.DiminAmortExercicio,
                b.DiminAmortAcumul, b.DiminAbates, b.DiminDesvalorizacoes, b.DiminTotal, b.PatriFinalBruto, b.PatriFinalLiquido, b.VarPatriFinalBruto,
                b.VarPatriLiquido }.Select(v => (object)Math.Round(v, 2))).ToArray()));
        }
    }
}
