/*
 * Builds, in code, the row template for a catalog list page. Each row shows a category name,
 * truncated to two lines, beside a 48-unit bordered image, with a tap gesture bound to the item's
 * select command and a separator below. Styles come from a lookup that checks the page's resources
 * first, then the application's. All bindings are one-time, so a row does not update if its item's
 * values change after binding.
 */
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.EventArguments;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Messages;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.OutModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.DataTemplateSelectors;
using Alvevo.Arclight.Base.UI.Enums;
using Alvevo.Arclight.Base.UI.Helpers;
using Alvevo.Arclight.Base.UI.Interfaces;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectionChangedEventArgs = Syncfusion.ListView.XForms.SelectionChangedEventArgs;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class StockCountCatalogPage : BaseContentPage<StockCountCatalogViewModel>
    {
        /// <summary>
        /// The factory runs each time the template is instantiated, so every row gets its own
        /// label, image, gesture and container, and no row shares a control with another.
        /// </summary>
        private DataTemplate CreateCatalogItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var titleLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Style = FindStyle("LabelMain"),
                    VerticalOptions = LayoutOptions.Center
                };
                // Column 0 is the star-sized column, so the title takes whatever width the fixed
                // 48-unit image column leaves.
                Grid.SetColumn(titleLabel, 0);
                titleLabel.SetBinding(Label.TextProperty,
                    new Binding(nameof(StockCountCatalogItemViewModel.CategoryDisplayName), BindingMode.OneTime));

                var image = new CachedImage
                {
                    Style = FindStyle("FFImageSize")
                };
                image.SetBinding(CachedImage.SourceProperty,
                    new Binding(nameof(StockCountCatalogItemViewModel.ImageUrl), BindingMode.OneTime));

                var imageBorder = new SfBorder
                {
                    HeightRequest = 48,
                    Style = FindStyle("SFBorderImage"),
                    WidthRequest = 48,
                    Content = image
                };
                Grid.SetColumn(imageBorder, 1);
                // When IsImageVisible is false the border is hidden, but column 1 keeps its fixed
                // 48 width, so the title does not widen.
                imageBorder.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(nameof(StockCountCatalogItemViewModel.IsImageVisible), BindingMode.OneTime));

                var tapGesture = new TapGestureRecognizer();
                // The command is resolved against the row's item view model, so a tap anywhere in
                // the grid runs that item's SelectItemCommand.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding(nameof(StockCountCatalogItemViewModel.SelectItemCommand), BindingMode.OneTime));

                var rowGrid = new Grid
                {
                    Padding = new Thickness(16, 10, 16, 4),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(48) }
                    },
                    HeightRequest = 48,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                rowGrid.GestureRecognizers.Add(tapGesture);
                rowGrid.Children.Add(titleLabel);
                rowGrid.Children.Add(imageBorder);

                var separator = new BoxView
                {
                    Margin = new Thickness(16, 0),
                    Style = FindStyle("Separator")
                };

                // The separator sits inside each row's own layout, so it is drawn after every
                // item, including the last.
                var container = new StackLayout();
                container.Children.Add(rowGrid);
                container.Children.Add(separator);
                return container;
            });
        }

        private Style FindStyle(string key)
        {
            // If the page resource exists but is not a Style, the cast yields null and the
            // application resources are not consulted.
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
                return localValue as Style;

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out var appValue))
                return appValue as Style;

            // A null style leaves the control with its default appearance.
            return null;
        }
    }
}
