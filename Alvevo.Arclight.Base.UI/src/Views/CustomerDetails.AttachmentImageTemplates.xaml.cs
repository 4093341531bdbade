/*
 * Builds templates that show an attachment as a 40 by 40 cached thumbnail inside a styled border.
 * The two template properties differ only in which item property the image source binds to. The
 * border style is found in the view's own resources first, then in the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;
using Xamarin.Forms.Internals;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.XForms.Border;
using FFImageLoading.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class CustomerDetails : ContentView
    {
        /// <summary>
        /// Each access creates a new DataTemplate, and the image binds to the item's remote URL
        /// property.
        /// </summary>
        internal DataTemplate AttachmentImageTemplate => CreateAttachmentImageTemplate(nameof(MediaAttachmentItemViewModel.ImageUrl));

        internal DataTemplate AttachmentUploadImageTemplate => CreateAttachmentImageTemplate(nameof(MediaAttachmentItemViewModel.ImageToUploadPath));

        /// <summary>
        /// imagePath is a binding path on the item's BindingContext, not a file path.
        /// </summary>
        private DataTemplate CreateAttachmentImageTemplate(string imagePath)
        {
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    HeightRequest = 40d,
                    WidthRequest = 40d
                };
                image.SetBinding(CachedImage.SourceProperty, new Binding(imagePath));

                // The style is looked up each time the template creates a cell.
                var border = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = FindStyle("SFBorderImage"),
                    VerticalOptions = LayoutOptions.Start,
                    Content = image
                };
                return border;
            });
        }

        private Style FindStyle(string key)
        {
            // If the key is missing or its value is not a Style, the result is null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
