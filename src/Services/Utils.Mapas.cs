using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>
        /// The files in one zip, named nome_1.ext, nome_2.ext… in list order; null when there is no
        /// file.
        /// </summary>
        public static byte[] ZipFiles(List<byte[]> ficheiros, string nome, string ext)
        {
            if (ficheiros == null || ficheiros.Count == 0)
                return null;
            return ZipFiles(ficheiros.Select((f, i) => new { f, i }).ToDictionary(x => nome + "_" + (x.i + 1), x => x.f), ext);
        }

        /// <summary>The pages of every PDF, in list order, in one PDF.</summary>
        public static byte[] JuntarVariosPDFsNumSo(List<Stream> pdfs)
        {
            return InovarMais.Reporting.Extensions.JuntarPDFs(pdfs);
        }
    }
}
