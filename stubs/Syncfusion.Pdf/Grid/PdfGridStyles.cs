// Stand-in for the Syncfusion.Pdf.Grid styles, borders and paddings (Syncfusion Essential PDF, paid, not served
// here). A cell takes each setting from its own style, else from its row's, else from the grid's.
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Grid
{
    public abstract class PdfGridStyleBase
    {
        public PdfFont Font { get; set; }

        public PdfBrush TextBrush { get; set; }
    }

    public class PdfGridRowStyle : PdfGridStyleBase
    {
    }

    public class PdfGridCellStyle : PdfGridRowStyle
    {
        public PdfBorders Borders { get; set; }

        /// <summary>A new style with the settings of overlay where it has them, else those of this style.</summary>
        internal PdfGridCellStyle MergedWith(PdfGridStyleBase overlay)
        {
            return new PdfGridCellStyle
            {
                Font = overlay?.Font ?? Font,
                TextBrush = overlay?.TextBrush ?? TextBrush,
                Borders = (overlay as PdfGridCellStyle)?.Borders ?? Borders,
            };
        }
    }

    public class PdfGridStyle : PdfGridStyleBase
    {
        public PdfPaddings CellPadding { get; set; }
    }

    public class PdfBorders
    {
        public PdfBorders()
        {
            Left = Right = Top = Bottom = DefaultPen;
        }

        internal static PdfPen DefaultPen => new PdfPen(Syncfusion.Drawing.Color.FromArgb(255, 0, 0, 0), 0.5f);

        /// <summary>Sets the pen of all four sides.</summary>
        public PdfPen All
        {
            set => Left = Right = Top = Bottom = value;
        }

        public PdfPen Left { get; set; }

        public PdfPen Right { get; set; }

        public PdfPen Top { get; set; }

        public PdfPen Bottom { get; set; }
    }

    public class PdfPaddings
    {
        public PdfPaddings(float left, float right, float top, float bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Right { get; set; }

        public float Top { get; set; }

        public float Bottom { get; set; }
    }
}
