// Stand-in for Syncfusion.Pdf.Graphics.PdfGraphics (Syncfusion Essential PDF, paid, not served here): what is
// drawn on a page or a page template, kept as drawing steps in the page's coordinates and replayed through
// PdfSharpCore when the document is saved.
using System;
using System.Collections.Generic;
using PdfSharpCore.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfGraphics
    {
        private readonly List<Action<XGraphics, double, double>> _steps = new List<Action<XGraphics, double, double>>();

        internal PdfGraphics()
        {
        }

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            if (image is null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            _steps.Add((g, dx, dy) => g.DrawImage(image.XImage, dx + x, dy + y, width, height));
        }

        internal void DrawText(string text, PdfFont font, PdfBrush brush, float x, float y)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            var xFont = font.XFont;
            var xBrush = (brush ?? PdfBrushes.Black).XBrush;
            _steps.Add((g, dx, dy) => g.DrawString(text, xFont, xBrush, dx + x, dy + y, XStringFormats.TopLeft));
        }

        internal void DrawLine(PdfPen pen, float x1, float y1, float x2, float y2)
        {
            if (pen is null || !pen.IsVisible)
            {
                return;
            }
            var xPen = pen.XPen;
            _steps.Add((g, dx, dy) => g.DrawLine(xPen, dx + x1, dy + y1, dx + x2, dy + y2));
        }

        internal void FillRectangle(PdfBrush brush, float x, float y, float width, float height)
        {
            if (brush is null)
            {
                return;
            }
            var xBrush = brush.XBrush;
            _steps.Add((g, dx, dy) => g.DrawRectangle(xBrush, dx + x, dy + y, width, height));
        }

        /// <summary>Replays the drawing steps with the origin moved to (offsetX, offsetY).</summary>
        internal void Render(XGraphics graphics, double offsetX, double offsetY)
        {
            foreach (var step in _steps)
            {
                step(graphics, offsetX, offsetY);
            }
        }
    }
}
