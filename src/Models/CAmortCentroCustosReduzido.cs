/*
 * Holds a compact row of eight values; the parameterless constructor only sets CN5 to an empty
 * string, while the full constructor copies each argument into the property of the same name.
 */
using System.Web;

namespace Dradetix.Models
{
    public class CAmortCentroCustosReduzido
    {
        public double Val { get; set; }
        public int IdInv { get; set; }
        public double AmMesCorr { get; set; }
        public string CN5 { get; set; }
        public int NumInv { get; set; }
        public int Ano { get; set; }
        public int Mes { get; set; }
        public int AnoLetivo { get; set; }

        public CAmortCentroCustosReduzido()
        {
            this.CN5 = "";
        }
        /// <summary>
        /// Arguments are stored as given, so passing a null CN5 leaves it null, unlike the
        /// parameterless path.
        /// </summary>
        public CAmortCentroCustosReduzido(double Val,int IdInv, double AmMesCorr,string CN5,int NumInv, 
            int Ano, int Mes, int AnoLetivo)
        {
            this.Val = Val;
            this.IdInv = IdInv;
            this.AmMesCorr = AmMesCorr;
            this.CN5 = CN5;
            this.NumInv = NumInv;
            this.Ano = Ano;
            this.Mes = Mes;
            this.AnoLetivo = AnoLetivo;
        }
    }
}
