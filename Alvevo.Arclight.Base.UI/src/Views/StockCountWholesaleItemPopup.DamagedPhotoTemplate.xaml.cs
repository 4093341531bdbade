/*
 * Builds the data template for one damaged-item photo: a grid holding a bordered 40 by 40 cached
 * thumbnail whose source is read from the item's ImageToUploadPath. Tapping the grid runs
 * NavigateToImageViewAsyncCommand from the enclosing line-item view model and passes the photo
 * item itself as the parameter.
 */
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class StockCountWholesaleItemPopup : BaseContentView<WholesaleStockCountProductDetailsItemViewModel>
    {
        DataTemplate CreateDamagedItemPhotoTemplate(){
            return new DataTemplate(() =>
                            {
                                var grid = new Grid();
                                grid.ColumnSpacing = 2;
                                // A relative basis of 0.2 gives each tile a fifth of the parent
                                // FlexLayout's main axis, and it only takes effect when the
                                // template is hosted in a FlexLayout.
                                FlexLayout.SetBasis(grid, new FlexBasis(0.2f, true));
                                // The command lives on the enclosing line-item view model, not on
                                // the photo item, so the binding walks up to the first ancestor
                                // whose BindingContext is a WholesaleStockCountLineItemViewModel.
                                var binding = new Binding()
                                {
                                    Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(WholesaleStockCountLineItemViewModel)),
                                    Path = "NavigateToImageViewAsyncCommand"
                                };
                                // Path "." binds to the template's own BindingContext, so the
                                // command receives the tapped photo item.
                                var binding2 = new Binding()
                                {
                                    Path = "."
                                };

                                var tapGesture = new TapGestureRecognizer();
                                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,binding);
                                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty,binding2);
                                grid.GestureRecognizers.Add(tapGesture);
                                var imgBorder = new Syncfusion.XForms.Border.SfBorder() { HorizontalOptions= LayoutOptions.FillAndExpand };
                                // The style is looked up by key at runtime and is applied again if
                                // that resource changes.
                                imgBorder.SetDynamicResource(Xamarin.Forms.View.StyleProperty, "SFBorderImage");
                                imgBorder.VerticalOptions = LayoutOptions.Start;
                                var image = new FFImageLoading.Forms.CachedImage();
                                image.Aspect = Aspect.AspectFill;
                                // Decodes the picture near the 40-unit view size instead of at
                                // full resolution, which keeps memory low per thumbnail.
                                image.DownsampleToViewSize = true;
                                image.HeightRequest = 40;
                                // OneTime reads the path once when the context is set, so later
                                // changes to ImageToUploadPath do not refresh the thumbnail.
                                var bindingImg = new Binding()
                                {
                                    Mode = BindingMode.OneTime,
                                    Path=nameof(MediaAttachmentItemViewModel.ImageToUploadPath)
                                };
                                image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,bindingImg);
                                image.WidthRequest = 40;
                                imgBorder.Content = image;
                                grid.Children.Add(imgBorder);
                                return grid;
                            }
                                );
        }
    }
}
