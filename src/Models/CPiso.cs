using InvDAL.DAL;
using System.Collections.Generic;

namespace Dradetix.Models
{
    /// <summary>
    /// A floor of a building and, in the tree, its rooms.
    /// </summary>
    public class CPiso
    {
        public int PK_Piso { get; set; }
        public int FK_Edificio { get; set; }
        public string Descricao { get; set; }
        public List<CSala> LstSala { get; set; } = new List<CSala>();

        public CPiso()
        {
        }

        public CPiso(I_Piso p)
        {
            PK_Piso = p.PK_Piso;
            FK_Edificio = p.FK_Edificio;
            Descricao = p.Descricao;
        }

        /// <summary>
        /// "" when the floor can be saved, else the reason it cannot.
        /// </summary>
        public string RespostaErro()
        {
            if (string.IsNullOrWhiteSpace(Descricao))
                return "Indique a Descrição do Piso";
            if (FK_Edificio <= 0)
                return "Indique o Edifício";
            return "";
        }
    }
}
