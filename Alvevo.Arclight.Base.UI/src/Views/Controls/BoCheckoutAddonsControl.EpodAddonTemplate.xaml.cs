/*
 * Builds in code the list-item template for an ePOD checkout add-on. The template stacks an
 * optional top gray band, an icon-and-title header, a separator, a scanned-QR block and an
 * optional bottom gray band. Visuals bind by property name to CheckoutAddonEpodItemViewModel
 * members, so they fill in only once an item of that shape becomes the binding context. Styles,
 * colors and converters come through GetResource, which checks this view's resources before the
 * application's.
 */
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoCheckoutAddonsControl : ContentView
    {
        /// <summary>
        /// Each call returns a new DataTemplate whose factory lambda runs per realized item, so
        /// every item gets its own controls and bindings, and resource lookups happen then rather
        /// than when the template object is created.
        /// </summary>
        private DataTemplate CreateEpodAddonTemplate()
        {
            return new DataTemplate(() =>
            {
                var root = new StackLayout
                {
                    Style = GetResource<Style>("templateStackStyle")
                };

                // The negative margins push the band 16 units past each side and 10 above the root
                // stack's content area.
                var topSpacing = new BoxView
                {
                    Margin = new Thickness(-16, -10, -16, 0),
                    BackgroundColor = GetResource<Color>("Gray-200"),
                    HeightRequest = 12,
                    Style = GetResource<Style>("Separator")
                };
                // The band shows only while ShouldAddTopSpacing is true; bottomSpacing does the
                // same with ShouldAddBottomSpacing.
                topSpacing.SetBinding(VisualElement.IsVisibleProperty, nameof(CheckoutAddonEpodItemViewModel.ShouldAddTopSpacing));
                root.Children.Add(topSpacing);

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                header.Children.Add(new Label
                {
                    Padding = new Thickness(0, 0, 8, 0),
                    FontSize = 20,
                    Style = GetResource<Style>("IconFontArclight"),
                    Text = "\uE82F"
                });
                header.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = GetResource<Style>("LabelMain"),
                    Text = "ePOD",
                    VerticalTextAlignment = TextAlignment.Center
                });
                root.Children.Add(header);

                root.Children.Add(new BoxView
                {
                    Style = GetResource<Style>("Separator")
                });

                var scannedLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                // The image-and-details row is hidden until HasScannedQrCode is true, so the
                // badge, user name and scan time stay out of view for unscanned items even though
                // their bindings still evaluate.
                scannedLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(CheckoutAddonEpodItemViewModel.HasScannedQrCode));

                var qrCodeImage = new CachedImage
                {
                    HeightRequest = 120,
                    WidthRequest = 120
                };
                // Whatever QrCodeImage yields is loaded through CachedImage at a fixed 120 by 120
                // request.
                qrCodeImage.SetBinding(CachedImage.SourceProperty, nameof(CheckoutAddonEpodItemViewModel.QrCodeImage));
                scannedLayout.Children.Add(qrCodeImage);

                var detailsLayout = new StackLayout
                {
                    Margin = new Thickness(6, 16, 0, 0)
                };

                var badgeContent = new StackLayout
                {
                    Margin = new Thickness(0, 0, 6, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                badgeContent.Children.Add(new Label
                {
                    Margin = new Thickness(4),
                    Style = GetResource<Style>("IconFontArclight"),
                    Text = "\uE8DE",
                    TextColor = GetResource<Color>("DarkSuccessColor"),
                    VerticalOptions = LayoutOptions.Center
                });
                badgeContent.Children.Add(new Label
                {
                    FontSize = 14,
                    Style = GetResource<Style>("LabelMain"),
                    Text = "Acknowledged",
                    TextColor = GetResource<Color>("DarkSuccessColor"),
                    VerticalTextAlignment = TextAlignment.Center
                });

                // The badge's "Acknowledged" text and success colors are fixed rather than bound;
                // only the parent scannedLayout's visibility controls whether it appears.
                var badge = new SfBorder
                {
                    BackgroundColor = GetResource<Color>("BackgroundSuccessColor"),
                    BorderWidth = 0,
                    Style = GetResource<Style>("SFBorderBadge"),
                    Content = badgeContent
                };
                detailsLayout.Children.Add(badge);

                var userNameLabel = new Label
                {
                    Style = GetResource<Style>("LabelSecondary")
                };
                // If no converter is found under this key, GetResource returns null and the
                // binding passes UserFullName through unconverted.
                userNameLabel.SetBinding(Label.TextProperty, new Binding(
                    nameof(CheckoutAddonEpodItemViewModel.UserFullName),
                    converter: GetResource<IValueConverter>("PrettySlugConverter")));
                detailsLayout.Children.Add(userNameLabel);

                // Date and time both come from DateTimeOfScanningEpodQrCode through two different
                // converters, then are joined with a literal " | " span into one label.
                var dateSpan = new Span();
                dateSpan.SetBinding(Span.TextProperty, new Binding(
                    nameof(CheckoutAddonEpodItemViewModel.DateTimeOfScanningEpodQrCode),
                    converter: GetResource<IValueConverter>("DateConverter")));

                var timeSpan = new Span();
                timeSpan.SetBinding(Span.TextProperty, new Binding(
                    nameof(CheckoutAddonEpodItemViewModel.DateTimeOfScanningEpodQrCode),
                    converter: GetResource<IValueConverter>("TimeConverter")));

                var scanTime = new FormattedString();
                scanTime.Spans.Add(dateSpan);
                scanTime.Spans.Add(new Span { Text = " | " });
                scanTime.Spans.Add(timeSpan);

                detailsLayout.Children.Add(new Label
                {
                    Style = GetResource<Style>("LabelSecondary"),
                    FormattedText = scanTime
                });

                scannedLayout.Children.Add(detailsLayout);
                root.Children.Add(scannedLayout);

                var bottomSpacing = new BoxView
                {
                    Margin = new Thickness(-16, 0, -16, -10),
                    BackgroundColor = GetResource<Color>("Gray-200"),
                    HeightRequest = 12,
                    Style = GetResource<Style>("Separator")
                };
                bottomSpacing.SetBinding(VisualElement.IsVisibleProperty, nameof(CheckoutAddonEpodItemViewModel.ShouldAddBottomSpacing));
                root.Children.Add(bottomSpacing);

                return root;
            });
        }

        /// <summary>
        /// Looks in this control's Resources first, then in Application.Current.Resources. A key
        /// whose value is not a T counts as missing at that level, so lookup falls through to the
        /// application. When nothing matches, it returns default(T): null for Style and
        /// IValueConverter, and the struct's default value for Color.
        /// </summary>
        private T GetResource<T>(string key)
        {
            // Resources is null-checked before TryGetValue is called on it.
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is T localValue)
                return localValue;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value) && value is T appValue)
                return appValue;
            return default(T);
        }
    }
}
