using System;
using System.Globalization;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Passes a flag through as a bool (a missing value is false), in both directions (ItemDetailsPage).
    /// </summary>
    public class BoolConverter : BaseValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        protected override bool ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
