// Stand-in for ESCPOS_NET.Emitters (ESCPOS_NET, not served here): the command emitter interface, the EPSON
// emitter producing real ESC/POS bytes, and the style / barcode enums the printing code passes to it.
using System;
using System.Collections.Generic;

namespace ESCPOS_NET.Emitters
{
    /// <summary>Print modes of ESC ! n; the values are the bits of n.</summary>
    [Flags]
    public enum PrintStyle
    {
        None = 0,
        FontB = 1,
        Bold = 8,
    }

    /// <summary>Barcode systems of GS k m (function B); the values are m.</summary>
    public enum BarcodeType
    {
        UPC_A = 65,
        UPC_E = 66,
        JAN13_EAN13 = 67,
        JAN8_EAN8 = 68,
        CODE39 = 69,
        ITF = 70,
        CODABAR_NW_7 = 71,
        CODE93 = 72,
        CODE128 = 73,
    }

    /// <summary>The starting code set of a CODE128 barcode, written as "{A", "{B" or "{C" before the data.</summary>
    public enum BarcodeCode
    {
        Code_A = 'A',
        Code_B = 'B',
        Code_C = 'C',
    }

    public interface ICommandEmitter
    {
        byte[] PrintLine(string line = null);
        byte[] SetStyles(PrintStyle styles);
        byte[] PrintBarcode(BarcodeType type, string barcode, BarcodeCode code = BarcodeCode.Code_B);
        byte[] CenterAlign();
        byte[] LeftAlign();
        byte[] RightAlign();
        byte[] ResetLineSpacing();
        byte[] FeedLines(int lineCount);
    }

    /// <summary>
    /// Builds ESC/POS command bytes as EPSON printers read them. Text is written one byte per character
    /// (characters above U+00FF become '?'), so a string holding bytes mapped through Latin-1 reaches the
    /// printer unchanged.
    /// </summary>
    public class EPSON : ICommandEmitter
    {
        private const byte Esc = 0x1B;
        private const byte Gs = 0x1D;
        private const byte Lf = 0x0A;

        public virtual byte[] PrintLine(string line = null)
        {
            var text = ToBytes(line);
            var bytes = new byte[text.Length + 1];
            Buffer.BlockCopy(text, 0, bytes, 0, text.Length);
            bytes[text.Length] = Lf;
            return bytes;
        }

        public virtual byte[] SetStyles(PrintStyle styles) => new[] { Esc, (byte)'!', (byte)styles };

        public virtual byte[] LeftAlign() => new[] { Esc, (byte)'a', (byte)0 };

        public virtual byte[] CenterAlign() => new[] { Esc, (byte)'a', (byte)1 };

        public virtual byte[] RightAlign() => new[] { Esc, (byte)'a', (byte)2 };

        public virtual byte[] ResetLineSpacing() => new[] { Esc, (byte)'2' };

        public virtual byte[] FeedLines(int lineCount)
        {
            if (lineCount < 0 || lineCount > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(lineCount), "ESC d takes 0 to 255 lines.");
            }
            return new[] { Esc, (byte)'d', (byte)lineCount };
        }

        /// <summary>
        /// Human-readable text below the bars (GS H 2), then GS k m n data. CODE128 data starts with its
        /// code set selector.
        /// </summary>
        public virtual byte[] PrintBarcode(BarcodeType type, string barcode, BarcodeCode code = BarcodeCode.Code_B)
        {
            if (barcode is null)
            {
                throw new ArgumentNullException(nameof(barcode));
            }
            var data = type == BarcodeType.CODE128
                ? "{" + (char)code + barcode
                : barcode;
            var dataBytes = ToBytes(data);
            if (dataBytes.Length > 255)
            {
                throw new ArgumentException("Barcode data is longer than 255 bytes.", nameof(barcode));
            }

            var bytes = new List<byte> { Gs, (byte)'H', 2, Gs, (byte)'k', (byte)type, (byte)dataBytes.Length };
            bytes.AddRange(dataBytes);
            return bytes.ToArray();
        }

        private static byte[] ToBytes(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Array.Empty<byte>();
            }
            var bytes = new byte[text.Length];
            for (var i = 0; i < text.Length; i++)
            {
                bytes[i] = text[i] <= 0xFF ? (byte)text[i] : (byte)'?';
            }
            return bytes;
        }
    }
}
