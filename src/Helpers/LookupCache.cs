using System;
using System.Runtime.Caching;

namespace Dradetix.Helpers
{
    /// <summary>
    /// In-memory <see cref="MemoryCache"/> wrapper for read-only lookup data.
    /// Call <see cref="Invalidate"/> after any write that could change the
    /// cached subset.
    /// </summary>
    public static class LookupCache
    {
        private static readonly MemoryCache _cache = MemoryCache.Default;

        /// <summary>
        /// A null result is never cached, so a factory that returns null is called again on every
        /// request.
        /// </summary>
        public static T GetOrAdd<T>(string key, TimeSpan slidingExpiry, Func<T> factory)
            where T : class
        {
            var cached = _cache.Get(key) as T;
            if (cached != null)
                return cached;

            // Two concurrent misses may both run the factory; only one value is kept.
            var value = factory();
            if (value == null)
                return null;
            var policy = new CacheItemPolicy { SlidingExpiration = slidingExpiry };

            // AddOrGetExisting handles the race where two concurrent requests
            // both miss and the second write would overwrite the first.
            var existing = _cache.AddOrGetExisting(key, value, policy) as T;
            // AddOrGetExisting returns null when this call's value was stored, so the fresh value
            // is used then.
            return existing ?? value;
        }

        public static void Invalidate(string key)
        {
            _cache.Remove(key);
        }

        public static void InvalidatePrefix(string prefix)
        {
            // Each key matching the ordinal, case-sensitive prefix is removed while the cache is
            // being enumerated.
            foreach (var kvp in _cache)
            {
                if (kvp.Key.StartsWith(prefix, StringComparison.Ordinal))
                    _cache.Remove(kvp.Key);
            }
        }
    }
}
