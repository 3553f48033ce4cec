using Nancy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dradetix.Services
{
    public static partial class Utils
    {

        /// <summary>
        /// The ids as an SQL IN list with its parentheses, "(1,2,3)". An empty list gives "(0)",
        /// which no key matches.
        /// </summary>
        public static string BuildIN(this IEnumerable<int> lista)
        {
            var ids = lista == null ? new List<int>() : lista.ToList();
            return "(" + (ids.Count == 0 ? "0" : string.Join(",", ids)) + ")";
        }

        /// <summary>The items in consecutive chunks of at most tamanho items.</summary>
        public static List<List<T>> GetSplittedList<T>(this IEnumerable<T> lista, int tamanho)
        {
            var partes = new List<List<T>>();
            foreach (var item in lista)
            {
                if (partes.Count == 0 || partes[partes.Count - 1].Count >= tamanho)
                    partes.Add(new List<T>());
                partes[partes.Count - 1].Add(item);
            }
            return partes;
        }

        /// <summary>The value rounded to cents (halves away from zero).</summary>
        public static double Arrendonda2casas(this double valor)
        {
            return Math.Round(valor, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The bytes as a download under the given name.
        /// </summary>
        public static Response SendFile(byte[] bytes, string nomeFicheiro, TipoFicheiro tipo)
        {
            bytes = bytes ?? new byte[0];
            string contentType = tipo == TipoFicheiro.PDF ? "application/pdf"
                : tipo == TipoFicheiro.Excel ? "application/vnd.ms-excel"
                : tipo == TipoFicheiro.Zip ? "application/zip" : "application/octet-stream";
            var r = new Response { ContentType = contentType, Contents = s => s.Write(bytes, 0, bytes.Length) };
            r.AsAttachment(nomeFicheiro, contentType);
            return r;
        }

        /// <summary>
        /// The content of the resource embedded in this program under namespace.nome, or null when
        /// there is none.
        /// </summary>
        public static byte[] LoadEmbedded(string espacoNomes, string nome)
        {
            using (var s = typeof(Utils).Assembly.GetManifestResourceStream(espacoNomes + "." + nome))
            {
                if (s == null)
                    return null;
                var m = new MemoryStream();
                s.CopyTo(m);
                return m.ToArray();
            }
        }

    }
}
