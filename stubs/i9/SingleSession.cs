// Stands in for the maker's i9 library (i9.SingleSession.Service): one-use codes that open this
// program from a companion application, an outside service. Here the only valid codes are the ones
// this stand-in's own GetSessionToken issued, in this process: each works once, from the same IP,
// within a short lifetime.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace i9.SingleSession
{
    public class Service
    {
        private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(2);
        private static readonly ConcurrentDictionary<string, Tuple<int, string, DateTime>> Codes = new ConcurrentDictionary<string, Tuple<int, string, DateTime>>();

        /// <summary>The user of a code issued here for that IP, not yet used nor expired; else null. The code is spent.</summary>
        public int? TryGetUserId(string code, string ip)
        {
            Tuple<int, string, DateTime> entry;
            if (string.IsNullOrEmpty(code) || !Codes.TryRemove(code, out entry)) return null;
            if (entry.Item2 != (ip ?? "") || DateTime.UtcNow > entry.Item3) return null;
            return entry.Item1;
        }

        /// <summary>A new one-use code for the user, valid from that IP only.</summary>
        public string GetSessionToken(int idUtilizador, string ip)
        {
            foreach (var old in Codes) if (DateTime.UtcNow > old.Value.Item3) { Tuple<int, string, DateTime> gone; Codes.TryRemove(old.Key, out gone); }
            var bytes = new byte[24];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            string code = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Codes[code] = Tuple.Create(idUtilizador, ip ?? "", DateTime.UtcNow + Lifetime);
            return code;
        }

        /// <summary>Whether a code alone may not sign this user in: never here.</summary>
        public static bool ShouldAskForPassword(string userName)
        {
            return false;
        }
    }
}
