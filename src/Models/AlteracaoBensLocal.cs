/*
 * Pairs the ids in LstIdsInv with one IdEdificio, IdPiso and IdSala; LstIdsInv starts empty, not
 * null.
 */
using System.Collections.Generic;

namespace Dradetix.Models
{
    public class AlteracaoBensLocal
    {
        public List<int> LstIdsInv { get; set; } = new List<int>();
        public int IdEdificio { get; set; }
        public int IdPiso { get; set; }
        public int IdSala { get; set; }
    }
}
