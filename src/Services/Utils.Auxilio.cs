using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NPOI.HSSF.UserModel;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>True when the text begins with any of the prefixes.</summary>
        public static bool StartsWithAny(string texto, List<string> prefixos)
        {
            return texto != null && prefixos.Any(p => texto.StartsWith(p));
        }

        /// <summary>One text column per name, in order.</summary>
        public static DataColumn[] CriarColunasDataTable(List<string> nomes)
        {
            return nomes.Select(n => new DataColumn(n, typeof(string))).ToArray();
        }

        /// <summary>The table as a one-sheet .xls workbook: the column names on the first row, then one row per table row.</summary>
        public static byte[] ExportToNewByteArrayExcel(DataTable dt)
        {
            var wb = new HSSFWorkbook();
            var folha = wb.CreateSheet(string.IsNullOrEmpty(dt.TableName) ? "Folha1" : dt.TableName);
            var cab = folha.CreateRow(0);
            for (int c = 0; c < dt.Columns.Count; c++)
                cab.CreateCell(c).SetCellValue(dt.Columns[c].ColumnName);
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                var linha = folha.CreateRow(r + 1);
                for (int c = 0; c < dt.Columns.Count; c++)
                    linha.CreateCell(c).SetCellValue(System.Convert.ToString(dt.Rows[r][c]));
            }
            using (var ms = new MemoryStream())
            {
                wb.Write(ms);
                return ms.ToArray();
            }
        }

        /// <summary>A zip holding one entry "name.ext" per item.</summary>
        public static byte[] ZipFiles(Dictionary<string, byte[]> ficheiros, string extensao)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    foreach (var f in ficheiros)
                        using (var s = zip.CreateEntry(f.Key + "." + extensao).Open())
                            s.Write(f.Value, 0, f.Value.Length);
                return ms.ToArray();
            }
        }
    }
}
