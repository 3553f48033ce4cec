using System.Linq;
using InvDAL.DAL;

namespace Dradetix.Models
{
    /// <summary>
    /// Supplier, copied from the I_Fornecedor entity.
    /// </summary>
    public class CFornecedor
    {
        public int Pk_Fornecedor { get; set; }
        public string Nome { get; set; }
        public string NIF { get; set; }

        public CFornecedor()
        {
        }

        public CFornecedor(I_Fornecedor o)
        {
            this.Pk_Fornecedor = o.Pk_Fornecedor;
            this.Nome = o.Nome;
            this.NIF = o.NIF;
        }

        /// <summary>
        /// "" when the supplier can be saved, else the reason it cannot. A NIF, when given, must be
        /// a Portuguese one (9 digits, the last a valid check digit) and not the school's own.
        /// </summary>
        public string RespostaErro(string nifConfiguracao)
        {
            if (string.IsNullOrWhiteSpace(Nome))
                return "Indique o Nome do Fornecedor";
            if (string.IsNullOrEmpty(NIF))
                return "";
            if (NIF.Length != 9 || !NIF.All(c => c >= '0' && c <= '9'))
                return "NIF inválido";
            int soma = 0;
            for (int i = 0; i < 8; i++)
                soma += (NIF[i] - '0') * (9 - i);
            int resto = soma % 11;
            int controlo = resto < 2 ? 0 : 11 - resto;
            if (NIF[8] - '0' != controlo)
                return "NIF inválido";
            if (NIF == nifConfiguracao)
                return "O NIF do fornecedor não pode ser o da escola";
            return "";
        }
    }
}
