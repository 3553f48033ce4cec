using System.IO;
using System.IO.Compression;
using System.Text;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>The text (UTF-8) compressed with GZip, as the accounting program reads it.</summary>
        public static byte[] Zip(string texto)
        {
            var bytes = Encoding.UTF8.GetBytes(texto ?? "");
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress))
                    gz.Write(bytes, 0, bytes.Length);
                return ms.ToArray();
            }
        }
    }
}
