using System;

namespace Dradetix.Models
{
    /// <summary>
    /// An accounting commitment (encargo) not yet registered as an asset, with the asset it would
    /// become. RegistoASE says whether the commitment is of the school's social services (SASE).
    /// </summary>
    public class InventarioEncargo
    {
        public CInventario Inv { get; set; }
        public DateTime DataRDF { get; set; }
        public int IdEncargo { get; set; }
        public double Valor { get; set; }
        public string Msg { get; set; }
        public bool RegistoASE { get; set; }

        public InventarioEncargo(CInventario Inv, DateTime DataRDF, int IdEncargo, double Valor, string Msg, bool EncargoDoSASE)
        {
            this.Inv = Inv;
            this.DataRDF = DataRDF;
            this.IdEncargo = IdEncargo;
            this.Valor = Valor;
            this.Msg = Msg;
            this.RegistoASE = EncargoDoSASE;
        }
    }
}
