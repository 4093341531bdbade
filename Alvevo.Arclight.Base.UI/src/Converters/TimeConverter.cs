/*
 * Turns a bound DateTime into display text through the ToTimeDisplay extension method.
 */
using System;
using System.Globalization;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Shows the time of a date.
    /// </summary>
    public class TimeConverter : BaseValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding's culture is not passed on, so ToTimeDisplay alone decides the format.
            return value.ToTimeDisplay();
        }
    }
}
