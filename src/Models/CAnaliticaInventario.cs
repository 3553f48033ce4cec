/*
 * Holds a list of CDadosAnalitica for one IdInventario, AnoLetivo and Ano; Lst starts empty, not
 * null, though its public setter can replace it.
 */
using System.Collections.Generic;

namespace Dradetix.Models
{
    public class CAnaliticaInventario
    {
        public List<CDadosAnalitica> Lst { get; set; }
        public int IdInventario { get; set; }
        public int AnoLetivo { get; set; }
        public int Ano { get; set; }

        public CAnaliticaInventario()
        {
            this.Lst = new List<CDadosAnalitica>();
        }
    }
}
