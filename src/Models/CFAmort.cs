using System;
using System.Collections.Generic;
using System.Linq;
using Dradetix.Services;

namespace Dradetix.Models
{
    /// <summary>
    /// One asset's line of the depreciation map (ficha de amortizações) for a year, or for a year up
    /// to a month: its classification, acquisition, value change, life, rate and depreciation.
    /// </summary>
    public class CFAmort
    {
        public string CodActividade { get; set; }
        public string Classe { get; set; }
        public string TipoBem { get; set; }
        public string Bem { get; set; }
        public int NumInventario { get; set; }
        public string Descricao { get; set; }
        public DateTime DataFatoPatrimonial { get; set; }
        public string TipoAquisicao { get; set; }
        public double ValorAquisicao { get; set; }
        public string TipoVariacao { get; set; }
        public double ValorVariacao { get; set; }
        public double ValorActualizado { get; set; }
        public int VidaEsperada { get; set; }
        public double AmortAnosAnteriores { get; set; }
        public double AmortTaxas { get; set; }
        /// <summary>The year's depreciation up to the map's month.</summary>
        public double AmortDoAno { get; set; }
        public double AmortAcumulados { get; set; }
        public double ValorLiquido { get; set; }
        public string ContaPat { get; set; }
        public string ContaSNC { get; set; }

        /// <summary>The lines as one .xls sheet: a header row, then one row per line, amounts as numbers.</summary>
        public static byte[] CriarExcel(List<CFAmort> Lista)
        {
            string[] titulos = { "Cód. Atividade", "Classe", "Tipo", "Bem", "Nº Inventário", "Descrição", "Data Facto Patrimonial", "Tipo Aquisição",
                "Valor Aquisição", "Tipo Variação", "Valor Variação", "Valor Patrimonial Atualizado", "Vida Esperada", "Amort. Anos Anteriores",
                "Taxa", "Amort. do Ano", "Amort. Acumuladas", "Valor Patrimonial Líquido", "Cl. Patrimonial", "Conta SNC" };
            return Utils.CriaFolhaExcel("Ficha de Amortizações", titulos, (Lista ?? new List<CFAmort>()).Select(f => new object[] {
                f.CodActividade ?? "", f.Classe ?? "", f.TipoBem ?? "", f.Bem ?? "", f.NumInventario, f.Descricao ?? "", f.DataFatoPatrimonial.ToString("dd-MM-yyyy"),
                f.TipoAquisicao ?? "", Math.Round(f.ValorAquisicao, 2), f.TipoVariacao ?? "", Math.Round(f.ValorVariacao, 2), Math.Round(f.ValorActualizado, 2),
                f.VidaEsperada, Math.Round(f.AmortAnosAnteriores, 2), Math.Round(f.AmortTaxas, 2), Math.Round(f.AmortDoAno, 2), Math.Round(f.AmortAcumulados, 2),
                Math.Round(f.ValorLiquido, 2), f.ContaPat ?? "", f.ContaSNC ?? "" }));
        }
    }
}
