using System.Collections.Generic;

namespace Dradetix.Models
{
    /// <summary>
    /// The cost-centre chart (LstAnalitica) and the lines chosen from it (ListaSelecionados).
    /// </summary>
    public class CDadosCentroCustos
    {
        public List<CDadosAnalitica> LstAnalitica { get; set; }
        public List<CDadosAnalitica> ListaSelecionados { get; set; }

        public CDadosCentroCustos()
        {
            LstAnalitica = new List<CDadosAnalitica>();
            ListaSelecionados = new List<CDadosAnalitica>();
        }
    }
}
