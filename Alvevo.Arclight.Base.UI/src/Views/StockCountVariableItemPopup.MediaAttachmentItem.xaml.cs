/*
 * Builds in code the item template for media attachments in the stock count popup. Each item is a
 * grid holding a bordered 64×64 cached image bound to the attachment's upload path. Tapping the
 * grid runs the popup's image-view command with the item as its parameter. FindStyle resolves the
 * border style from this view's resources, then from the application's.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class StockCountVariableItemPopup : BaseContentView<VariableStockCountProductDetailsItemViewModel>
    {
        /// <summary>
        /// Every read of this property creates a new DataTemplate, and it calls
        /// CreateMediaAttachmentItem once for each item shown.
        /// </summary>
        private DataTemplate MediaAttachmentItemTemplate => new DataTemplate(CreateMediaAttachmentItem);

        private View CreateMediaAttachmentItem()
        {
            var grid = new Grid
            {
                ColumnSpacing = 5
            };
            // A relative basis of 0.5 gives the item half of the parent FlexLayout's main-axis
            // size.
            FlexLayout.SetBasis(grid, new FlexBasis(0.5f, true));

            var tapGesture = new TapGestureRecognizer();
            // The command comes from this view (source: this), while "." passes the item's own
            // binding context as the parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateToImageViewCommand", source: this));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tapGesture);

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
                HeightRequest = 64,
                WidthRequest = 64
            };
            // OneTime reads the path once, when the binding context arrives, so later changes to
            // it never refresh the image.
            image.SetBinding(CachedImage.SourceProperty, new Binding(nameof(MediaAttachmentItemViewModel.ImageToUploadPath), BindingMode.OneTime));

            border.Content = image;
            grid.Children.Add(border);
            return grid;
        }

        private Style FindStyle(string key)
        {
            // Local resources win over application resources. If the key is found but is not a
            // Style, the result is null and the lookup does not fall through.
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
                return localValue as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue as Style;
            // Returning null leaves the border without that style.
            return null;
        }
    }
}
