/*
 * Holds Pk_CodAlteracao, Codigo and Designacao; one constructor copies them from an InvDAL.DAL
 * I_CodAlteracao, the other leaves the strings null and the key zero.
 */
using InvDAL.DAL;

namespace Dradetix.Models
{
    public class CCodAlteracao
    {
        public int Pk_CodAlteracao { get; set; }
        public string Codigo { get; set; }
        public string Designacao { get; set; }
        public CCodAlteracao()
        {
        }
        public CCodAlteracao(I_CodAlteracao o)
        {
            this.Pk_CodAlteracao = o.Pk_CodAlteracao;
            this.Designacao = o.Designacao;
            this.Codigo = o.Codigo;

        }
    }
}
