/*
 * Builds the row template for the cart's tax summary: each row is a horizontal layout with the tax
 * name on the left and its price on the right, bound to a TaxItemViewModel's TaxName,
 * CurrencySymbol and SumOfTaxes. Both labels use the "LabelSecondary" style, searched for first in
 * the page's resources and then in the application's.
 */
using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CartPage : BaseContentPage<CartViewModel>
    {
        private DataTemplate CreateTaxSummaryItemTemplate()
        {
            // The factory runs for each item, so every row gets its own layout and labels.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal
                };

                var taxNameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    AutomationId = "textTaxSummaryTaxClassName",
                    Style = FindStaticStyle("LabelSecondary")
                };
                taxNameLabel.SetBinding(Label.TextProperty, nameof(TaxItemViewModel.TaxName));
                layout.Children.Add(taxNameLabel);

                var taxPriceLabel = new PriceLabel
                {
                    HorizontalOptions = LayoutOptions.End,
                    AutomationId = "textTaxSummaryTaxPrice",
                    Style = FindStaticStyle("LabelSecondary")
                };
                taxPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, nameof(TaxItemViewModel.CurrencySymbol));
                taxPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, nameof(TaxItemViewModel.SumOfTaxes));
                layout.Children.Add(taxPriceLabel);

                return layout;
            });
        }

        private Style FindStaticStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                // If the key exists but holds something other than a Style, this returns null and
                // the application resources are not searched.
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            // A null Style leaves the label without an explicit style.
            return null;
        }
    }
}
