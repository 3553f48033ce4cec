/*
 * Holds one row keyed by Pk_AbateBensValores and linked through Fk_AbateBens. It combines amounts
 * (ValorAq, ValorLiquido, AmortAnoAnterior, AmortMesAnterior, Percent), inventory, period and
 * school identifiers, classification codes and a five-level hierarchy of codes and names. The
 * class has no behaviour beyond its constructor, which gives the text fields empty defaults so
 * callers can read most of them without null checks.
 */
namespace Dradetix.Models
{
    public class CAbateBensCentroCustos
    {
        public int Pk_AbateBensValores { get; set; }
        public int Fk_AbateBens { get; set; }
        public double ValorAq { get; set; }
        public int IdInventario { get; set; }
        public string Classe6 { get; set; }
        public string Classe48 { get; set; }
        public string ClPatrimonial { get; set; }
        public string CentroCustos { get; set; }
        public double ValorLiquido { get; set; }
        /// <summary>
        /// Descricao is the one string the constructor leaves unset, so it reads null until
        /// assigned.
        /// </summary>
        public string Descricao { get; set; }
        public int NumInventario { get; set; }
        public double Percent { get; set; }
        public int Ano { get; set; }
        public int Mes { get; set; }
        public string CodAbate { get; set; }
        public string DescricaoCodAbate { get; set; }
        public double AmortAnoAnterior { get; set; }
        public double AmortMesAnterior { get; set; }
        /// <summary>
        /// CodNivel1 to CodNivel5 pair with Nivel1 to Nivel5 by number; unlike CAmortCentroCustos,
        /// this class has no method that sets the pairs together, so each must be assigned on its
        /// own.
        /// </summary>
        public string CodNivel1 { get; set; }
        public string CodNivel2 { get; set; }
        public string CodNivel3 { get; set; }
        public string CodNivel4 { get; set; }
        public string CodNivel5 { get; set; }
        public string ContaRefletida { get; set; }
        public string Nivel1 { get; set; }
        public string Nivel2 { get; set; }
        public string Nivel3 { get; set; }
        public string Nivel4 { get; set; }
        public string Nivel5 { get; set; }
        public int IdEscola { get; set; }
        public string TipoCusto { get; set; }
        public string TipoEnsino { get; set; }
        public string CodigoEscola { get; set; }
        public int NivelEnsino { get; set; }
        public string ContaSNC { get; set; }
        /// <summary>
        /// Every other string property starts as an empty string, and all numeric properties keep
        /// their default of zero, so Ano and Mes read 0 until assigned.
        /// </summary>
        public CAbateBensCentroCustos()
        {
            this.Classe6 = "";
            this.Classe48 = "";
            this.ClPatrimonial = "";
            this.CentroCustos = "";
            this.CodAbate = "";
            this.DescricaoCodAbate = "";
            this.CodNivel1 = "";
            this.CodNivel2 = "";
            this.CodNivel3 = "";
            this.CodNivel4 = "";
            this.CodNivel5 = "";
            this.ContaRefletida = "";
            this.Nivel1 = "";
            this.Nivel2 = "";
            this.Nivel3 = "";
            this.Nivel4 = "";
            this.Nivel5 = "";
            this.TipoCusto = "";
            this.TipoEnsino = "";
            this.CodigoEscola = "";
            this.ContaSNC = "";


        }
    }
}
