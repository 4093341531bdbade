using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Converters
{
    /// <summary>
    /// Greys a button out while its page is busy: true gives the disabled grey, false the primary
    /// colour of the app theme. Usable as a markup extension, as the pages do.
    /// </summary>
    public class BusyBackgroundConverter : BaseValueConverter<bool, Color>, IMarkupExtension
    {
        protected override Color Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value)
            {
                return Color.LightGray;
            }

            return Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("PrimaryColor", out var primary) && primary is Color primaryColour
                ? primaryColour
                : Color.Default;
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
