/*
 * Builds a receipt as an ordered list of ESC/POS byte segments from an EPSON emitter, then joins
 * them. Because the constructor is private, builders come only from NewCommand. NewCommand first
 * resets styles, line spacing and alignment, then prints a 48-space line. GetBytes appends a style
 * reset and four line feeds before combining the segments. Text is turned into a string of GBK
 * bytes, one per char, so widths and splitting count printer columns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;

namespace Alvevo.Arclight.Base.Core.Services;
    
public class PrintCommandBuilder
{
    private static ICommandEmitter Emitter { get; } = new EPSON();
    private readonly IList<byte[]> _commandBytes = new List<byte[]>();

    private PrintCommandBuilder()
    {
    }

    public static PrintCommandBuilder NewCommand()
    {
        var builder = new PrintCommandBuilder();
        builder.SetStyles(PrintStyle.None)
            .ResetLineSpacing()
            .LeftAlign();
        builder.PrintLine(string.Empty.PadRight(48));
        return builder;
    }

    public byte[] GetBytes()
    {
        SetStyles(PrintStyle.None);
        FeedLines(4);
        // Each call appends the closing reset and feeds again, so a second call returns longer
        // output.
        return ByteSplicer.Combine(_commandBytes.ToArray());
    }

    public PrintCommandBuilder PrintLine(string text = null, WidthOption? widthOption = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            _commandBytes.Add(Emitter.PrintLine(string.Empty));
        }
        else
        {
            // The encoding is done before splitting, so chunk widths count GBK bytes: each Chinese
            // character uses two columns, which matches the printer's cell width. Chunk boundaries
            // fall between characters.
            foreach (var item in GetSimplifiedChineseFriendlyEncodedText(text).SafeSplit("\n"))
            {
                if (widthOption is null)
                {
                    _commandBytes.Add(Emitter.PrintLine(item));
                }
                else
                {
                    // The enum's numeric value is the column count for each chunk.
                    foreach (var line in SplitGbkToChunks(item, (int)widthOption.Value))
                    {
                        _commandBytes.Add(Emitter.PrintLine(line));
                    }
                }
            }
        }
        return this;
    }

    private static IEnumerable<string> SplitGbkToChunks(string text, int width)
    {
        var chunks = new List<string>();
        var start = 0;
        var i = 0;
        while (i < text.Length)
        {
            // A char in 0x81–0xFE is a GBK lead byte and takes two columns together with the next
            // char, unless it is the last char. With width 3 and "A中B C" encoded as the five chars
            // A, lead, trail, B, C: A fills 1 column and the pair reaches 3. B would make 4, so
            // "A中" is cut and "BC" follows. A pair wider than the width still becomes its own
            // chunk because i > start.
            var size = text[i] >= 0x81 && text[i] <= 0xFE && i + 1 < text.Length ? 2 : 1;
            if (i + size - start > width && i > start)
            {
                chunks.Add(text.Substring(start, i - start));
                start = i;
            }
            i += size;
        }
        if (start < text.Length)
        {
            chunks.Add(text.Substring(start));
        }
        return chunks;
    }

    private static string GetSimplifiedChineseFriendlyEncodedText(string text)
    {
        var gbkEncoding = Encoding.GetEncoding("GBK");
        var isoEncoding = Encoding.GetEncoding("ISO-8859-1");

        // ISO-8859-1 maps each byte 0–255 to the char with the same code, so the returned string
        // holds the GBK bytes unchanged, one per char.
        var bytes = gbkEncoding.GetBytes(text);

        return isoEncoding.GetString(bytes);
    }

    public PrintCommandBuilder PrintLines(IList<string> lines, WidthOption? widthOption = null)
    {
        foreach (var line in lines)
        {
            PrintLine(line, widthOption);
        }
        return this;
    }

    public PrintCommandBuilder SetStyles(PrintStyle printStyle)
    {
        _commandBytes.Add(Emitter.SetStyles(printStyle));
        return this;
    }

    public PrintCommandBuilder PrintBarcode(BarcodeType type, string barcode, BarcodeCode code = BarcodeCode.Code_B)
    {
        _commandBytes.Add(Emitter.PrintBarcode(type, barcode, code));
        return this;
    }

    public PrintCommandBuilder PrintSeparator(WidthOption widthOption)
    {
        // Prints as many dashes as the enum's numeric value.
        _commandBytes.Add(Emitter.PrintLine(string.Empty.PadRight((int)widthOption, '-')));
        return this;
    }

    public PrintCommandBuilder CenterAlign()
    {
        _commandBytes.Add(Emitter.CenterAlign());
        return this;
    }

    public PrintCommandBuilder LeftAlign()
    {
        _commandBytes.Add(Emitter.LeftAlign());
        return this;
    }

    public PrintCommandBuilder RightAlign()
    {
        _commandBytes.Add(Emitter.RightAlign());
        return this;
    }

    public PrintCommandBuilder ResetLineSpacing()
    {
        _commandBytes.Add(Emitter.ResetLineSpacing());
        return this;
    }

    public PrintCommandBuilder FeedLines(int count = 1)
    {
        _commandBytes.Add(Emitter.FeedLines(count));
        return this;
    }
}
