/*
 * Builds in code the view tree for one ePOD entry of a data template. It has a header with an
 * icon, a title and a tappable scan icon, a red warning shown until a QR code is scanned, and a
 * scanned panel with the QR image, an acknowledgement badge, the user name and the scan date and
 * time. All bindings are relative to the template item's BindingContext. Every style, color and
 * converter is fetched through FindStaticResource, which looks through parentValues and then the
 * application resources. A missing key therefore throws KeyNotFoundException while the template is
 * being built.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.UI.Resources;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        private sealed partial class ez
        {
            /// <summary>
            /// Returns a new, unshared root StackLayout on each call, so each templated item gets
            /// its own controls and bindings. Each resource lookup is cast directly, so a key
            /// holding a value of the wrong type throws InvalidCastException here.
            /// </summary>
            internal object LoadDataTemplate()
            {
                StackLayout root = new StackLayout();
                // Gives the root its own NameScope so that names inside one item cannot collide
                // with those of other items built from the same template.
                NameScope.SetNameScope(root, new NameScope());
                root.Style = (Style)FindStaticResource("templateStackStyle");

                BoxView topSpacing = new BoxView();
                topSpacing.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShouldAddTopSpacing"));
                // The negative left and right margins of 16 and top margin of 10 stretch this gray
                // bar past the parent's padding to the card edges; the bottom bar uses the mirror
                // values.
                topSpacing.SetValue(View.MarginProperty, new Thickness(-16d, -10d, -16d, 0d));
                topSpacing.BackgroundColor = (Color)FindStaticResource("Gray-200");
                topSpacing.SetValue(VisualElement.HeightRequestProperty, 12d);
                topSpacing.Style = (Style)FindStaticResource("Separator");
                root.Children.Add(topSpacing);

                StackLayout header = new StackLayout();
                header.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

                Label headerIcon = new Label();
                headerIcon.SetValue(Label.PaddingProperty, new Thickness(0d, 0d, 8d, 0d));
                headerIcon.SetValue(Label.FontSizeProperty, 20d);
                headerIcon.Style = (Style)FindStaticResource("IconFontArclight");
                headerIcon.SetValue(Label.TextProperty, "\uE82F");
                header.Children.Add(headerIcon);

                Label headerTitle = new Label();
                headerTitle.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                headerTitle.Style = (Style)FindStaticResource("LabelMain");
                headerTitle.SetValue(Label.TextProperty, "ePOD");
                headerTitle.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                header.Children.Add(headerTitle);

                Label scanButton = new Label();
                // The scan icon is a Label made tappable through TouchEffect rather than a Button,
                // so the command and its ripple color are attached as effect properties.
                scanButton.SetBinding(TouchEffect.CommandProperty, new Binding("GoToQrScanningPageCommand"));
                // The path "." passes the whole bound item as the command parameter, so the
                // command knows which entry started the scan.
                scanButton.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                scanButton.SetValue(TouchEffect.NativeAnimationProperty, true);
                scanButton.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)FindStaticResource("RippleColor"));
                scanButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                scanButton.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
                scanButton.Style = (Style)FindStaticResource("IconFontArclight");
                scanButton.SetValue(Label.TextProperty, "\uE813");
                scanButton.TextColor = (Color)FindStaticResource("ArcLightBlue");
                header.Children.Add(scanButton);
                root.Children.Add(header);

                BoxView separator = new BoxView();
                separator.Style = (Style)FindStaticResource("Separator");
                root.Children.Add(separator);

                Label scanWarning = new Label();
                scanWarning.SetValue(Label.PaddingProperty, new Thickness(8d));
                // HasScannedQrCode is negated by InverseBoolConverter, while the scanned panel
                // below binds the same flag directly. Exactly one of the warning and the panel is
                // visible: false shows the warning, true shows the panel.
                scanWarning.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasScannedQrCode", converter: (IValueConverter)FindStaticResource("InverseBoolConverter")));
                scanWarning.Style = (Style)FindStaticResource("LabelSecondary");
                // The translated text is resolved once at build time with a null service provider,
                // so it does not follow a later language change for an item that already exists.
                scanWarning.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "PleaseScanValidQr" }).ProvideValue(null);
                scanWarning.TextColor = (Color)FindStaticResource("DangerColor");
                root.Children.Add(scanWarning);

                StackLayout scannedLayout = new StackLayout();
                scannedLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasScannedQrCode"));
                scannedLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

                CachedImage qrCodeImage = new CachedImage();
                qrCodeImage.SetValue(VisualElement.HeightRequestProperty, 120d);
                qrCodeImage.SetValue(VisualElement.WidthRequestProperty, 120d);
                // CachedImage takes QrCodeImage as its source, sized to a fixed 120 by 120 square
                // regardless of the image's own dimensions.
                qrCodeImage.SetBinding(CachedImage.SourceProperty, new Binding("QrCodeImage"));
                scannedLayout.Children.Add(qrCodeImage);

                StackLayout detailsLayout = new StackLayout();
                detailsLayout.SetValue(View.MarginProperty, new Thickness(6d, 16d, 0d, 0d));

                SfBorder badge = new SfBorder();
                badge.BackgroundColor = (Color)FindStaticResource("BackgroundSuccessColor");
                badge.SetValue(SfBorder.BorderWidthProperty, 0d);
                badge.Style = (Style)FindStaticResource("SFBorderBadge");

                StackLayout badgeContent = new StackLayout();
                badgeContent.SetValue(View.MarginProperty, new Thickness(0d, 0d, 6d, 0d));
                badgeContent.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                badgeContent.SetValue(StackLayout.SpacingProperty, 0d);
                badgeContent.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

                Label badgeIcon = new Label();
                badgeIcon.SetValue(View.MarginProperty, new Thickness(4d));
                badgeIcon.Style = (Style)FindStaticResource("IconFontArclight");
                badgeIcon.SetValue(Label.TextProperty, "\uE8DE");
                badgeIcon.TextColor = (Color)FindStaticResource("DarkSuccessColor");
                badgeIcon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                badgeContent.Children.Add(badgeIcon);

                Label badgeText = new Label();
                badgeText.SetValue(Label.FontSizeProperty, 14d);
                badgeText.Style = (Style)FindStaticResource("LabelMain");
                badgeText.SetValue(Label.TextProperty, "Acknowledged");
                badgeText.TextColor = (Color)FindStaticResource("DarkSuccessColor");
                badgeText.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                badgeContent.Children.Add(badgeText);

                // The badge content is set through ContentView.ContentProperty, the bindable
                // property the SfBorder content is assigned through here.
                badge.SetValue(ContentView.ContentProperty, badgeContent);
                detailsLayout.Children.Add(badge);

                Label userLabel = new Label();
                userLabel.Style = (Style)FindStaticResource("LabelSecondary");
                // UserFullName passes through PrettySlugConverter before display instead of being
                // shown as bound.
                userLabel.SetBinding(Label.TextProperty, new Binding("UserFullName", converter: (IValueConverter)FindStaticResource("PrettySlugConverter")));
                detailsLayout.Children.Add(userLabel);

                Label scannedAtLabel = new Label();
                scannedAtLabel.Style = (Style)FindStaticResource("LabelSecondary");
                FormattedString scannedAtText = new FormattedString();

                Span dateSpan = new Span();
                // The same DateTimeOfScanningEpodQrCode value is bound twice, through
                // DateConverter here and through TimeConverter below, with a literal " | " span
                // between. The label reads as date, divider, time.
                dateSpan.SetBinding(Span.TextProperty, new Binding("DateTimeOfScanningEpodQrCode", converter: (IValueConverter)FindStaticResource("DateConverter")));
                scannedAtText.Spans.Add(dateSpan);

                Span dividerSpan = new Span();
                dividerSpan.SetValue(Span.TextProperty, " | ");
                scannedAtText.Spans.Add(dividerSpan);

                Span timeSpan = new Span();
                timeSpan.SetBinding(Span.TextProperty, new Binding("DateTimeOfScanningEpodQrCode", converter: (IValueConverter)FindStaticResource("TimeConverter")));
                scannedAtText.Spans.Add(timeSpan);

                scannedAtLabel.SetValue(Label.FormattedTextProperty, scannedAtText);
                detailsLayout.Children.Add(scannedAtLabel);
                scannedLayout.Children.Add(detailsLayout);
                root.Children.Add(scannedLayout);

                BoxView bottomSpacing = new BoxView();
                bottomSpacing.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShouldAddBottomSpacing"));
                // Mirrors the top bar with a bottom margin of minus 10, shown only when
                // ShouldAddBottomSpacing is true, so neighbouring entries can be visually
                // separated.
                bottomSpacing.SetValue(View.MarginProperty, new Thickness(-16d, 0d, -16d, -10d));
                bottomSpacing.BackgroundColor = (Color)FindStaticResource("Gray-200");
                bottomSpacing.SetValue(VisualElement.HeightRequestProperty, 12d);
                bottomSpacing.Style = (Style)FindStaticResource("Separator");
                root.Children.Add(bottomSpacing);

                // Returned as object because the template loader contract expects the created
                // content as an untyped value.
                return root;
            }

            /// <summary>
            /// Resolves a resource key the way a StaticResource lookup would. It walks parentValues
            /// in the order the collection yields them and returns the first match, then falls back
            /// to Application.Current.Resources.
            /// </summary>
            private object FindStaticResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    // Providers whose Resources have not been created are skipped, so the lookup
                    // only reads dictionaries that already exist instead of touching an empty one.
                    // A provider match is tried before treating the same parent as a plain
                    // ResourceDictionary.
                    if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out object value))
                        return value;
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object dictionaryValue))
                        return dictionaryValue;
                }
                // The application dictionary is only consulted when Application.Current is set.
                // Building this template without an application falls through to the exception for
                // any key not found among the parents.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                    return applicationValue;
                // The key is included in the message, so a missing style, color or converter name
                // can be read directly from the exception.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
