/*
 * Builds the item template for the license page's attachment list: each item shows as a bordered
 * icon tile, and tapping it runs the page view model's ViewAttachmentCommand with that item.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ProductLicensePage : BaseContentPage<ProductLicenseViewModel>
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs once per displayed item, so these resource lookups happen then, and
            // each key must resolve in this page's resources or merged dictionaries.
            var dt = new DataTemplate(() =>
            {
                var border = new SfBorder
                {
                    Style = (Style)Resources["SFBorderImage"],
                    Content = new Label
                    {
                        Text = "\uE810",
                        FontSize = 24,
                        HeightRequest = 80,
                        WidthRequest = 80,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Style = (Style)Resources["IconFontArclight"]
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                TouchEffect.SetNativeAnimation(border, true);
                TouchEffect.SetNativeAnimationColor(border, (Color)Resources["RippleColor"]);
                // The tile's BindingContext is the attachment, so the command comes from the
                // nearest ancestor whose BindingContext is a ProductLicenseViewModel.
                border.SetBinding(TouchEffect.CommandProperty,
                    new Binding("ViewAttachmentCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProductLicenseViewModel))));
                // "." passes the bound attachment item itself as the command parameter.
                border.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                return border;
            });
            return dt;
        }
    }
}
