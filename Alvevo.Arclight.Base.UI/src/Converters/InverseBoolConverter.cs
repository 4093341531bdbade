/*
 * Negates a bool in both directions, so a two-way binding stays consistent; a null source gets
 * false from the base class, not true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    public class InverseBoolConverter : BaseValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }

        protected override bool ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
