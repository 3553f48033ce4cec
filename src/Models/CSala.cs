using InvDAL.DAL;

namespace Dradetix.Models
{
    /// <summary>
    /// A room of a floor.
    /// </summary>
    public class CSala
    {
        public int PK_Sala { get; set; }
        public int FK_Piso { get; set; }
        public string Descricao { get; set; }

        public CSala()
        {
        }

        public CSala(I_Sala s)
        {
            PK_Sala = s.PK_Sala;
            FK_Piso = s.FK_Piso;
            Descricao = s.Descricao;
        }

        /// <summary>
        /// "" when the room can be saved, else the reason it cannot.
        /// </summary>
        public string RespostaErro()
        {
            if (string.IsNullOrWhiteSpace(Descricao))
                return "Indique a Descrição da Sala";
            if (FK_Piso <= 0)
                return "Indique o Piso";
            return "";
        }
    }
}
