/*
 * Formats a DateTime as display text after moving it to local time.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.Utils;

namespace Alvevo.Arclight.Base.UI.Converters
{
    public class DateConverter : BaseValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            value = value.ToLocalTime();
            // A true bool parameter hides the time; a non-bool parameter throws, and the base
            // class then returns null.
            var hideTime = parameter != null && (bool)parameter;
            return DateTimeUtil.GetDateString(value,  hideTime);
        }
    }
}
