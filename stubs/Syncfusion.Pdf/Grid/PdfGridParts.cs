// Stand-in for the Syncfusion.Pdf.Grid rows, cells, columns and their collections (Syncfusion Essential PDF, paid,
// not served here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.Pdf.Grid
{
    public class PdfGridColumn
    {
        private readonly PdfGrid _grid;
        private float? _width;

        internal PdfGridColumn(PdfGrid grid)
        {
            _grid = grid;
        }

        /// <summary>The set width, or the column's share of the grid's width when none is set.</summary>
        public float Width
        {
            get => _width ?? _grid.GetColumnWidths()[_grid.Columns.IndexOf(this)];
            set => _width = value;
        }

        internal float? SetWidth => _width;
    }

    public class PdfGridColumnCollection : IEnumerable<PdfGridColumn>
    {
        private readonly List<PdfGridColumn> _columns = new List<PdfGridColumn>();
        private readonly PdfGrid _grid;

        internal PdfGridColumnCollection(PdfGrid grid)
        {
            _grid = grid;
        }

        public int Count => _columns.Count;

        public PdfGridColumn this[int index] => _columns[index];

        /// <summary>
        /// Add is internal in this stub and takes no count, so columns are made here by the grid's
        /// DataSource setter, unlike Syncfusion's PdfGrid, where Columns.Add can be called directly
        /// to build a grid by hand.
        /// </summary>
        internal PdfGridColumn Add()
        {
            var column = new PdfGridColumn(_grid);
            _columns.Add(column);
            return column;
        }

        internal void Clear() => _columns.Clear();

        internal int IndexOf(PdfGridColumn column) => _columns.IndexOf(column);

        public IEnumerator<PdfGridColumn> GetEnumerator() => _columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfGridCell
    {
        private readonly PdfGridRow _row;
        private int _columnSpan = 1;

        internal PdfGridCell(PdfGridRow row, object value)
        {
            _row = row;
            Value = value;
            Style = new PdfGridCellStyle();
        }

        public object Value { get; set; }

        public PdfGridCellStyle Style { get; set; }

        /// <summary>How many columns the cell covers, from its own; the cells it covers are not drawn.</summary>
        public int ColumnSpan
        {
            get => _columnSpan;
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "A cell spans at least one column.");
                }
                _columnSpan = value;
            }
        }

        /// <summary>The width of the columns the cell covers.</summary>
        public float Width
        {
            get
            {
                var widths = _row.Grid.GetColumnWidths();
                var index = _row.Cells.IndexOf(this);
                return widths.Skip(index).Take(ColumnSpan).Sum();
            }
        }

        internal string Text => Value is null || Value is DBNull
            ? string.Empty
            : Convert.ToString(Value, System.Globalization.CultureInfo.CurrentCulture);
    }

    public class PdfGridCellCollection : IEnumerable<PdfGridCell>
    {
        private readonly List<PdfGridCell> _cells = new List<PdfGridCell>();

        public int Count => _cells.Count;

        public PdfGridCell this[int index] => _cells[index];

        internal void Add(PdfGridCell cell) => _cells.Add(cell);

        internal int IndexOf(PdfGridCell cell) => _cells.IndexOf(cell);

        public IEnumerator<PdfGridCell> GetEnumerator() => _cells.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfGridRow
    {
        internal PdfGridRow(PdfGrid grid, IEnumerable<object> values)
        {
            Grid = grid;
            Cells = new PdfGridCellCollection();
            foreach (var value in values)
            {
                Cells.Add(new PdfGridCell(this, value));
            }
        }

        internal PdfGrid Grid { get; }

        public PdfGridCellCollection Cells { get; }

        /// <summary>Settings for the cells of the row that their own styles leave open.</summary>
        public PdfGridRowStyle Style { get; set; }

        /// <summary>Gives every cell of the row the settings of the style (each cell keeps its own style object).</summary>
        public void ApplyStyle(PdfGridStyleBase style)
        {
            foreach (var cell in Cells)
            {
                cell.Style = (cell.Style ?? new PdfGridCellStyle()).MergedWith(style);
            }
        }
    }

    public class PdfGridRowCollection : IEnumerable<PdfGridRow>
    {
        private readonly List<PdfGridRow> _rows = new List<PdfGridRow>();

        public int Count => _rows.Count;

        public PdfGridRow this[int index] => _rows[index];

        /// <summary>
        /// Rows can only be added internally in this stub, one PdfGridRow per DataTable row, unlike
        /// Syncfusion's PdfGrid, where Rows.Add() is public and returns a new empty row.
        /// </summary>
        internal void Add(PdfGridRow row) => _rows.Add(row);

        internal void Clear() => _rows.Clear();

        public IEnumerator<PdfGridRow> GetEnumerator() => _rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The header rows, drawn above the data rows.</summary>
    public class PdfGridHeaderCollection : IEnumerable<PdfGridRow>
    {
        private readonly List<PdfGridRow> _rows = new List<PdfGridRow>();

        public int Count => _rows.Count;

        public PdfGridRow this[int index] => _rows[index];

        internal void Add(PdfGridRow row) => _rows.Add(row);

        public void Clear() => _rows.Clear();

        public void ApplyStyle(PdfGridStyleBase style)
        {
            foreach (var row in _rows)
            {
                row.ApplyStyle(style);
            }
        }

        public IEnumerator<PdfGridRow> GetEnumerator() => _rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
