using System;

namespace Dradetix.Models
{
    /// <summary>
    /// An accounting commitment whose assets are not yet in the register: the asset to fill in
    /// (Inv), the charge (IdEncargo, a school social services one when RegistoASE) and a message.
    /// </summary>
    public class InventarioEncargo
    {
        public CInventario Inv { get; set; }
        public DateTime DataRDF { get; set; }
        public int IdEncargo { get; set; }
        public double Valor { get; set; }
        public string Msg { get; set; }
        public bool RegistoASE { get; set; }

        public InventarioEncargo(CInventario Inv, DateTime DataRDF, int IdEncargo, double Valor, string Msg, bool RegistoASE)
        {
            this.Inv = Inv;
            this.DataRDF = DataRDF;
            this.IdEncargo = IdEncargo;
            this.Valor = Valor;
            this.Msg = Msg;
            this.RegistoASE = RegistoASE;
        }
    }
}
