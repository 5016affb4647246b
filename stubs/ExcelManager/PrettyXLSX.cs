// Stand-in for the maker's spreadsheet writer (galnevex.ExcelManager.PrettyXLSX): writes an .xlsx of
// rows of cells, each cell spanning one or more columns with a fill colour and an alignment. The
// workbook itself is written by ClosedXML.
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;

namespace galnevex.ExcelManager
{
    public enum HorizontalAlignment { Left, Center }

    public class PrettyXLSX : IDisposable
    {
        /// <summary>Colour index that leaves a cell unfilled.</summary>
        const short NoFill = 64;

        readonly XLWorkbook _book = new XLWorkbook();

        public class Cell
        {
            public string Text { get; }
            public int ColSpan { get; }
            public short Color { get; }
            public HorizontalAlignment Alignment { get; }

            /// <param name="color">An Excel palette index; 64 leaves the cell unfilled.</param>
            public Cell(string text, int colSpan, short color, HorizontalAlignment alignment)
            {
                Text = text;
                ColSpan = Math.Max(1, colSpan);
                Color = color;
                Alignment = alignment;
            }
        }

        /// <summary>
        /// Adds a sheet with one spreadsheet row per array; a cell spanning several columns is
        /// merged over them. The first frozenRows rows stay in view when scrolling.
        /// </summary>
        public void AddShet(List<Cell[]> rows, string name, int width, int frozenRows = 0)
        {
            var sheet = _book.Worksheets.Add(name);
            for (int r = 0; r < rows.Count; r++)
            {
                int col = 1;
                foreach (var cell in rows[r])
                {
                    var range = sheet.Range(r + 1, col, r + 1, col + cell.ColSpan - 1);
                    if (cell.ColSpan > 1) range.Merge();
                    range.FirstCell().SetValue(cell.Text ?? "");
                    range.Style.Alignment.Horizontal = cell.Alignment == HorizontalAlignment.Center ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.Left;
                    if (cell.Color != NoFill) range.Style.Fill.BackgroundColor = XLColor.FromIndex(cell.Color);
                    col += cell.ColSpan;
                }
            }
            sheet.Columns().Width = width;
            if (frozenRows > 0) sheet.SheetView.FreezeRows(frozenRows);
        }

        /// <summary>The workbook as .xlsx bytes; a workbook with no sheet gets one empty sheet.</summary>
        public byte[] AsByteArray()
        {
            if (_book.Worksheets.Count == 0) _book.Worksheets.Add("Folha1");
            using (var ms = new MemoryStream())
            {
                _book.SaveAs(ms);
                return ms.ToArray();
            }
        }

        public void Dispose() => _book.Dispose();
    }
}
