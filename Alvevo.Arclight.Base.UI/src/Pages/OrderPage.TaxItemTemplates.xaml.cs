/*
 * Supplies OrderPage with three view factories: a tax summary row, a loading footer and an order
 * item view. Each DataTemplate runs its lambda whenever a list needs a new view, so every row gets
 * fresh controls whose bindings resolve against that row's item, here expected to be a
 * TaxItemViewModel for the tax row.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPage : BaseContentPage<OrderViewModel>
    {
        #region DataTemplate

        DataTemplate _itemsTemplate = new DataTemplate(() =>
        {
            var layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // StartAndExpand lets the name label absorb spare width, which pushes the price label
            // to the row's right end.
            var itemLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)App.Current.Resources["LabelSecondary"],
                AutomationId = "textTaxSummaryTaxClassName"
            };
            // nameof keeps this binding path matched to the view model property if that property
            // is renamed.
            itemLabel.SetBinding(Label.TextProperty, new Binding($"{nameof(TaxItemViewModel.TaxName)}"));

            layout.Children.Add(itemLabel);

            var itemTaxPrice = new PriceLabel
            {
                Style = (Style)App.Current.Resources["LabelSecondary"],
                AutomationId = "textTaxSummaryTaxPrice",
                HorizontalOptions = LayoutOptions.End
            };

            itemTaxPrice.SetBinding(PriceLabel.CurrencySymbolProperty, new Binding($"{nameof(TaxItemViewModel.CurrencySymbol)}"));
            itemTaxPrice.SetBinding(PriceLabel.TaxExclusivePriceProperty, new Binding($"{nameof(TaxItemViewModel.SumOfTaxes)}"));

            layout.Children.Add(itemTaxPrice);

            return layout;
        });
        #endregion

        #region Footer

        // Loading footer in Incremental loading ListView.
        DataTemplate _loadingFooterTemplate = new DataTemplate(() =>
        {
            var grid = new Grid
            {
                Padding = new Thickness(16)
            };

            // IsRunning is set up front, not bound to a loading flag, so the spinner animates
            // whenever the footer is shown.
            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                IsEnabled = true,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center
            };

            grid.Children.Add(activityIndicator);

            return grid;
        });

        #endregion

        #region ItemTemplate

        DataTemplate _orderItemTemplate = new DataTemplate(() =>
        {
            // Returning a new instance per call keeps rows from sharing one view.
            return new Order.Templates.OrderItemTemplate();
        });
        #endregion
    }
}
