// Stand-in for Syncfusion.Pdf.Grid.PdfGrid and PdfGridLayoutResult (Syncfusion Essential PDF, paid, not served
// here): a table filled from a DataTable (one header row of column names, one row per data row), laid out with
// wrapped cell text, column spans and borders, and continued on the next page when a row does not fit.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Rendering;

namespace Syncfusion.Pdf.Grid
{
    public class PdfGridLayoutResult : PdfLayoutResult
    {
        public PdfGridLayoutResult(PdfPage page, RectangleF bounds)
            : base(page, bounds)
        {
        }
    }

    public class PdfGrid
    {
        private static readonly PdfFont DefaultFont = new PdfStandardFont(PdfFontFamily.Helvetica, 8f);
        private static readonly PdfPaddings DefaultPadding = new PdfPaddings(2f, 2f, 2f, 2f);
        private const float MinimumColumnWidth = 4f;

        private object _dataSource;
        private float _layoutWidth = PdfDocument.PageWidth - 2 * PdfDocument.Margin;

        public PdfGrid()
        {
            Columns = new PdfGridColumnCollection(this);
            Rows = new PdfGridRowCollection();
            Headers = new PdfGridHeaderCollection();
            Style = new PdfGridStyle();
        }

        public PdfGridColumnCollection Columns { get; }

        public PdfGridRowCollection Rows { get; }

        public PdfGridHeaderCollection Headers { get; }

        public PdfGridStyle Style { get; set; }

        /// <summary>Rows are always kept whole on one page; a row that does not fit starts the next page.</summary>
        public bool AllowRowBreakAcrossPages { get; set; } = true;

        /// <summary>A DataTable: its columns, a header row of the column names and its rows replace the grid's.</summary>
        public object DataSource
        {
            get => _dataSource;
            set
            {
                if (!(value is DataTable table))
                {
                    throw new NotSupportedException("The PDF grid stand-in takes a DataTable as its data source.");
                }
                _dataSource = value;
                Columns.Clear();
                Headers.Clear();
                Rows.Clear();
                foreach (DataColumn _ in table.Columns)
                {
                    Columns.Add();
                }
                Headers.Add(new PdfGridRow(this, table.Columns.Cast<DataColumn>().Select(c => (object)c.ColumnName)));
                foreach (DataRow row in table.Rows)
                {
                    Rows.Add(new PdfGridRow(this, row.ItemArray));
                }
            }
        }

        /// <summary>
        /// Draws the header and data rows from the location (client coordinates of the page) across the rest of the
        /// page width, going on to the following pages as needed.
        /// </summary>
        public PdfGridLayoutResult Draw(PdfPage page, PointF location)
        {
            if (page is null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            _layoutWidth = page.GetClientSize().Width - location.X;
            var widths = GetColumnWidths();

            var currentPage = page;
            var top = location.Y;
            var y = location.Y;
            foreach (var row in Headers.Concat(Rows))
            {
                var height = GetRowHeight(row, widths);
                if (y > 0 && y + height > currentPage.GetClientSize().Height)
                {
                    currentPage = currentPage.NextPage();
                    top = y = 0;
                }
                DrawRow(currentPage.Graphics, row, widths, location.X, y, height);
                y += height;
            }
            return new PdfGridLayoutResult(currentPage, new RectangleF(location.X, top, widths.Sum(), y - top));
        }

        /// <summary>Set widths are kept; the other columns share the rest of the layout width equally.</summary>
        internal float[] GetColumnWidths()
        {
            var setWidths = Columns.Select(c => c.SetWidth).ToArray();
            var freeCount = setWidths.Count(w => !w.HasValue);
            var share = freeCount == 0
                ? 0f
                : Math.Max(MinimumColumnWidth, (_layoutWidth - setWidths.Sum(w => w ?? 0f)) / freeCount);
            return setWidths.Select(w => w ?? share).ToArray();
        }

        private IEnumerable<(PdfGridCell Cell, float X, float Width)> VisibleCells(PdfGridRow row, float[] widths)
        {
            var x = 0f;
            var column = 0;
            while (column < widths.Length && column < row.Cells.Count)
            {
                var cell = row.Cells[column];
                var span = Math.Min(cell.ColumnSpan, widths.Length - column);
                var width = widths.Skip(column).Take(span).Sum();
                yield return (cell, x, width);
                x += width;
                column += span;
            }
        }

        private float GetRowHeight(PdfGridRow row, float[] widths)
        {
            var padding = Style?.CellPadding ?? DefaultPadding;
            var height = 0f;
            foreach (var (cell, _, width) in VisibleCells(row, widths))
            {
                var font = FontOf(cell, row);
                var lines = TextLayout.BreakLines(cell.Text, font, width - padding.Left - padding.Right, true);
                height = Math.Max(height, lines.Count * font.Height + padding.Top + padding.Bottom);
            }
            return height;
        }

        private void DrawRow(PdfGraphics graphics, PdfGridRow row, float[] widths, float left, float top, float height)
        {
            var padding = Style?.CellPadding ?? DefaultPadding;
            foreach (var (cell, offset, width) in VisibleCells(row, widths))
            {
                var x = left + offset;
                var font = FontOf(cell, row);
                var brush = cell.Style?.TextBrush ?? row.Style?.TextBrush ?? Style?.TextBrush ?? PdfBrushes.Black;
                var lineY = top + padding.Top;
                foreach (var line in TextLayout.BreakLines(cell.Text, font, width - padding.Left - padding.Right, true))
                {
                    graphics.DrawText(line, font, brush, x + padding.Left, lineY);
                    lineY += font.Height;
                }

                var borders = cell.Style?.Borders ?? (row.Style as PdfGridCellStyle)?.Borders ?? new PdfBorders();
                graphics.DrawLine(borders.Top, x, top, x + width, top);
                graphics.DrawLine(borders.Bottom, x, top + height, x + width, top + height);
                graphics.DrawLine(borders.Left, x, top, x, top + height);
                graphics.DrawLine(borders.Right, x + width, top, x + width, top + height);
            }
        }

        private PdfFont FontOf(PdfGridCell cell, PdfGridRow row)
            => cell.Style?.Font ?? row.Style?.Font ?? Style?.Font ?? DefaultFont;
    }
}
