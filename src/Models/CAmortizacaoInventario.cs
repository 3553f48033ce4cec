using System;

namespace Dradetix.Models
{
    /// <summary>
    /// One line of an asset's depreciation schedule, computed or saved. Pk_Amortizacao is the key
    /// of the saved line (0 for one not saved); Pk_AmortizacaoInventario the key of the asset's
    /// depreciation settings (useful life and rate) the line was made from. Gravar marks the lines
    /// the client changed and wants saved.
    /// </summary>
    public class CAmortizacaoInventario
    {
        public long Pk_Amortizacao { get; set; }
        public int Pk_AmortizacaoInventario { get; set; }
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
        public string TipoStr { get; set; }
        public string TipoInfo { get; set; }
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
        }

        /// <summary>
        /// A line of the Amortizacoes library as a schedule line of asset pkInv, made from its
        /// depreciation settings pkAmortizacaoInventario. The acquisition code comes with the line
        /// (CodTipo); fkCodAquisicao is the asset's acquisition code key, which the line does not keep.
        /// </summary>
        public static CAmortizacaoInventario ToCAmortizacao(Amortizacoes.Amortizacao am, int pkAmortizacaoInventario, int pkInv, int fkCodAquisicao)
        {
            return new CAmortizacaoInventario
            {
                Pk_AmortizacaoInventario = pkAmortizacaoInventario,
                Fk_Iventario = pkInv,
                Data = am.Data,
                AnosRestantes = am.VidaUtil,
                VidaUtil = am.VidaUtil,
                VidaUtilStr = am.VidaUtil.ToString(),
                CodigoAlteracao = am.CodTipo,
                CodigoAquisicao = am.CodTipo,
                DescricaoCodigo = am.Descricao,
                Taxa = (double)am.Taxa,
                TaxaStr = am.Taxa.ToString("0.00"),
                Tipo = am.TipoVisivel,
                TipoStr = am.TipoVisivel,
                TipoInfo = am.Tipo,
                ValorAmortizacao = (double)am.ValorAmortizacao,
                ValorBruto = (double)am.ValorBruto,
                ValorBrutoStr = am.ValorBruto.ToString("0.00"),
                ValorLiquido = (double)am.ValorLiquido,
                ValorVariacao = (double)am.ValorVariacao,
            };
        }
    }
}
