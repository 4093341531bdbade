using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Shows an element only when its value is not set (ItemDetailsPage).
    /// </summary>
    public class IsNullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
