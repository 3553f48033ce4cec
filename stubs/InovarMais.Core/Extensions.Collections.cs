// Stands in for the maker's InovarMais.Core library (InovarMais.Core.Extensions.Collections):
// dictionary look-ups with a fallback.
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
}
