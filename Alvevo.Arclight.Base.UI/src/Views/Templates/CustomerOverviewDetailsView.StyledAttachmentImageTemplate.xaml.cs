/*
 * Builds the item template for attachment images, where each item becomes a bordered 40x40 cached
 * thumbnail bound to the item's upload path. The border's style is looked up on every
 * instantiation, from this view up its parent chain, then in application resources.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class CustomerOverviewDetailsView : ContentView
    {
        private DataTemplate CreateAttachmentImageTemplate()
        {
            // The factory runs once per item, so each item gets its own border and image.
            return new DataTemplate(() =>
            {
                var border = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = FindStyle("SFBorderImage"),
                    VerticalOptions = LayoutOptions.Start
                };

                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    HeightRequest = 40d,
                    WidthRequest = 40d
                };
                // The path is resolved against each item's binding context.
                image.SetBinding(CachedImage.SourceProperty, nameof(MediaAttachmentItemViewModel.ImageToUploadPath));

                border.Content = image;
                return border;
            });
        }

        private Style FindStyle(string key)
        {
            Element element = this;
            while (element != null)
            {
                if (element is VisualElement visual
                    && visual.Resources != null
                    && visual.Resources.TryGetValue(key, out var value))
                {
                    // The nearest match wins; a non-Style value under the key yields null without
                    // searching further.
                    return value as Style;
                }

                element = element.Parent;
            }

            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            return null;
        }
    }
}
