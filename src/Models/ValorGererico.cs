/*
 * Wraps a single double; the parameterless constructor leaves it at zero.
 */
using System.Web;

namespace Dradetix.Models
{
    public class ValorGererico
    {
        public double Valor { get; set; }


        public ValorGererico(double valor)
        {

            this.Valor = valor;
        }
        public ValorGererico()
        {


        }

    }
}
