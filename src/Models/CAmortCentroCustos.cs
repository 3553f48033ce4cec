/*
 * Holds one row with a Valor, three Amort amounts, a Percent, inventory, period and school
 * identifiers, classification codes and a five-level hierarchy of codes and names. The constructor
 * gives most text fields empty defaults, and SetNiveis fills the whole hierarchy in one call
 * instead of ten separate assignments.
 */
namespace Dradetix.Models
{
    public class CAmortCentroCustos
    {
        public double Valor { get; set; }
        public int IdInventario { get; set; }
        public string Classe6 { get; set; }
        public string Classe48 { get; set; }
        public string Classe42 { get; set; }
        public string CentroCustos { get; set; }
        public double AmortAnoAnterior { get; set; }
        public double AmortMesAnterior { get; set; }
        public double AmortMesCorrente { get; set; }
        /// <summary>
        /// Descricao is not set by the constructor, so it reads null until assigned, while the
        /// other strings start empty.
        /// </summary>
        public string Descricao { get; set; }
        public string CodNivel1 { get; set; }
        public string CodNivel2 { get; set; }
        public string CodNivel3 { get; set; }
        public string CodNivel4 { get; set; }
        public string CodNivel5 { get; set; }
        public string ContaRefletida { get; set; }
        public string Nivel1 { get; set; }
        public string Nivel2 { get;set; }
        public string Nivel3 { get; set; }
        public string Nivel4 { get; set; }
        public string Nivel5 { get; set; }
        public int IdEscola { get; set; }
        public string TipoCusto { get; set; }
        public string TipoEnsino { get; set; }
        public string CodigoEscola { get; set; }
        public int NivelEnsino { get; set; }
        public double Percent { get; set; }
        public int NumInventario { get; set; }
        public int Ano { get; set; }
        public int Mes { get; set; }
        /// <summary>
        /// Numeric properties are left at zero here, so Ano, Mes and the amounts read 0 until a
        /// caller fills them.
        /// </summary>
        public CAmortCentroCustos()
        {
            this.Classe6 = "";
            this.Classe48 = "";
            this.Classe42 = "";
            this.CentroCustos = "";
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

        }
        /// <summary>
        /// Arguments come as code and name pairs from level 1 to 5, so CodN1 goes to CodNivel1 and
        /// N1 to Nivel1; swapping a pair stores the name as the code with no error. Values are
        /// stored as passed, so a null argument replaces the empty default with null.
        /// ContaRefletida and all other fields are left untouched.
        /// </summary>
        public void SetNiveis(string CodN1, string N1, string CodN2, string N2, string CodN3, string N3, string CodN4, string N4, string CodN5, string N5)
        {
            this.CodNivel1 = CodN1;
            this.Nivel1 = N1;
            this.CodNivel2 = CodN2;
            this.Nivel2 = N2;
            this.CodNivel3 = CodN3;
            this.Nivel3 = N3;
            this.CodNivel4 = CodN4;
            this.Nivel4 = N4;
            this.CodNivel5 = CodN5;
            this.Nivel5 = N5;
        }
    }
}
