using InvDAL.DAL;
using System.Collections.Generic;

namespace Dradetix.Models
{
    /// <summary>
    /// A building with its entity and, in the tree, its floors.
    /// </summary>
    public class CEdificio
    {
        public int PK_Edificio { get; set; }
        public int FK_Entidade { get; set; }
        public string Descricao { get; set; }
        public string NomeEntidade { get; set; }
        public string EdificioEntidade { get; set; }
        public List<CPiso> LstPiso { get; set; } = new List<CPiso>();

        public CEdificio()
        {
        }

        public CEdificio(I_Edificio e)
        {
            PK_Edificio = e.PK_Edificio;
            FK_Entidade = e.Fk_Entidade;
            Descricao = e.Descricao;
        }

        /// <summary>
        /// "" when the building can be saved, else the reason it cannot.
        /// </summary>
        public string RespostaErro()
        {
            if (string.IsNullOrWhiteSpace(Descricao))
                return "Indique a Descrição do Edifício";
            return "";
        }
    }
}
