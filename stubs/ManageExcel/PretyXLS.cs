// Stands in for the maker's Excel library ManageExcel (class PretyXLS): a one-sheet .xls workbook
// (NPOI HSSF) filled row by row. A cell's two numbers are read as its column span and the colour
// index of its background (64, automatic, is none); a row's two numbers as its font size in points
// and the column where it starts.
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace ManageExcel
{
    public class PretyXLS
    {
        public class Cell
        {
            public string Text;
            public int ColSpan;
            public int Color;
            public HorizontalAlignment Alignment;

            public Cell(string text, int colSpan, int color, HorizontalAlignment alignment)
            {
                Text = text;
                ColSpan = colSpan < 1 ? 1 : colSpan;
                Color = color;
                Alignment = alignment;
            }
        }

        readonly HSSFWorkbook workbook = new HSSFWorkbook();
        readonly Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
        ISheet sheet;
        int nextRow;

        public void CreatSingleShet(string name)
        {
            sheet = workbook.CreateSheet(WorkbookUtil.CreateSafeSheetName(name));
            nextRow = 0;
        }

        public void AddRow(Cell[] cells, int fontSize, int firstColumn)
        {
            if (sheet == null) CreatSingleShet("Folha1");
            var row = sheet.CreateRow(nextRow);
            int col = firstColumn;
            foreach (var c in cells)
            {
                var cell = row.CreateCell(col);
                cell.SetCellValue(c.Text ?? "");
                cell.CellStyle = Style(c, fontSize);
                if (c.ColSpan > 1) sheet.AddMergedRegion(new CellRangeAddress(nextRow, nextRow, col, col + c.ColSpan - 1));
                col += c.ColSpan;
            }
            nextRow++;
        }

        public void SetColumnSize(int col, int width)
        {
            if (sheet == null) CreatSingleShet("Folha1");
            sheet.SetColumnWidth(col, width);
        }

        public byte[] AsByteArray()
        {
            if (sheet == null) CreatSingleShet("Folha1");
            using (var ms = new MemoryStream())
            {
                workbook.Write(ms);
                return ms.ToArray();
            }
        }

        /// <summary>One style per alignment, colour and font size (a workbook holds at most 4000).</summary>
        ICellStyle Style(Cell c, int fontSize)
        {
            string key = c.Alignment + "|" + c.Color + "|" + fontSize;
            ICellStyle style;
            if (styles.TryGetValue(key, out style)) return style;
            style = workbook.CreateCellStyle();
            style.Alignment = c.Alignment;
            style.WrapText = true;
            if (c.Color > 0 && c.Color != 64)
            {
                style.FillForegroundColor = (short)c.Color;
                style.FillPattern = FillPattern.SolidForeground;
            }
            if (fontSize > 0)
            {
                var font = workbook.CreateFont();
                font.FontHeightInPoints = fontSize;
                style.SetFont(font);
            }
            styles.Add(key, style);
            return style;
        }
    }
}
