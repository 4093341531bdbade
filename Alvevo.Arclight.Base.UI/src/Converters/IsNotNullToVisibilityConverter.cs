using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Shows an element only when its value is set (ItemDetailsPage).
    /// </summary>
    public class IsNotNullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
