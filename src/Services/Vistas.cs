/*
 * Constant view names, each formed as two words joined by a hyphen.
 */
namespace Dradetix.Services
{
    public class Vistas
    {
        public const string FornecedorIdentificacao = "Fornecedor-Identificação";
        public const string ResponsavelIdentificacao = "Responsável-Identificação";
    }
}
