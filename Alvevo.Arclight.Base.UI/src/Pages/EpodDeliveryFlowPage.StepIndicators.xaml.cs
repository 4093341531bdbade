/*
 * Draws the round step markers for the delivery flow page. Each marker is a centred grid holding a
 * 12-unit outer dot with a 6-unit inner dot on top, coloured by resource keys looked up first on
 * the page and then on the application.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
        private View CreateActiveStepIndicator()
        {
            return CreateStepIndicator("PrimaryColor", "SecondaryColor");
        }

        private View CreateInactiveStepIndicator()
        {
            return CreateStepIndicator("VeryLightGray", "Gray");
        }

        private View CreateStepIndicator(string outerColorKey, string innerColorKey)
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center
            };
            // Later grid children draw over earlier ones, so the small inner dot must be added
            // after the outer dot to stay visible.
            grid.Children.Add(CreateDot(FindColor(outerColorKey), 12d));
            grid.Children.Add(CreateDot(FindColor(innerColorKey), 6d));
            return grid;
        }

        private static Frame CreateDot(Color color, double size)
        {
            // A corner radius of 24 is well over half of either size, which makes both dots render
            // as circles.
            return new Frame
            {
                Padding = new Thickness(0d),
                BackgroundColor = color,
                CornerRadius = 24f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = size,
                WidthRequest = size
            };
        }

        private Color FindColor(string key)
        {
            // Page-level resources take precedence over application-wide ones with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Color)value;
            }
            // A key missing here too makes the indexer throw rather than fall back to a default
            // colour.
            return (Color)Application.Current.Resources[key];
        }
    }
}
