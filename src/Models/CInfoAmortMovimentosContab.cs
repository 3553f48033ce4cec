/*
 * Holds one reported mismatch: the asset number, its patrimonial and SNC accounts, the two
 * compared depreciation amounts, a message, and the year and month; the constructor only copies
 * its arguments.
 */
namespace Dradetix.Models
{
    /// <summary>
    /// A difference between an asset's depreciation in the inventory and in the accounting for
    /// one month.
    /// </summary>
    public class CInfoAmortMovimentosContab
    {
        public int NumInv { get; set; }
        public string ContaPat { get; set; }
        public string ContaSNC { get; set; }
        public double AmortInventario { get; set; }
        public double AmortContabilidade { get; set; }
        public string Msg { get; set; }
        public int Ano { get; set; }
        public int Mes { get; set; }

        /// <summary>
        /// The fourth argument goes to AmortInventario and the fifth to AmortContabilidade, so
        /// swapping them reports the two amounts the other way round.
        /// </summary>
        public CInfoAmortMovimentosContab(int NumInv, string ContaPat, string ContaSNC, double amortInv, double amortContab, string Msg, int Ano, int Mes)
        {
            this.NumInv = NumInv;
            this.ContaPat = ContaPat;
            this.ContaSNC = ContaSNC;
            this.AmortInventario = amortInv;
            this.AmortContabilidade = amortContab;
            this.Msg = Msg;
            this.Ano = Ano;
            this.Mes = Mes;
        }
    }
}
