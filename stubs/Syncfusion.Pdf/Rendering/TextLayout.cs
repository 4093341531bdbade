// Stand-in internals for Syncfusion Essential PDF text layout (paid, not served here): measuring with PdfSharpCore
// and breaking text into lines that fit a width, at spaces or, for words (and CJK runs) wider than the line,
// between characters.
using System.Collections.Generic;
using PdfSharpCore.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Rendering
{
    internal static class TextLayout
    {
        private static readonly object MeasureLock = new object();
        private static XGraphics _measureContext;

        internal static float MeasureWidth(string text, PdfFont font)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0f;
            }
            var xFont = font.XFont;
            lock (MeasureLock)
            {
                if (_measureContext is null)
                {
                    _measureContext = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
                }
                return (float)_measureContext.MeasureString(text, xFont).Width;
            }
        }

        /// <summary>The lines of the text: one per line break, and with wrapping also wherever the width is reached.</summary>
        internal static List<string> BreakLines(string text, PdfFont font, float width, bool wrap)
        {
            var lines = new List<string>();
            foreach (var paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                if (!wrap || width <= 0 || MeasureWidth(paragraph, font) <= width)
                {
                    lines.Add(paragraph);
                    continue;
                }

                var line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (MeasureWidth(candidate, font) <= width)
                    {
                        line = candidate;
                        continue;
                    }
                    if (line.Length > 0)
                    {
                        lines.Add(line);
                    }
                    line = word;
                    // A word wider than the line is broken between characters.
                    while (line.Length > 1 && MeasureWidth(line, font) > width)
                    {
                        var fit = 1;
                        while (fit < line.Length && MeasureWidth(line.Substring(0, fit + 1), font) <= width)
                        {
                            fit++;
                        }
                        lines.Add(line.Substring(0, fit));
                        line = line.Substring(fit);
                    }
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
