/*
 * Provides a shared colour palette of System.Drawing colours, each built from a hex string through
 * Xamarin.Essentials ColorConverters.FromHex. Because the fields are static readonly, every value
 * is created once when the class is first used, and callers cannot reassign it.
 */
using System.Drawing;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.Core.Enums
{
    public static class ColorStyle
    {

        public static readonly Color PrimaryColor = ColorConverters.FromHex("285FAA");
        public static readonly Color SecondaryColor = ColorConverters.FromHex("82BE3A");
        public static readonly Color TertiaryColor = ColorConverters.FromHex("82F0FF");
        /// <summary>
        /// Danger and DangerColor are separate fields built from different hex strings, so changing
        /// one leaves the other as it is.
        /// </summary>
        public static readonly Color Danger = ColorConverters.FromHex("CC0000");
        public static readonly Color SuccessColor = ColorConverters.FromHex("00B187");
        /// <summary>
        /// Unlike its neighbours, WarningColor is given as eight hex digits rather than six, and
        /// FromHex decides how the extra digits are read.
        /// </summary>
        public static readonly Color WarningColor = ColorConverters.FromHex("FFFF8C00");
        public static readonly Color DangerColor = ColorConverters.FromHex("FC6565");
        public static readonly Color Black = ColorConverters.FromHex("000000");
        public static readonly Color DangerBackgroundColor = ColorConverters.FromHex("FFEAED");
        public static readonly Color CorrectItemBackgroundColor = ColorConverters.FromHex("E1F6F1");
        public static readonly Color WhiteColor = ColorConverters.FromHex("FFFFFF");
        public static readonly Color BlueBadgeColor = ColorConverters.FromHex("3E9DF0");
        public static readonly Color YellowBadgeColor = ColorConverters.FromHex("FFB200");
        public static readonly Color VeryLightGreyColor = ColorConverters.FromHex("E0E0E0");
        public static readonly Color LightWarningColor = ColorConverters.FromHex("FFF7EB");
        public static readonly Color LightDangerColor = ColorConverters.FromHex("FFF8F8");
        /// <summary>
        /// The two header gradient colours are independent fields; only their numbered names link
        /// them.
        /// </summary>
        public static readonly Color HeaderGradientColor1 = ColorConverters.FromHex("515dd6");
        public static readonly Color HeaderGradientColor2 = ColorConverters.FromHex("549cea");
        public static readonly Color Gray300 = ColorConverters.FromHex("ced2d9");
    }
}
