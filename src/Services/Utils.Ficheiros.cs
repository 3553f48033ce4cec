using System.Globalization;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>True for a number written in the current culture, decimals included ("5.67").</summary>
        public static bool IsNumber(string valor)
        {
            double n;
            return !string.IsNullOrWhiteSpace(valor) && double.TryParse(valor.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out n);
        }
    }
}
