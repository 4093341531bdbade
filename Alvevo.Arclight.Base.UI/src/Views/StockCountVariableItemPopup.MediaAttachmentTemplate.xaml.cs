/*
 * Builds in code the item template for a media attachment: a half-width tile with a 64-unit cached
 * thumbnail inside a styled border that runs the image-view command when tapped.
 */
using Alvevo.Arclight.Base.UI.Resources;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountVariableItemPopup : BaseContentView<Core.ItemViewModels.VariableStockCountProductDetailsItemViewModel>
    {
        private DataTemplate CreateMediaAttachmentTemplate()
        {
            // The factory runs once per realized item, so each attachment gets its own grid,
            // gesture recognizer and image.
            return new DataTemplate(() =>
            {
                var grid = new Grid { ColumnSpacing = 5d };
                // A relative basis of 0.5 gives the tile half the main axis when the parent is a
                // FlexLayout.
                FlexLayout.SetBasis(grid, new FlexBasis(0.5f, true));

                var tapGesture = new TapGestureRecognizer();
                // The template's binding context is the attachment, so the command is found on the
                // nearest ancestor context of the product details view model type.
                tapGesture.SetBinding(
                    TapGestureRecognizer.CommandProperty,
                    new Binding(
                        "NavigateToImageViewAsyncCommand",
                        source: new RelativeBindingSource(
                            RelativeBindingSourceMode.FindAncestorBindingContext,
                            typeof(Core.ItemViewModels.VariableStockCountProductDetailsItemViewModel))));
                // Passes the tapped attachment itself as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var border = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                border.SetDynamicResource(VisualElement.StyleProperty, "SFBorderImage");

                // Downsampling decodes the picture near the 64x64 view size rather than at full
                // resolution.
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    HeightRequest = 64d,
                    WidthRequest = 64d
                };
                image.SetBinding(CachedImage.SourceProperty, nameof(Core.ItemViewModels.MediaAttachmentItemViewModel.ImageUrl));

                border.Content = image;
                grid.Children.Add(border);
                return grid;
            });
        }
    }
}
