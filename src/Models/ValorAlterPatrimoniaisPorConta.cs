/*
 * Pairs an account string with a double amount; the parameterless constructor sets Conta to an
 * empty string rather than null.
 */
using System.Web;

namespace Dradetix.Models
{
    public class ValorAlterPatrimoniaisPorConta
    {
        public string Conta { get; set; }
        public double Valor { get; set; }


        public ValorAlterPatrimoniaisPorConta()
        {
            this.Conta = "";

        }

        public ValorAlterPatrimoniaisPorConta(string Conta, double Valor)
        {
            this.Conta = Conta;
            this.Valor = Valor;
        }


    }
}
