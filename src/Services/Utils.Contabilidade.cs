using System;
using System.Collections.Generic;
using System.Linq;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>Rounded to 2 decimal places, halves away from zero (money).</summary>
        public static decimal Arrendonda2casas(this decimal valor)
        {
            return Math.Round(valor, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>The date without its time of day.</summary>
        public static DateTime ToDate(this DateTime data)
        {
            return data.Date;
        }

        /// <summary>The last n characters (all of a shorter text; "" for null).</summary>
        public static string StrRight(string texto, int n)
        {
            if (string.IsNullOrEmpty(texto)) return "";
            return texto.Length <= n ? texto : texto.Substring(texto.Length - n);
        }

        /// <summary>True for a whole number (digits, with an optional leading minus sign).</summary>
        public static bool IsNumber(string texto)
        {
            long n;
            return !string.IsNullOrWhiteSpace(texto) && long.TryParse(texto.Trim(), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out n);
        }

        /// <summary>Calendar months from one date's month to the other's (negative when the second is earlier).</summary>
        public static int GetMonthsBetween(DateTime de, DateTime ate)
        {
            return (ate.Year - de.Year) * 12 + ate.Month - de.Month;
        }

        /// <summary>The last day of the month before the given month.</summary>
        public static DateTime DevDataFinalMesAnterior(int ano, int mes)
        {
            return new DateTime(ano, mes, 1).AddDays(-1);
        }
    }
}
