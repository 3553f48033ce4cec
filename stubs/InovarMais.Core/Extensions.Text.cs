// Stands in for the maker's InovarMais.Core library (class InovarMais.Core.Extensions.Strings):
// whether a text is a date in a given format.
using System.Globalization;

namespace InovarMais.Core.Extensions
{
    public static class Strings
    {
        /// <summary>True when the whole text is a date in that format ("yyyy-MM-dd"…).</summary>
        public static bool IsDate(this string texto, string formato)
        {
            global::System.DateTime d;
            return texto != null && global::System.DateTime.TryParseExact(texto, formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }
    }
}
