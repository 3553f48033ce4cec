using System;

namespace Dradetix.Models
{
    /// <summary>
    /// One line of an asset's depreciation schedule (computed, or saved in I_AmortizacaoInventario).
    /// </summary>
    public class CAmortizacaoInventario
    {
        public int Pk_AmortizacaoInventario { get; set; }
        public long Pk_Amortizacao { get; set; }
        public int Fk_Iventario { get; set; }
        public DateTime Data { get; set; }
        public double ValorAmortizacao { get; set; }
        public double ValorLiquido { get; set; }
        public double ValorBruto { get; set; }
        public double ValorVariacao { get; set; }
        public double Taxa { get; set; }
        public int VidaUtil { get; set; }
        public int AnosRestantes { get; set; }
        public string Tipo { get; set; }
        public string TipoInfo { get; set; }
        public string TipoStr { get; set; }
        public string CodigoAlteracao { get; set; }
        public string CodigoAquisicao { get; set; }
        public string DescricaoCodigo { get; set; }
        public string ValorBrutoStr { get; set; }
        public string TaxaStr { get; set; }
        public string VidaUtilStr { get; set; }
        public bool Gravar { get; set; }
        public bool AlteracaoManual { get; set; }

        public CAmortizacaoInventario()
        {
            Tipo = "";
            TipoInfo = "";
            TipoStr = "";
            CodigoAlteracao = "";
            CodigoAquisicao = "";
            DescricaoCodigo = "";
            ValorBrutoStr = "";
            TaxaStr = "";
            VidaUtilStr = "";
        }

        /// <summary>The line of the depreciation library as a schedule line of the asset.</summary>
        public static CAmortizacaoInventario ToCAmortizacao(Amortizacoes.Amortizacao Am, int PkAmortizacao, int PkInventario, int FkCodAquisicao)
        {
            return new CAmortizacaoInventario
            {
                Pk_AmortizacaoInventario = PkAmortizacao,
                Fk_Iventario = PkInventario,
                Data = Am.Data,
                ValorAmortizacao = (double)Am.ValorAmortizacao,
                ValorLiquido = (double)Am.ValorLiquido,
                ValorBruto = (double)Am.ValorBruto,
                ValorVariacao = (double)Am.ValorVariacao,
                Taxa = (double)Am.Taxa,
                VidaUtil = Am.VidaUtil,
                AnosRestantes = Am.VidaUtil,
                Tipo = Am.TipoVisivel,
                TipoInfo = Am.Tipo,
                TipoStr = Am.TipoVisivel,
                CodigoAlteracao = Am.CodTipo,
                DescricaoCodigo = Am.CodTipo,
                ValorBrutoStr = Am.ValorBruto.ToString("0.00"),
                TaxaStr = Am.Taxa.ToString("0.00"),
                VidaUtilStr = Am.VidaUtil.ToString()
            };
        }
    }
}
