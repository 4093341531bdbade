/*
 * Builds the item template for the product license page's media attachments: each item is a
 * bordered 80x80 image showing the item's upload path, and tapping it runs the page view model's
 * attachment-viewing command with that item. Styles and colors come from page resources first,
 * then application resources, and back navigation is handed to the view model.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using Plugin.Media.Abstractions;
using Syncfusion.XForms.Border;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductLicensePage : BaseContentPage<ProductLicenseViewModel>
    {
        /// <summary>
        /// The getter creates a new DataTemplate on each access, and the factory builds a fresh
        /// border and image for each item.
        /// </summary>
        private DataTemplate MediaAttachmentTemplate => new DataTemplate(() =>
        {
            var border = new SfBorder
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("SFBorderImage")
            };
            border.SetValue(TouchEffect.NativeAnimationProperty, true);
            border.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)FindResource("RippleColor"));
            // The item's own binding context is the attachment, so the command is taken from the
            // nearest ancestor whose binding context is a ProductLicenseViewModel.
            border.SetBinding(TouchEffect.CommandProperty, new Binding(
                "ViewAttachmentCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProductLicenseViewModel))));
            // The path "." passes the whole attachment item as the command parameter.
            border.SetBinding(TouchEffect.CommandParameterProperty, ".");

            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                HeightRequest = 80d,
                WidthRequest = 80d
            };
            image.SetBinding(CachedImage.SourceProperty, nameof(MediaAttachmentItemViewModel.ImageToUploadPath));

            border.Content = image;
            return border;
        });

        private object FindResource(string key)
        {
            // A key found in the page's resources overrides the application-level entry of the
            // same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        protected async override Task<bool> OnBackButtonPressed()
        {
            // The command's result is returned unchanged, so the view model alone decides the
            // outcome.
            if (await ViewModel.BackButtonCommand.ExecuteAsyncTask())
            {
                return true;
            }
            return false;
        }
    }
}
