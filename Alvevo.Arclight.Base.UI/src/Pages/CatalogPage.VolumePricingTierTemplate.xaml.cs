/*
 * Builds the row template for one volume pricing tier on the catalog page. Each row is a
 * horizontal layout with a quantity label on the left and a price label pushed to the right. Both
 * labels bind to the VolumePricingItemViewModel that becomes the binding context of each created
 * row, and every call to the factory creates new views.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
        DataTemplate LoadDataTemplate() =>
            new DataTemplate(() =>
            {
                var rootLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                var volumeQuantityLabel = new Label
                {
                    AutomationId = "textVolumeQuantity",
                    Style = (Style)Application.Current.Resources["LabelMain"],
                    FontSize = 10
                };
                
                // FormattedText is null by default, so it has to be assigned before spans are
                // added to it.
                volumeQuantityLabel.FormattedText = new FormattedString();
                
                volumeQuantityLabel.FormattedText.Spans.Add(new Span
                {
                    Text = " ≥"
                });

                // The label reads as the fixed " ≥" span followed by this bound span, for example
                // " ≥" and then the tier's quantity and unit text.
                var conditionValueUnitSpan = new Span();
                conditionValueUnitSpan.SetBinding(Span.TextProperty, nameof(VolumePricingItemViewModel.ConditionValueUnitString));
                volumeQuantityLabel.FormattedText.Spans.Add(conditionValueUnitSpan);
                
                rootLayout.Children.Add(volumeQuantityLabel);

                // The root fills the row with zero spacing, so EndAndExpand pushes this label
                // against the right edge.
                var priceLabel = new Elements.PriceLabel()
                {
                    FontSize = 10,
                    AutomationId = "textVolumePrice",
                    Style = (Style)Application.Current.Resources["LabelMain"],
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // The binding paths come from nameof, so renaming a view-model property changes
                // these paths at compile time rather than silently breaking the binding.
                priceLabel.SetBinding(Elements.PriceLabel.CurrencySymbolProperty, nameof(VolumePricingItemViewModel.CurrencySymbol));
                priceLabel.SetBinding(Elements.PriceLabel.ShouldIncludeTaxProperty, nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax));
                priceLabel.SetBinding(Elements.PriceLabel.TaxExclusivePriceProperty, nameof(VolumePricingItemViewModel.TaxExclusiveUnitPrice));
                priceLabel.SetBinding(Elements.PriceLabel.TaxInclusivePriceProperty, nameof(VolumePricingItemViewModel.TaxInclusiveUnitPrice));
                
                rootLayout.Children.Add(priceLabel);
                return rootLayout;
            });
    }
}
