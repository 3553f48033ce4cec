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
    }
}
