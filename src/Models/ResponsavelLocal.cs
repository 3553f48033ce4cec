/*
 * Links one responsible id to building, floor and room ids and a list of inventory ids. The
 * four-argument constructor leaves LstIdsInv null, while the parameterless one creates an empty
 * list.
 */
using System.Collections.Generic;
using System.Web;

namespace Dradetix.Models
{
    public class ResponsavelLocal
    {

        public int IdResponsavel { get; set; }
        public int IdEdificio { get; set; }
        public int IdPiso { get; set; }
        public int IdSala { get; set; }

        public List<int> LstIdsInv { get; set; }

        public ResponsavelLocal()
        {
            this.LstIdsInv = new List<int>();

        }

        public ResponsavelLocal(int IdResponsavel, int IdEdificio, int IdPiso, int IdSala)
        {
            this.IdResponsavel = IdResponsavel;
            this.IdEdificio = IdEdificio;
            this.IdPiso = IdPiso;
            this.IdSala = IdSala;
        }
    }
}
