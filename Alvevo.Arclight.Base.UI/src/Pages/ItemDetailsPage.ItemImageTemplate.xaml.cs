/*
 * Builds a data template that shows an item's picture over a bundled default image, inside a
 * styled border. Both images sit in one grid, and the bound image's visibility comes from a
 * resource converter, so the default shows through when that image is hidden. Styles and the
 * converter are looked up in the page's resources first, then the application's.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Base;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        public ItemDetailsPage()
        {
          
        }

        private DataTemplate CreateItemImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var border = new SfBorder
                {
                    Style = (Style)FindStaticResource("SFBorderImage")
                };

                var grid = new Grid();

                var defaultImage = new CachedImage
                {
                    Aspect = Aspect.Fill,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.ProductDefaultImg.jpg"),
                    Style = (Style)FindStaticResource("FFImageSize")
                };
                // Added first so it stays underneath the bound image in the grid.
                grid.Children.Add(defaultImage);

                var itemImage = new CachedImage();
                // Path "." binds to the item itself, the template's binding context.
                itemImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindStaticResource("StringToVisibilityConverter")));
                itemImage.SetBinding(CachedImage.SourceProperty, new Binding("."));
                itemImage.Style = (Style)FindStaticResource("FFImageSize");
                grid.Children.Add(itemImage);

                border.Content = grid;
                return border;
            });
        }

        /// <summary>
        /// Returns null when neither dictionary has the key, so the casts above yield a null style
        /// or converter instead of throwing.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
