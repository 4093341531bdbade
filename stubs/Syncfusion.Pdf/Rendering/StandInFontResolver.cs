// Stand-in internals for Syncfusion Essential PDF fonts (paid, not served here): PdfSharpCore needs TrueType data
// for every font, so the standard PDF families are served from the machine's TrueType fonts (Liberation or DejaVu
// as the metric-alike faces) and PdfTrueTypeFont streams are served from their own bytes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Fonts;

namespace Syncfusion.Pdf.Rendering
{
    internal class StandInFontResolver : IFontResolver
    {
        internal const string TimesRomanFamily = "SfStd-TimesRoman";
        internal const string HelveticaFamily = "SfStd-Helvetica";
        internal const string CourierFamily = "SfStd-Courier";
        internal const string CjkFallbackFamily = "SfStd-CjkFallback";
        private const string TrueTypePrefix = "SfTtf-";

        private static readonly object SetupLock = new object();
        private static StandInFontResolver _instance;

        // Candidate files per family: regular, bold, italic, bold italic.
        private static readonly Dictionary<string, string[][]> Candidates = new Dictionary<string, string[][]>
        {
            [TimesRomanFamily] = new[]
            {
                new[] { "LiberationSerif-Regular.ttf", "DejaVuSerif.ttf", "times.ttf", "Times New Roman.ttf" },
                new[] { "LiberationSerif-Bold.ttf", "DejaVuSerif-Bold.ttf", "timesbd.ttf", "Times New Roman Bold.ttf" },
                new[] { "LiberationSerif-Italic.ttf", "DejaVuSerif-Italic.ttf", "timesi.ttf", "Times New Roman Italic.ttf" },
                new[] { "LiberationSerif-BoldItalic.ttf", "DejaVuSerif-BoldItalic.ttf", "timesbi.ttf", "Times New Roman Bold Italic.ttf" },
            },
            [HelveticaFamily] = new[]
            {
                new[] { "LiberationSans-Regular.ttf", "DejaVuSans.ttf", "arial.ttf", "Arial.ttf" },
                new[] { "LiberationSans-Bold.ttf", "DejaVuSans-Bold.ttf", "arialbd.ttf", "Arial Bold.ttf" },
                new[] { "LiberationSans-Italic.ttf", "DejaVuSans-Oblique.ttf", "ariali.ttf", "Arial Italic.ttf" },
                new[] { "LiberationSans-BoldItalic.ttf", "DejaVuSans-BoldOblique.ttf", "arialbi.ttf", "Arial Bold Italic.ttf" },
            },
            [CourierFamily] = new[]
            {
                new[] { "LiberationMono-Regular.ttf", "DejaVuSansMono.ttf", "cour.ttf", "Courier New.ttf" },
                new[] { "LiberationMono-Bold.ttf", "DejaVuSansMono-Bold.ttf", "courbd.ttf", "Courier New Bold.ttf" },
                new[] { "LiberationMono-Italic.ttf", "DejaVuSansMono-Oblique.ttf", "couri.ttf", "Courier New Italic.ttf" },
                new[] { "LiberationMono-BoldItalic.ttf", "DejaVuSansMono-BoldOblique.ttf", "courbi.ttf", "Courier New Bold Italic.ttf" },
            },
            [CjkFallbackFamily] = new[]
            {
                new[] { "DroidSansFallbackFull.ttf", "DroidSansFallback.ttf", "msjh.ttf", "simhei.ttf" },
                new string[0],
                new string[0],
                new string[0],
            },
        };

        private readonly ConcurrentDictionary<string, byte[]> _faces = new ConcurrentDictionary<string, byte[]>();
        private readonly Lazy<Dictionary<string, string>> _systemFontFiles = new Lazy<Dictionary<string, string>>(FindSystemFontFiles);

        public string DefaultFontName => HelveticaFamily;

        /// <summary>Installs the resolver into PdfSharpCore once.</summary>
        internal static StandInFontResolver Instance
        {
            get
            {
                lock (SetupLock)
                {
                    if (_instance is null)
                    {
                        _instance = new StandInFontResolver();
                        GlobalFontSettings.FontResolver = _instance;
                    }
                    return _instance;
                }
            }
        }

        /// <summary>Registers the bytes of a TrueType font and returns the family name that draws with it.</summary>
        internal string RegisterTrueType(byte[] fontData)
        {
            var family = TrueTypePrefix + Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(fontData))
                .Replace('/', '_').Replace('+', '-').TrimEnd('=');
            _faces.TryAdd(family, fontData);
            return family;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (familyName.StartsWith(TrueTypePrefix, StringComparison.Ordinal) && _faces.ContainsKey(familyName))
            {
                return new FontResolverInfo(familyName, isBold, isItalic);
            }

            if (!Candidates.ContainsKey(familyName))
            {
                familyName = HelveticaFamily;
            }
            // Bold is bit 1 and italic bit 2, matching the candidate order (bold italic = 3).
            var wanted = (isBold ? 1 : 0) + (isItalic ? 2 : 0);
            var path = FindFile(familyName, wanted);
            if (path != null)
            {
                return new FontResolverInfo(path);
            }
            // The styled face is missing: draw the regular face with simulated bold / italic.
            path = FindFile(familyName, 0)
                ?? (familyName == HelveticaFamily ? null : FindFile(HelveticaFamily, 0))
                ?? FindFile(TimesRomanFamily, 0)
                ?? FindFile(CourierFamily, 0)
                ?? _systemFontFiles.Value.Values.OrderBy(p => p, StringComparer.Ordinal).FirstOrDefault();
            // With no TrueType file found this stub throws. Syncfusion's standard fonts need no
            // installed font. Here text widths follow whichever file is found, so lines may wrap
            // differently than with Syncfusion's standard-font metrics.
            if (path is null)
            {
                throw new InvalidOperationException(
                    "No TrueType font was found on this machine for PDF text (looked under " + string.Join(", ", FontDirectories()) + ").");
            }
            return new FontResolverInfo(path, isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return _faces.GetOrAdd(faceName, File.ReadAllBytes);
        }

        internal bool HasFamily(string familyName) => FindFile(familyName, 0) != null;

        private string FindFile(string familyName, int style)
        {
            foreach (var fileName in Candidates[familyName][style])
            {
                if (_systemFontFiles.Value.TryGetValue(fileName.ToLowerInvariant(), out var path))
                {
                    return path;
                }
            }
            return null;
        }

        private static IEnumerable<string> FontDirectories()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return new[]
            {
                "/usr/share/fonts",
                "/usr/local/share/fonts",
                Path.Combine(home, ".fonts"),
                Path.Combine(home, ".local", "share", "fonts"),
                "/system/fonts",
                "/Library/Fonts",
                "/System/Library/Fonts",
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
            }.Where(d => !string.IsNullOrEmpty(d)).Distinct();
        }

        private static Dictionary<string, string> FindSystemFontFiles()
        {
            var files = new Dictionary<string, string>();
            foreach (var directory in FontDirectories().Where(Directory.Exists))
            {
                try
                {
                    foreach (var file in Directory.EnumerateFiles(directory, "*.ttf", SearchOption.AllDirectories))
                    {
                        var key = Path.GetFileName(file).ToLowerInvariant();
                        if (!files.ContainsKey(key))
                        {
                            files[key] = file;
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // An unreadable font folder is skipped.
                }
            }
            return files;
        }
    }
}
