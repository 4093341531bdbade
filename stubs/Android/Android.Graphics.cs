// Stand-in for Android.Graphics, Android.Content.Res and Android.Media of Mono.Android (no Android here):
// colours as ARGB values, resource lookups from AndroidHost, the media scanner.
using System;
using System.Globalization;
using Android.Content;
using Android.StandIn;

namespace Android.Graphics
{
    /// <summary>An ARGB colour; converts to and from the int form Android APIs take.</summary>
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(byte r, byte g, byte b) : this(255, r, g, b)
        {
        }

        public Color(int a, int r, int g, int b)
        {
            _argb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Transparent => new Color(0);

        public int ToArgb() => _argb;

        public static Color Argb(int a, int r, int g, int b) => new Color(a, r, g, b);

        public static Color Rgb(int r, int g, int b) => new Color(255, r, g, b);

        /// <summary>#RRGGBB or #AARRGGBB, as Android's Color.parseColor.</summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString?.Trim().TrimStart('#') ?? "";
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                throw new ArgumentException("Unknown color: " + colorString);
            if (hex.Length == 6)
                value |= 0xFF000000;
            return new Color(unchecked((int)value));
        }

        public static implicit operator int(Color color) => color._argb;

        public static implicit operator Color(int argb) => new Color(argb);

        public override string ToString() => "#" + ((uint)_argb).ToString("X8");
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resource values (filled by the host from the app's Resources/values).</summary>
    public class Resources : Java.Lang.Object
    {
        public string GetString(int id) => global::Android.App.Application.Context.GetString(id);

        public Android.Graphics.Color GetColor(int id) => global::Android.App.Application.Context.GetColor(id);
    }
}

namespace Android.Media
{
    public interface IOnScanCompletedListener
    {
        void OnScanCompleted(string path, Android.Net.Uri uri);
    }

    /// <summary>Makes new files visible to other apps; here files are visible already.</summary>
    public static class MediaScannerConnection
    {
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths ?? new string[0])
                callback?.OnScanCompleted(path, Android.Net.Uri.FromFile(new Java.IO.File(path)));
        }
    }
}
