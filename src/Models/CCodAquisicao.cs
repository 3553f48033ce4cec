/*
 * Holds Pk_CodAquisicao, Codigo and Designacao; one constructor copies them from an InvDAL.DAL
 * I_CodAquisicao, the other leaves the strings null and the key zero.
 */
using InvDAL.DAL;

namespace Dradetix.Models
{
    public class CCodAquisicao
    {
        public int Pk_CodAquisicao { get; set; }
        public string Codigo { get; set; }
        public string Designacao { get; set; }
        public CCodAquisicao()
        {
        }
        public CCodAquisicao(I_CodAquisicao o)
        {
            this.Pk_CodAquisicao = o.Pk_CodAquisicao;
            this.Designacao = o.Designacao;
            this.Codigo = o.Codigo;

        }
    }
}
