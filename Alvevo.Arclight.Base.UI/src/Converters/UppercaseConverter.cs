/*
 * Turns a bound string into uppercase through the typed Convert of the base converter.
 */
using System.Globalization;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Converts a string to uppercase.
    /// </summary>
    public class UppercaseConverter : BaseValueConverter<string, string>
    {
        protected override string Convert(string value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Uses the current culture's casing rules.
            return value.ToUpper();
        }
    }
}
