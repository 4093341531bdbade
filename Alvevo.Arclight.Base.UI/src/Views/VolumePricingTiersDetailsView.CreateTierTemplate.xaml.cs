/*
 * Builds the template for one volume pricing tier row: a horizontal line of labels showing the
 * tier's condition value, currency symbol and unit price. One of the two price labels is shown,
 * chosen by the item's tax-inclusive display flag.
 */
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VolumePricingTiersDetailsView : ContentView
    {
        private static DataTemplate CreateTierTemplate()
        {
            // The factory runs for each row the template creates, so every row gets its own
            // labels. The bindings resolve by property name against the row's BindingContext.
            return new DataTemplate(() =>
            {
                var conditionValueLabel = new Label();
                conditionValueLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.ConditionValue));

                var currencySymbolLabel = new Label();
                currencySymbolLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.CurrencySymbol));

                var taxExclusivePriceLabel = new Label();
                taxExclusivePriceLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.TaxExclusiveUnitPrice));
                // When ShouldDisplayPriceInclusiveOfTax is true, this trigger hides the
                // tax-exclusive label. When the flag is false, the label keeps its default
                // visibility.
                var hideTaxExclusivePrice = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                    Value = true
                };
                hideTaxExclusivePrice.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                taxExclusivePriceLabel.Triggers.Add(hideTaxExclusivePrice);

                var taxInclusivePriceLabel = new Label();
                taxInclusivePriceLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.TaxInclusiveUnitPrice));
                // Binding visibility directly to the same flag makes this label the opposite of
                // the tax-exclusive one: a true flag shows only this price.
                taxInclusivePriceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax));

                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        conditionValueLabel,
                        currencySymbolLabel,
                        taxExclusivePriceLabel,
                        taxInclusivePriceLabel
                    }
                };
            });
        }
    }
}
