/*
 * Builds the item template for photo attachments on the stock count cart page. Each item becomes a
 * grid holding a bordered 64 by 64 thumbnail of the item's ImageToUploadPath. Tapping the grid
 * runs the page view model's NavigateToImageViewCommand with the item as parameter.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class StockCountCartPage : BaseContentPage<StockCountCartViewModel>
    {
		public StockCountCartPage ()
		{
			InitializeComponent ();
		}

        private DataTemplate CreatePhotoAttachmentTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { ColumnSpacing = 5d };
                // A relative basis of 0.5 gives each item half of the parent FlexLayout's
                // main-axis size.
                FlexLayout.SetBasis(grid, new FlexBasis(0.5f, true));

                var tap = new TapGestureRecognizer();
                // The item's own binding context is the attachment, so the command is taken from
                // the nearest ancestor whose context is a StockCountCartViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("NavigateToImageViewCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountCartViewModel))));
                // The "." path passes the bound item itself as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                grid.GestureRecognizers.Add(tap);

                var border = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                // If the key is not found, the border keeps its default look.
                if (TryFindResource("SFBorderImage", out var style))
                {
                    border.Style = (Style)style;
                }

                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    HeightRequest = 64d,
                    WidthRequest = 64d
                };
                // A one-time binding means a later change to the path does not refresh the
                // thumbnail.
                image.SetBinding(CachedImage.SourceProperty, "ImageToUploadPath", BindingMode.OneTime);

                border.Content = image;
                grid.Children.Add(border);
                return grid;
            });
        }

        /// <summary>
        /// Page resources are searched before application resources, so a page key overrides an
        /// application key of the same name; value is null when neither has it.
        /// </summary>
        private bool TryFindResource(string key, out object value)
        {
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return true;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return true;
            }
            value = null;
            return false;
        }
    }
}
