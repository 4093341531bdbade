using System.Globalization;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Colours a customer's credit status: active green, warning amber, blocked red; any other
    /// status takes the colour named first in the parameter ("PrimaryTextColor|CreditStatus").
    /// </summary>
    public class CustomerColorConverter : BaseValueConverter<string, Color>
    {
        protected override Color Convert(string value, System.Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case WpUser.CreditStatusActive: return ResourceColor.Get("SuccessColor");
                case WpUser.CreditStatusWarning: return ResourceColor.Get("WarningColor");
                case WpUser.CreditStatusBlocked: return ResourceColor.Get("DangerColor");
                default: return ResourceColor.Get(parameter?.ToString().Split('|')[0] ?? "PrimaryTextColor");
            }
        }
    }
}
