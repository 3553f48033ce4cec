using System.Collections.Generic;

namespace Dradetix.Models
{
    /// <summary>
    /// An asset whose saved depreciation does not agree with its disposal, with the lines that put
    /// it right (LstAm; those with Gravar set are saved).
    /// </summary>
    public class InventarioErrosAmortizacao
    {
        public int IdInventario { get; set; }
        public int NumInventario { get; set; }
        public string Erro { get; set; }
        public List<CAmortizacaoInventario> LstAm { get; set; }

        public InventarioErrosAmortizacao()
        {
            LstAm = new List<CAmortizacaoInventario>();
        }
    }
}
