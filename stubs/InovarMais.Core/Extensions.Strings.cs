// Stands in for the maker's InovarMais.Core library (InovarMais.Core.Extensions.Collections):
// whether a text is one of several.
using System.Linq;

namespace InovarMais.Core.Extensions.Collections
{
    public static class Strings
    {
        /// <summary>True when the text equals one of the values (false for null).</summary>
        public static bool IsIn(this string texto, params string[] valores)
        {
            return texto != null && valores.Contains(texto);
        }
    }
}
