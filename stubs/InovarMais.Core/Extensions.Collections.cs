// Stands in for the maker's InovarMais.Core library (InovarMais.Core.Extensions.Collections):
// dictionary look-ups with a fallback, whether a text is one of several, and whether it is all digits.
using System.Collections.Generic;

namespace InovarMais.Core.Extensions.Collections
{
    public static class Dictionaries
    {
        /// <summary>The value of key; def when the key is null or absent.</summary>
        public static TValue Try<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue def)
        {
            TValue v;
            return dictionary != null && key != null && dictionary.TryGetValue(key, out v) ? v : def;
        }

        /// <summary>The value of key; default(TValue) when the key is null or absent.</summary>
        public static TValue Try<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return Try(dictionary, key, default(TValue));
        }
    }

    public static class Strings
    {
        /// <summary>True when the text equals one of the values (case kept); false for a null text.</summary>
        public static bool IsIn(this string valor, params string[] valores)
        {
            return valor != null && valores != null && System.Array.IndexOf(valores, valor) >= 0;
        }

        /// <summary>True when the text is not empty and every character is a digit (null gives false).</summary>
        public static bool IsDigit(this string valor)
        {
            if (string.IsNullOrEmpty(valor)) return false;
            foreach (char c in valor)
                if (!char.IsDigit(c)) return false;
            return true;
        }
    }
}
