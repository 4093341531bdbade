/*
 * Builds a tappable category tile in code: a rounded frame holding a vertical stack with a cached
 * image over a caption. Every binding is one-time and has no explicit source, so values come from
 * the BindingContext the frame inherits. Styles are looked up by resource key, so the look follows
 * whatever resource dictionary is active. When the bound item reports no image, a trigger gives
 * the caption a fixed square instead.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
        /// <summary>
        /// Each call returns a new, independent tree, so one returned frame should not be placed in
        /// more than one parent.
        /// </summary>
        private static Frame CreateCategoryItemView()
        {
            var frame = new Frame
            {
                Margin = new Thickness(4),
                Padding = new Thickness(0),
                CornerRadius = 6f,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            frame.SetDynamicResource(VisualElement.StyleProperty, "BaseFrame");

            var stackLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            stackLayout.SetDynamicResource(VisualElement.StyleProperty, "BaseStackLayout");

            var tapGesture = new TapGestureRecognizer();
            // Being one-time, the command is read once when the context is set, so a later
            // replacement of SelectItemCommand is not picked up by the tap.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand", BindingMode.OneTime));
            stackLayout.GestureRecognizers.Add(tapGesture);

            var image = new CachedImage();
            image.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImageVisible", BindingMode.OneTime));
            image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.OneTime));
            image.SetDynamicResource(VisualElement.StyleProperty, "FFImageGallerySize");
            stackLayout.Children.Add(image);

            var label = new Label
            {
                Margin = new Thickness(0),
                Padding = new Thickness(8),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
            label.SetBinding(Label.TextProperty, new Binding("CategoryDisplayName", BindingMode.OneTime));

            // With IsImageVisible false the image is hidden, and these setters make the caption a
            // 150 by 150 square so the tile does not shrink to one text line.
            var noImageTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsImageVisible", BindingMode.OneTime),
                Value = false
            };
            noImageTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 150d });
            noImageTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 150d });
            noImageTrigger.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            label.Triggers.Add(noImageTrigger);
            stackLayout.Children.Add(label);

            frame.Content = stackLayout;
            return frame;
        }
    }
}
