/*
 * Builds, in code, the visual tree for one file tile on the product license page and returns it as
 * a data template's content. An outer StackLayout holds a fixed 80 by 80 rounded Frame that reacts
 * to touch. Inside it, a vertical stack shows an image, an icon glyph and a file name of up to two
 * lines. Colors and styles come from FindResource, which searches the parentValues elements before
 * the application-wide resources.
 */
using System.Reactive;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Base;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages {
    public partial class ProductLicensePage : BaseContentPage<ProductLicenseViewModel> {
        private sealed partial class FileItemTemplate {
            internal object LoadDataTemplate() {
                var stackLayout0 = new StackLayout();

                var frame = new Frame();
                // The "." path binds the touch command parameter to the tile's whole binding
                // context, so a tap passes the bound item itself rather than one of its
                // properties.
                frame.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                frame.SetValue(TouchEffect.NativeAnimationProperty, true);
                // The unboxing cast throws if the resource found under this key is not a Color;
                // each Style cast below behaves the same way.
                frame.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)FindResource("RippleColor"));
                frame.Padding = new Thickness(0);
                frame.BorderColor = (Color)FindResource("VeryLightGray");
                frame.CornerRadius = 10;
                frame.HeightRequest = 80;
                frame.HorizontalOptions = LayoutOptions.Start;
                frame.IsClippedToBounds = true;
                frame.VerticalOptions = LayoutOptions.CenterAndExpand;
                frame.WidthRequest = 80;

                var stackLayout = new StackLayout() {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 0
                };

                // No image source is set here; DownsampleToViewSize makes CachedImage decode the
                // picture at the 45 by 45 view size instead of full resolution.
                var sfBorder = new SfBorder() {
                    AutomationId = "imgProductImage",
                    Margin = new Thickness(0, 4, 0, 0),
                    HeightRequest = 45,
                    WidthRequest = 45,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BorderWidth = 0,
                    CornerRadius = new Thickness(10),
                    Style = (Style)FindResource("SFBorderImage"),
                    Content = new CachedImage() {
                        Aspect = Aspect.AspectFill,
                        DownsampleToViewSize = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    }
                };
                stackLayout.Children.Add(sfBorder);

                var labWeb = new Label() {
                    Style = (Style)FindResource("IconFontArclight"),
                    Text = "\ue810",
                    Margin = new Thickness(0, 4, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 24,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                stackLayout.Children.Add(labWeb);

                // Two lines with TailTruncation keep long names inside the 80-unit tile, cutting
                // the end off with an ellipsis.
                var lblFileName = new Label() {
                    Style = (Style)FindResource("LabelSecondary"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 0, 4),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 10,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = "File Name"
                };
                stackLayout.Children.Add(lblFileName);

                frame.Content = stackLayout;
                stackLayout0.Children.Add(frame);
                return stackLayout0;
            }

            private object FindResource(string key) {
                foreach (var parent in parentValues) {
                    // Only VisualElement entries are searched, and the first one whose own
                    // Resources hold the key wins, so the order of parentValues sets precedence.
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // When no parent has the key, the application dictionary's indexer is used, and it
                // throws KeyNotFoundException if the key is missing there too.
                return Application.Current.Resources[key];
            }
        }
    }
}
