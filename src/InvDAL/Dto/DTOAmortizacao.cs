using System;

namespace InvDAL.Dto
{
    /// <summary>
    /// How an asset is depreciated: from its acquisition date, over Vida years at Taxa % a year
    /// (InvService.DevDcAmortizacoes).
    /// </summary>
    public class DTOAmortizacao
    {
        public int Pk_amortizacao { get; set; }
        public int IdInventario { get; set; }
        public DateTime Data { get; set; }
        public int Vida { get; set; }
        public double Taxa { get; set; }
        public double ValorBruto { get; set; }
        public int Fk_CodigoAquisicao { get; set; }
        public string Tipo { get; set; }
    }
}
