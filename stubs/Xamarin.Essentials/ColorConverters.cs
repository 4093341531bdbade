// Stand-in for Xamarin.Essentials ColorConverters: hex colour text to System.Drawing.Color, computed
// for real. Takes RGB, ARGB, RRGGBB and AARRGGBB, with or without a leading '#'.
using System;
using System.Drawing;
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class ColorConverters
    {
        public static Color FromHex(string hex)
        {
            if (hex == null)
                throw new ArgumentNullException(nameof(hex));
            var digits = hex.Trim().TrimStart('#');
            if (digits.Length == 3 || digits.Length == 4)
            {
                // Short forms: each digit doubles, "F80" is "FF8800".
                var doubled = string.Empty;
                foreach (var c in digits)
                    doubled += new string(c, 2);
                digits = doubled;
            }
            if (digits.Length == 6)
                digits = "FF" + digits;
            if (digits.Length != 8 || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
                throw new ArgumentException("Not a hex colour: " + hex, nameof(hex));
            return Color.FromArgb(unchecked((int)argb));
        }
    }
}
