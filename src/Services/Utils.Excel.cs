/*
 * Builds one NPOI HSSF (.xls) workbook in memory and returns its bytes: a header row, then one row
 * per object array, with columns sized to their content.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>One .xls sheet: the header row, then the rows; numbers go as numbers, the rest as text.</summary>
        public static byte[] CriaFolhaExcel(string folha, string[] titulos, IEnumerable<object[]> linhas)
        {
            var wb = new HSSFWorkbook();
            // CreateSafeSheetName replaces characters Excel forbids in sheet names and shortens
            // the name to the allowed length.
            ISheet s = wb.CreateSheet(NPOI.SS.Util.WorkbookUtil.CreateSafeSheetName(folha));
            IRow cab = s.CreateRow(0);
            for (int i = 0; i < titulos.Length; i++)
                cab.CreateCell(i).SetCellValue(titulos[i]);
            int n = 1;
            foreach (var l in linhas)
            {
                IRow r = s.CreateRow(n++);
                // Each row writes as many cells as it has values, so a row longer than the titles
                // gets extra columns that are not auto-sized.
                for (int i = 0; i < l.Length; i++)
                {
                    // Only boxed int and double become numeric cells. Decimal, long, DateTime and
                    // null go through Convert.ToString; null gives an empty text cell.
                    if (l[i] is double || l[i] is int)
                        r.CreateCell(i).SetCellValue(Convert.ToDouble(l[i]));
                    else
                        r.CreateCell(i).SetCellValue(Convert.ToString(l[i]));
                }
            }
            // Sizing runs after every row exists, because it measures the cells already written.
            for (int i = 0; i < titulos.Length; i++)
                s.AutoSizeColumn(i);
            using (var ms = new MemoryStream())
            {
                wb.Write(ms);
                return ms.ToArray();
            }
        }
    }
}
