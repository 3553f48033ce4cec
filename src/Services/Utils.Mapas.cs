using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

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
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    for (int i = 0; i < ficheiros.Count; i++)
                    {
                        using (var s = zip.CreateEntry(nome + "_" + (i + 1) + "." + ext).Open())
                            s.Write(ficheiros[i], 0, ficheiros[i].Length);
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>The pages of every PDF, in list order, in one PDF.</summary>
        public static byte[] JuntarVariosPDFsNumSo(List<Stream> pdfs)
        {
            return InovarMais.Reporting.Extensions.JuntarPDFs(pdfs);
        }
    }
}
