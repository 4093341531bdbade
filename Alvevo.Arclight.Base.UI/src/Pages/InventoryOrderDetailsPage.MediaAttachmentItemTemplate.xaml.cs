/*
 * Builds, in code, the list item template for media attachments on the inventory order details
 * page. Each item is a rounded 30x30 frame with a touch ripple; inside it a stack holds a
 * bordered, cached image bound to the item's ImageToDisplay. The border's visibility is bound to
 * IsPdf through a converter. Colors, styles and the converter come from GetResource, which checks
 * page resources before application resources.
 */
#pragma warning disable RCS1036 // Remove unnecessary blank line.
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{ 
    [XamlFilePath("Pages/InventoryOrderDetailsPage.xaml")]
    public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
        private DataTemplate CreateMediaAttachmentItemTemplate()
        {
            // The factory runs once for each view the list creates, so every item gets its own new
            // frame, stack, border and image, with nothing shared between items.
            return new DataTemplate(LoadMediaAttachmentItem);
        }

        private object LoadMediaAttachmentItem()
        {
            var frame = new Frame();
            frame.SetValue(TouchEffect.NativeAnimationProperty, true);
            // Casting to Color unboxes the result, so a missing RippleColor key makes GetResource
            // return null and this cast throws.
            frame.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)GetResource("RippleColor"));
            frame.Padding = new Thickness(0d);
            frame.BorderColor = (Color)GetResource("VeryLightGray");
            frame.CornerRadius = 10f;
            frame.HorizontalOptions = LayoutOptions.Start;
            frame.IsClippedToBounds = true;
            frame.VerticalOptions = LayoutOptions.CenterAndExpand;
            frame.HeightRequest = 30d;
            frame.WidthRequest = 30d;

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0d
            };

            var border = new SfBorder
            {
                AutomationId = "imgProductImage",
                Margin = new Thickness(0d, 4d, 0d, 0d),
                HeightRequest = 30d,
                WidthRequest = 30d
            };
            // Visibility is driven by the item's IsPdf value through the InverseBoolConverter
            // resource.
            border.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPdf", converter: (IValueConverter)GetResource("InverseBoolConverter")));
            border.VerticalOptions = LayoutOptions.Start;
            border.HorizontalOptions = LayoutOptions.CenterAndExpand;
            border.BorderWidth = 0d;
            border.CornerRadius = new Thickness(10d);
            border.Style = (Style)GetResource("SFBorderImage");

            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The binding has no explicit source, so it resolves against each item's
            // BindingContext.
            image.SetBinding(CachedImage.SourceProperty, new Binding("ImageToDisplay"));

            border.Content = image;
            stack.Children.Add(border);
            frame.Content = stack;
            return frame;
        }

        private object GetResource(string key)
        {
            // Page resources are checked first, so a page-level key overrides an application
            // resource with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue;
            }

            // Null is returned when neither dictionary has the key, leaving the caller's cast to
            // decide what happens.
            return null;
        }
    }
}
