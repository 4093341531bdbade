using System.Globalization;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// True (e.g. overdue) gives the danger colour, otherwise the colour given as the parameter.
    /// </summary>
    public class DangerColorConverter : BaseValueConverter<bool, Color>
    {
        protected override Color Convert(bool value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return value ? ResourceColor.Get("DangerColor") : parameter is Color color ? color : ResourceColor.Get("DarkGray");
        }
    }
}
