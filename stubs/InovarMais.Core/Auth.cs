// Stands in for the maker's InovarMais.Core library (class InovarMais.Core.Auth.Helpers): decoding
// the platform's sign-in token.
using System;
using System.Text;

namespace InovarMais.Core.Auth
{
    public static class Helpers
    {
        /// <summary>base64url (-, _, no padding) → base64.</summary>
        public static string UrlDecodeBase64(string value)
        {
            string s = (value ?? "").Trim().Replace('-', '+').Replace('_', '/');
            return s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
        }

        /// <summary>base64 → text (UTF-8).</summary>
        public static string ConvertBase64StringToString(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
