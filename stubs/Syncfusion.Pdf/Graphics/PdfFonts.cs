// Stand-in for the Syncfusion.Pdf.Graphics fonts (Syncfusion Essential PDF, paid, not served here): standard
// families and TrueType fonts from a stream, measured and drawn through PdfSharpCore.
using System;
using System.Collections.Concurrent;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Syncfusion.Pdf.Rendering;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica,
        Courier,
        TimesRoman,
    }

    [Flags]
    public enum PdfFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
    }

    public abstract class PdfFont
    {
        private static readonly ConcurrentDictionary<string, XFont> XFonts = new ConcurrentDictionary<string, XFont>();

        protected PdfFont(float size, PdfFontStyle style)
        {
            Size = size;
            Style = style;
        }

        public float Size { get; }

        public PdfFontStyle Style { get; }

        /// <summary>The PdfSharpCore family name this font draws with.</summary>
        internal abstract string FamilyName { get; }

        internal XFont XFont
        {
            get
            {
                _ = StandInFontResolver.Instance;
                var familyName = FamilyName;
                var xStyle = (Style.HasFlag(PdfFontStyle.Bold) ? XFontStyle.Bold : XFontStyle.Regular)
                    | (Style.HasFlag(PdfFontStyle.Italic) ? XFontStyle.Italic : XFontStyle.Regular);
                var size = Math.Max(Size, 0.5f);
                return XFonts.GetOrAdd($"{familyName}|{size}|{xStyle}",
                    _ => new XFont(familyName, size, xStyle, new XPdfFontOptions(PdfFontEncoding.Unicode)));
            }
        }

        /// <summary>The distance between two lines of text, in points.</summary>
        internal float Height => (float)XFont.GetHeight();

        internal float MeasureWidth(string text) => TextLayout.MeasureWidth(text, this);
    }

    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style = PdfFontStyle.Regular)
            : base(size, style)
        {
            FontFamily = fontFamily;
        }

        public PdfFontFamily FontFamily { get; }

        internal override string FamilyName
        {
            get
            {
                switch (FontFamily)
                {
                    case PdfFontFamily.TimesRoman:
                        return StandInFontResolver.TimesRomanFamily;
                    case PdfFontFamily.Courier:
                        return StandInFontResolver.CourierFamily;
                    default:
                        return StandInFontResolver.HelveticaFamily;
                }
            }
        }
    }

    /// <summary>
    /// A TrueType font read from a stream. The stream is read from its start when it can seek, so one stream
    /// may serve several fonts. Without font data (a null or empty stream) a CJK-capable font of the machine is
    /// used when there is one, else the Helvetica stand-in face.
    /// </summary>
    public class PdfTrueTypeFont : PdfFont
    {
        private readonly string _familyName;

        public PdfTrueTypeFont(Stream fontStream, float size, PdfFontStyle style = PdfFontStyle.Regular)
            : base(size, style)
        {
            var resolver = StandInFontResolver.Instance;
            var data = ReadAll(fontStream);
            if (data != null && data.Length > 0)
            {
                _familyName = resolver.RegisterTrueType(data);
            }
            else
            {
                _familyName = resolver.HasFamily(StandInFontResolver.CjkFallbackFamily)
                    ? StandInFontResolver.CjkFallbackFamily
                    : StandInFontResolver.HelveticaFamily;
            }
        }

        internal override string FamilyName => _familyName;

        private static byte[] ReadAll(Stream stream)
        {
            if (stream is null)
            {
                return null;
            }
            lock (stream)
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    return copy.ToArray();
                }
            }
        }
    }
}
