/*
 * Builds, in code, the item template for the page's attachment list. Each item is a styled border
 * around an 80x80 image whose source binds to the item's ImageUrl. Tapping the border runs the
 * page view model's ViewAttachmentCommand with the tapped item. Style and ripple color come from
 * page resources, falling back to application resources.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductLicensePage : BaseContentPage<ProductLicenseViewModel>
    {
        private DataTemplate CreateAttachmentTemplate()
        {
            // The template calls CreateAttachmentItemView for each item view it creates, so every
            // item gets its own border and image.
            return new DataTemplate(CreateAttachmentItemView);
        }

        private View CreateAttachmentItemView()
        {
            var border = new SfBorder
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Style = (Style)FindPageResource("SFBorderImage")
            };

            TouchEffect.SetNativeAnimation(border, true);
            TouchEffect.SetNativeAnimationColor(border, (Color)FindPageResource("RippleColor"));
            // The item view's binding context is the item, so the command is looked up on the
            // nearest ancestor whose binding context is a ProductLicenseViewModel.
            border.SetBinding(TouchEffect.CommandProperty, new Binding(
                "ViewAttachmentCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProductLicenseViewModel))));
            // The "." path passes the whole item as the command parameter.
            border.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));

            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                HeightRequest = 80d,
                WidthRequest = 80d
            };
            image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl"));

            border.Content = image;
            return border;
        }

        private object FindPageResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // A key found in neither dictionary makes this indexer throw rather than return null.
            return Application.Current.Resources[key];
        }
    }
}
