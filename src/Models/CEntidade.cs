/*
 * Carries an entity's key, name and abbreviation, either set property by property after the empty
 * constructor or copied from a data record.
 */
using InvDAL.DAL;

namespace Dradetix.Models
{
    /// <summary>
    /// Entity owning buildings, copied from the I_Entidade entity.
    /// </summary>
    public class CEntidade
    {
        public int PK_Entidade { get; set; }
        public string NomeEntidade { get; set; }
        public string Abreviatura { get; set; }

        public CEntidade()
        {
        }

        /// <summary>
        /// Copies all three fields; a null record throws on the first read.
        /// </summary>
        public CEntidade(I_Entidade o)
        {
            this.PK_Entidade = o.PK_Entidade;
            this.NomeEntidade = o.NomeEntidade;
            this.Abreviatura = o.Abreviatura;
        }
    }
}
