/*
 * Holds a charge's RDF and requisition numbers, key, value with VAT and SASE flag; each
 * constructor fills one subset.
 */
namespace Dradetix.Models
{
    /// <summary>An accounting charge an asset was bought with: its RDF and requisition numbers and value.</summary>
    public class Encargo
    {
        public int FkEncargo { get; set; }
        public string NumeroRDF { get; set; }
        public string NumeroRequisicao { get; set; }
        public double ValorTotalComIva { get; set; }
        public bool EncargoDoSASE { get; set; }

        /// <summary>
        /// Sets only the two numbers; key, value and flag keep their defaults (0, 0.0, false).
        /// </summary>
        public Encargo(string NumeroRDF, string NumeroRequisicao)
        {
            this.NumeroRDF = NumeroRDF;
            this.NumeroRequisicao = NumeroRequisicao;
        }

        public Encargo(int FkEncargo, int NumeroRDF, double ValorTotalComIva, bool EncargoDoSASE)
        {
            this.FkEncargo = FkEncargo;
            // The numeric RDF is kept as text, e.g. 123 becomes "123".
            this.NumeroRDF = NumeroRDF.ToString();
            this.ValorTotalComIva = ValorTotalComIva;
            this.EncargoDoSASE = EncargoDoSASE;
        }
    }
}
