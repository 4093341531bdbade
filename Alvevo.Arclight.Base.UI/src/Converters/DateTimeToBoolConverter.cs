/*
 * Yields true when a nullable DateTime holds a value; the base class already turns null into false
 * before this runs.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    public class DateTimeToBoolConverter : BaseValueConverter<DateTime?, bool>
    {
        protected override bool Convert(DateTime? value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        protected override DateTime? ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // Every bool converts back to a null date.
            return null;
        }
    }
}
