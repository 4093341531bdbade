/*
 * Builds the item template for EPOD add-ons in the checkout add-ons control. Each item shows a
 * scan button until its view model reports a scanned QR code, and then shows the code image, the
 * user's name and the scan date and time instead. All bindings read from the item's view model,
 * which also switches the spacers on and off.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        private static DataTemplate CreateEpodAddonTemplate()
        {
            // The factory runs once for each rendered item, so every item gets its own controls
            // and bindings.
            return new DataTemplate(() =>
            {
                var topSpacing = new BoxView { HeightRequest = 16, BackgroundColor = Color.Transparent };
                topSpacing.SetBinding(VisualElement.IsVisibleProperty, nameof(CheckoutAddonEpodItemViewModel.ShouldAddTopSpacing));

                var scanButton = new Button();
                scanButton.SetBinding(Button.CommandProperty, nameof(CheckoutAddonEpodItemViewModel.GoToQrScanningPageCommand));
                // The self path passes the whole item view model as the command parameter, so the
                // command receives the item it was invoked from.
                scanButton.SetBinding(Button.CommandParameterProperty, Binding.SelfPath);
                // The inversion keeps the button and the scanned details apart: false shows the
                // button, and true shows the details.
                scanButton.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(nameof(CheckoutAddonEpodItemViewModel.HasScannedQrCode), converter: new InvertedBoolConverter()));

                var qrCodeImage = new Image { HeightRequest = 120, WidthRequest = 120 };
                qrCodeImage.SetBinding(Image.SourceProperty, nameof(CheckoutAddonEpodItemViewModel.QrCodeImage));

                var userFullNameLabel = new Label();
                userFullNameLabel.SetBinding(Label.TextProperty, nameof(CheckoutAddonEpodItemViewModel.UserFullName));

                var scanDateLabel = new Label();
                scanDateLabel.SetBinding(Label.TextProperty,
                    new Binding(nameof(CheckoutAddonEpodItemViewModel.DateTimeOfScanningEpodQrCode), stringFormat: "{0:dd MMM yyyy}"));

                var scanTimeLabel = new Label();
                // Both labels read the same timestamp. A scan at 14:05 shows here as 02:05 PM,
                // because hh is the 12-hour clock and tt is the culture's AM/PM designator.
                scanTimeLabel.SetBinding(Label.TextProperty,
                    new Binding(nameof(CheckoutAddonEpodItemViewModel.DateTimeOfScanningEpodQrCode), stringFormat: "{0:hh:mm tt}"));

                var scannedDetails = new StackLayout
                {
                    Children = { qrCodeImage, userFullNameLabel, scanDateLabel, scanTimeLabel }
                };
                scannedDetails.SetBinding(VisualElement.IsVisibleProperty, nameof(CheckoutAddonEpodItemViewModel.HasScannedQrCode));

                var bottomSpacing = new BoxView { HeightRequest = 16, BackgroundColor = Color.Transparent };
                bottomSpacing.SetBinding(VisualElement.IsVisibleProperty, nameof(CheckoutAddonEpodItemViewModel.ShouldAddBottomSpacing));

                return new StackLayout
                {
                    Children = { topSpacing, scanButton, scannedDetails, bottomSpacing }
                };
            });
        }
    }
}
