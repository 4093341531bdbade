/*
 * Builds the item template for a page's media attachments. Each item is a 70 by 70 rounded tile
 * that shows a remote image through the caching CachedImage control, a local file image, or both,
 * depending on the item's HasImageUrl and HasImagePath flags. The frame's border colour is looked
 * up first in the page's resources and then in the application's.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShippingAddressPage : BaseContentPage<ShippingAddressViewModel>
    {
        private DataTemplate CreateMediaAttachmentTemplate()
        {
            return new DataTemplate(() =>
            {
                var cachedImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    HeightRequest = 70d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 70d
                };
                // Visibility follows HasImageUrl. Otherwise an item with no URL would still take
                // up an empty cell.
                cachedImage.SetBinding(VisualElement.IsVisibleProperty, nameof(MediaAttachmentItemViewModel.HasImageUrl));
                cachedImage.SetBinding(CachedImage.SourceProperty, nameof(MediaAttachmentItemViewModel.ImageUrl));

                var fileSource = new FileImageSource();
                fileSource.SetBinding(FileImageSource.FileProperty, nameof(MediaAttachmentItemViewModel.ImageToUploadPath));

                var localImage = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 70d,
                    WidthRequest = 70d,
                    Source = fileSource
                };
                localImage.SetBinding(VisualElement.IsVisibleProperty, nameof(MediaAttachmentItemViewModel.HasImagePath));

                var grid = new Grid();
                // Neither image gets a row or column, so both sit in the same cell. If both flags
                // are true, localImage, which is added last, draws on top.
                grid.Children.Add(cachedImage);
                grid.Children.Add(localImage);

                // Zero padding, together with IsClippedToBounds, trims the images to the 10-unit
                // rounded corners.
                var frame = new Frame
                {
                    Padding = new Thickness(0d),
                    BorderColor = GetResourceColor("VeryLightGray"),
                    CornerRadius = 10f,
                    HorizontalOptions = LayoutOptions.Start,
                    IsClippedToBounds = true,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = grid
                };

                var layout = new StackLayout();
                layout.Children.Add(frame);
                return layout;
            });
        }

        private Color GetResourceColor(string key)
        {
            // Page-level keys take precedence over application-level ones.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            // The fallback indexer throws if the key is missing. A value that is not a Color makes
            // either cast throw.
            return (Color)Application.Current.Resources[key];
        }
    }
}
