/*
 * Builds the item template for photo attachments shown in a FlexLayout. Each item is a grid
 * holding a bordered 64×64 cached image, bound once to the item's ImageToUploadPath. Tapping the
 * grid runs the page view model's NavigateToImageViewCommand with the item as parameter. FindStyle
 * supplies the border style, checking page resources before application resources.
 */
using FFImageLoading;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Services;
using FFImageLoading.Forms;
using Humanizer;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.BadgeView;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ListView;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Alvevo.Arclight.Base.UI.Resources.AppResources;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.UI.Resources;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class StockCountCatalogPage : BaseContentPage<StockCountCatalogViewModel>
    {
        #region Data Templates

        private DataTemplate CreatePhotoAttachmentTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 5d
                };
                // A relative basis of 0.5 makes each tile take half of the FlexLayout's main-axis
                // size.
                FlexLayout.SetBasis(grid, new FlexBasis(0.5f, true));

                var tapGesture = new TapGestureRecognizer();
                // The grid's binding context is the attachment item, so the command is found by
                // walking up to the ancestor whose BindingContext is a StockCountCatalogViewModel.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("NavigateToImageViewCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountCatalogViewModel))));
                // "." passes the whole attachment item to the command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var border = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = FindStyle("SFBorderImage"),
                    VerticalOptions = LayoutOptions.Start
                };

                // DownsampleToViewSize decodes the picture at the 64×64 view size rather than at
                // its full resolution.
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    HeightRequest = 64d,
                    WidthRequest = 64d
                };
                // OneTime reads the path only when the binding context is set, so later changes to
                // it are not shown.
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImageToUploadPath", BindingMode.OneTime));

                border.Content = image;
                grid.Children.Add(border);

                return grid;
            });
        }

        private Style FindStyle(string key)
        {
            // Page resources are checked first, so a page-level style overrides an application
            // style with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;

            // With no match the border keeps its default style.
            return null;
        }

        #endregion
    }
}
