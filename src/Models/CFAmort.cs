using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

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
            var wb = new HSSFWorkbook();
            ISheet folha = wb.CreateSheet("Ficha de Amortizações");
            string[] titulos = { "Cód. Atividade", "Classe", "Tipo", "Bem", "Nº Inventário", "Descrição", "Data Facto Patrimonial", "Tipo Aquisição",
                "Valor Aquisição", "Tipo Variação", "Valor Variação", "Valor Patrimonial Atualizado", "Vida Esperada", "Amort. Anos Anteriores",
                "Taxa", "Amort. do Ano", "Amort. Acumuladas", "Valor Patrimonial Líquido", "Cl. Patrimonial", "Conta SNC" };
            IRow cab = folha.CreateRow(0);
            for (int i = 0; i < titulos.Length; i++)
                cab.CreateCell(i).SetCellValue(titulos[i]);
            int n = 1;
            foreach (var f in Lista ?? new List<CFAmort>())
            {
                IRow r = folha.CreateRow(n++);
                object[] valores = { f.CodActividade, f.Classe, f.TipoBem, f.Bem, f.NumInventario, f.Descricao, f.DataFatoPatrimonial.ToString("dd-MM-yyyy"),
                    f.TipoAquisicao, f.ValorAquisicao, f.TipoVariacao, f.ValorVariacao, f.ValorActualizado, f.VidaEsperada, f.AmortAnosAnteriores,
                    f.AmortTaxas, f.AmortDoAno, f.AmortAcumulados, f.ValorLiquido, f.ContaPat, f.ContaSNC };
                for (int i = 0; i < valores.Length; i++)
                {
                    if (valores[i] is double || valores[i] is int)
                        r.CreateCell(i).SetCellValue(Math.Round(Convert.ToDouble(valores[i]), 2));
                    else
                        r.CreateCell(i).SetCellValue((string)valores[i] ?? "");
                }
            }
            using (var ms = new MemoryStream())
            {
                wb.Write(ms);
                return ms.ToArray();
            }
        }
    }
}
