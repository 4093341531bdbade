using System.Globalization;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Enabled (true) gives the main text colour, otherwise the disabled gray.
    /// </summary>
    public class EnabledColorConverter : BaseValueConverter<bool, Color>
    {
        protected override Color Convert(bool value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return ResourceColor.Get(value ? "DarkGray" : "LightGray");
        }
    }
}
