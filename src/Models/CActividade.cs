/*
 * Copies Pk_Actividades and Actividade from an InvDAL.DAL I_Actividade; the parameterless
 * constructor leaves both at zero.
 */
using InvDAL.DAL;

namespace Dradetix.Models
{
    public class CActividade
    {
        public int Pk_Actividades { get; set; }
        public int Actividade { get; set; }
        public CActividade()
        {
        }
        public CActividade(I_Actividade o)
        {
            this.Pk_Actividades = o.Pk_Actividades;
            this.Actividade = o.Actividade;

        }
    }
}
