// Stand-in for Syncfusion.Pdf.Graphics.PdfTextElement, PdfStringFormat and PdfLayoutResult (Syncfusion Essential
// PDF, paid, not served here): a block of text laid out in a rectangle of a page, wrapped at words, and where the
// layout ended.
using System;
using System.Linq;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Rendering;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfWordWrapType
    {
        None,
        Word,
    }

    public class PdfStringFormat
    {
        public PdfWordWrapType WordWrap { get; set; } = PdfWordWrapType.Word;

        /// <summary>When set, only lines that fit whole into the layout height are drawn.</summary>
        public bool LineLimit { get; set; } = true;
    }

    public class PdfLayoutResult
    {
        public PdfLayoutResult(PdfPage page, RectangleF bounds)
        {
            Page = page;
            Bounds = bounds;
        }

        /// <summary>The page where the layout ended.</summary>
        public PdfPage Page { get; }

        /// <summary>The area used on that page, in its client coordinates.</summary>
        public RectangleF Bounds { get; }
    }

    public class PdfTextElement
    {
        internal static readonly PdfFont DefaultFont = new PdfStandardFont(PdfFontFamily.Helvetica, 8f);

        public PdfTextElement(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public PdfFont Font { get; set; }

        public PdfBrush Brush { get; set; }

        public PdfStringFormat StringFormat { get; set; }

        /// <summary>Draws the text inside the rectangle (a zero height leaves the height open).</summary>
        public PdfLayoutResult Draw(PdfPage page, RectangleF layoutRectangle)
        {
            if (page is null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            var font = Font ?? DefaultFont;
            var format = StringFormat ?? new PdfStringFormat();
            var lines = TextLayout.BreakLines(Text, font, layoutRectangle.Width, format.WordWrap != PdfWordWrapType.None);
            var lineHeight = font.Height;
            if (format.LineLimit && layoutRectangle.Height > 0)
            {
                var fitting = (int)Math.Floor(layoutRectangle.Height / lineHeight + 0.001f);
                lines = lines.Take(Math.Max(fitting, 0)).ToList();
            }

            var y = layoutRectangle.Y;
            foreach (var line in lines)
            {
                page.Graphics.DrawText(line, font, Brush, layoutRectangle.X, y);
                y += lineHeight;
            }
            var width = layoutRectangle.Width > 0
                ? layoutRectangle.Width
                : lines.Select(font.MeasureWidth).DefaultIfEmpty(0f).Max();
            return new PdfLayoutResult(page, new RectangleF(layoutRectangle.X, layoutRectangle.Y, width, y - layoutRectangle.Y));
        }
    }
}
