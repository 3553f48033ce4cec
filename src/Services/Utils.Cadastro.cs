using System;
using System.Globalization;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>True for a number, whole or decimal in the program's culture ("7,5"), with an optional sign.</summary>
        public static bool IsNumber(string valor)
        {
            decimal n;
            return decimal.TryParse(valor, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out n);
        }

        /// <summary>True when the text begins with a date in that format (a time part may follow, as in "2024-05-01T00:00:00").</summary>
        public static bool IsDate(string valor, string formato)
        {
            DateTime d;
            return valor != null && valor.Length >= formato.Length
                && DateTime.TryParseExact(valor.Substring(0, formato.Length), formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        /// <summary>Rounded to cents, halves away from zero.</summary>
        public static decimal Arrendonda2casas(this decimal valor)
        {
            return Math.Round(valor, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>The day, without its time.</summary>
        public static DateTime ToDate(this DateTime data)
        {
            return data.Date;
        }

        /// <summary>Calendar months from the month of inicio to the month of fim (negative when fim is earlier).</summary>
        public static int GetMonthsBetween(DateTime inicio, DateTime fim)
        {
            return (fim.Year - inicio.Year) * 12 + fim.Month - inicio.Month;
        }

        /// <summary>The last day of the month before that month.</summary>
        public static DateTime DevDataFinalMesAnterior(int ano, int mes)
        {
            return new DateTime(ano, mes, 1).AddDays(-1);
        }

        /// <summary>
        /// The maker's daily password for its maintenance routes. Its rule is the maker's and is not
        /// here, so no password is accepted.
        /// </summary>
        public static bool PassDiariaValida(string pass)
        {
            return false;
        }
    }
}
