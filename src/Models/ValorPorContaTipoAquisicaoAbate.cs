/*
 * Groups an account, an amount and a type string; the parameterless constructor sets both strings
 * to empty, so they are not null unless later assigned null.
 */
using System.Web;

namespace Dradetix.Models
{
    public class ValorPorContaTipoAquisicaoAbate
    {
        public string Conta { get; set; }
        public double Valor { get; set; }
        public string Tipo { get; set; }


        public ValorPorContaTipoAquisicaoAbate()
        {
            this.Conta = "";
            this.Tipo = "";

        }

        public ValorPorContaTipoAquisicaoAbate(string Conta, double Valor, string Tipo)
        {
            this.Conta = Conta;
            this.Valor = Valor;
            this.Tipo = Tipo;

        }


    }
}
