// Stand-in for the Syncfusion.Pdf.Graphics brushes and pens (Syncfusion Essential PDF, paid, not served here):
// solid colours for text, fills and cell borders.
using PdfSharpCore.Drawing;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public abstract class PdfBrush
    {
        internal abstract XBrush XBrush { get; }
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        internal override XBrush XBrush => new XSolidBrush(XColor.FromArgb(Color.A, Color.R, Color.G, Color.B));
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black => new PdfSolidBrush(Color.FromArgb(255, 0, 0, 0));

        public static PdfBrush Red => new PdfSolidBrush(Color.FromArgb(255, 255, 0, 0));
    }

    /// <summary>
    /// Color and width are fixed when this stub's pen is built, unlike Syncfusion's PdfPen, whose
    /// Color and Width can be set afterwards.
    /// </summary>
    public class PdfPen
    {
        public PdfPen(Color color, float width = 1f)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; }

        public float Width { get; }

        /// <summary>A fully transparent pen draws nothing.</summary>
        internal bool IsVisible => Color.A != 0 && Width > 0;

        internal XPen XPen => new XPen(XColor.FromArgb(Color.A, Color.R, Color.G, Color.B), Width);
    }

    public static class PdfPens
    {
        public static PdfPen Black => new PdfPen(Color.FromArgb(255, 0, 0, 0));

        public static PdfPen Transparent => new PdfPen(Color.FromArgb(0, 255, 255, 255));
    }
}
