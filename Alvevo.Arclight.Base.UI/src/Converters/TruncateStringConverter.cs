using System.Globalization;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Cuts a text to the length given as the parameter (default 30) and ends it with "...".
    /// </summary>
    public class TruncateStringConverter : BaseValueConverter<string, string>
    {
        protected override string Convert(string value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var length = int.TryParse(parameter?.ToString(), out var max) ? max : 30;
            return value.Length <= length ? value : value.Substring(0, length) + "...";
        }
    }
}
