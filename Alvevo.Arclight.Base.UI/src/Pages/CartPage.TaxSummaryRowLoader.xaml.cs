/*
 * Builds one tax summary row for the cart page: a horizontal stack with the tax name on the left
 * and its amount on the right, both bound by property name to a TaxItemViewModel.
 */
#nullable disable
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;


namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CartPage : BaseContentPage<CartViewModel>
    {
        /// <summary>
        /// The row sets no BindingContext itself, so its bindings resolve only once a
        /// TaxItemViewModel is assigned as the row's context.
        /// </summary>
        private Xamarin.Forms.StackLayout LoadDataTemplate()
        {
            var taxNameLabel = new Xamarin.Forms.Label
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.StartAndExpand,
                AutomationId = "textTaxSummaryTaxClassName",
                Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["LabelSecondary"],
            };
            taxNameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(TaxItemViewModel.TaxName));

            var taxPriceLabel = new PriceLabel();
            taxPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, nameof(TaxItemViewModel.CurrencySymbol));
            taxPriceLabel.AutomationId = "textTaxSummaryTaxPrice";
            // With StartAndExpand on the name label taking the spare width, End keeps the amount
            // flush against the right edge.
            taxPriceLabel.HorizontalOptions = Xamarin.Forms.LayoutOptions.End;
            // The resource indexer throws if "LabelSecondary" is missing from the application
            // resources.
            taxPriceLabel.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["LabelSecondary"];
            taxPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, nameof(TaxItemViewModel.SumOfTaxes));

            return new Xamarin.Forms.StackLayout
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children =
                {
                    taxNameLabel,
                    taxPriceLabel,
                }
            };
        }
    }
}
