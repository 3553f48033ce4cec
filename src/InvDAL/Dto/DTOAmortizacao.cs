using System;

namespace InvDAL.Dto
{
    /// <summary>
    /// An asset's depreciation settings as the schedule reads them: useful life in years (Vida),
    /// yearly rate in percent of the gross value (Taxa), the acquisition date and code, and the key
    /// of the settings record (Pk_amortizacao, 0 when the asset has none saved).
    /// </summary>
    public class DTOAmortizacao
    {
        public int Pk_amortizacao { get; set; }
        public int IdInventario { get; set; }
        public int Vida { get; set; }
        public double Taxa { get; set; }
        public DateTime Data { get; set; }
        public int Fk_CodigoAquisicao { get; set; }
        public string Tipo { get; set; }
        public double ValorBruto { get; set; }

        public DTOAmortizacao() { }

        /// <summary>
        /// Settings given in full; the asset sheets pass zeros (and 1 January 1900) for an asset
        /// that has none. Of the ints after the life and after the rate nothing is read, so they
        /// are not kept.
        /// </summary>
        public DTOAmortizacao(int Pk_amortizacao, int IdInventario, int Fk_CodigoAquisicao, DateTime Data, string Tipo, int Vida, int naoUsado1,
            double Taxa, int naoUsado2, int naoUsado3)
        {
            this.Pk_amortizacao = Pk_amortizacao;
            this.IdInventario = IdInventario;
            this.Fk_CodigoAquisicao = Fk_CodigoAquisicao;
            this.Data = Data;
            this.Tipo = Tipo;
            this.Vida = Vida;
            this.Taxa = Taxa;
        }
    }
}
