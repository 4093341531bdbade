using System.Globalization;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Shows an element only when its text is not empty.
    /// </summary>
    public class StringToVisibilityConverter : BaseValueConverter<string, bool>
    {
        protected override bool Convert(string value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
