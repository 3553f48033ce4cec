/*
 * Same shape as CAnaliticaInventario but keyed by IdEdificio, IdPiso and IdSala; Lst starts as an
 * empty list, not null, though its public setter can replace it.
 */
using System.Collections.Generic;


namespace Dradetix.Models
{
    public class CAnaliticaLocal
    {
        public List<CDadosAnalitica> Lst { get; set; }
        public int IdEdificio { get; set; }
        public int IdPiso { get; set; }
        public int IdSala { get; set; }
        public int AnoLetivo { get; set; }
        public int Ano { get; set; }

        public CAnaliticaLocal()
        {
            this.Lst = new List<CDadosAnalitica>();
        }
    }
}
