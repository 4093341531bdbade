// Stand-in for Xamarin.Essentials DeviceInfo and DeviceDisplay: an Android phone (version from the
// setting ALVEVO_ANDROID_VERSION, default 13) with a 1080x1920 portrait screen at density 3.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// Platform, Idiom, Manufacturer and Model are fixed values here, unlike
        /// Xamarin.Essentials, which reads them from the device it runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static string Manufacturer => "Alvevo";

        public static string Model => "Android stand-in";

        public static string VersionString
        {
            get
            {
                var value = DeviceStandIn.Setting("ALVEVO_ANDROID_VERSION");
                return string.IsNullOrWhiteSpace(value) ? "13" : value.Trim();
            }
        }

        /// <summary>"13" reads as 13.0, as Version needs two parts.</summary>
        public static Version Version
        {
            get
            {
                var text = VersionString;
                if (!text.Contains("."))
                    text += ".0";
                return System.Version.TryParse(text, out var version) ? version : new Version(13, 0);
            }
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public static DevicePlatform Tizen { get; } = new DevicePlatform("Tizen");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;

        DeviceIdiom(string name) => this.name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Desktop { get; } = new DeviceIdiom("Desktop");

        public bool Equals(DeviceIdiom other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }

    public enum DisplayRotation
    {
        Unknown = 0,
        Rotation0 = 1,
        Rotation90 = 2,
        Rotation180 = 3,
        Rotation270 = 4
    }

    /// <summary>Sizes in physical pixels; Density turns them into device-independent units.</summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
            Rotation = rotation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// The screen is set once and never changes, unlike Xamarin.Essentials, whose
        /// MainDisplayInfo reflects the current screen, including rotation.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 3, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    }
}
