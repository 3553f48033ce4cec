using System.Collections.Generic;

namespace Dradetix.Models.SNC
{
    /// <summary>The assets acquired in a year with one acquisition code: their numbers and total value.</summary>
    public class InventarioTipoAquisicao
    {
        public string CodAquisicao { get; set; }
        public string Descricao { get; set; }
        public List<int> LstNumInventario { get; set; }
        public double Valor { get; set; }

        public InventarioTipoAquisicao()
        {
            CodAquisicao = "";
            Descricao = "";
            LstNumInventario = new List<int>();
        }
    }
}
