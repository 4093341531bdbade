using System.Globalization;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Selected (true) gives the primary colour, otherwise light gray.
    /// </summary>
    public class SelectionColorConverter : BaseValueConverter<bool, Color>
    {
        protected override Color Convert(bool value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return ResourceColor.Get(value ? "PrimaryColor" : "LightGray");
        }
    }
}
