/*
 * Builds the row template for one volume pricing tier, laid out left to right as the condition
 * unit, the currency symbol and a unit price with two decimals, each bound to a
 * VolumePricingItemViewModel. Two price labels share one slot, and data triggers on
 * ShouldDisplayPriceInclusiveOfTax make exactly one of them visible.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.SharedLibrary.Extensions.ObjectExtensions;

using Alvevo.Arclight.Base.UI.Abstract;
using Alvevo.Arclight.Base.UI.Models;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.UI.Extensions.PageExtensions;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using APIBasedLibrary.Product.EnumTypesNamespace;
using Alvevo.SharedLibrary.Extensions.StringExtensions;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VolumePricingTiersDetailsView : ContentView
    {
        private static DataTemplate CreateVolumePricingTierTemplate()
        {
            // The factory runs once per displayed item, so each row gets its own labels, and every
            // binding resolves against that item's BindingContext.
            return new DataTemplate(() =>
            {
                var unitLabel = new Label();
                unitLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.ConditionValueUnitString));

                var currencyLabel = new Label();
                currencyLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.CurrencySymbol));

                // Hidden by default, so when the flag is false or unset only the tax-exclusive
                // price shows.
                var inclusivePriceLabel = new Label { IsVisible = false };
                // N2 uses the current culture with group separators, e.g. 1234.5 becomes
                // "1,234.50" under an English culture.
                inclusivePriceLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.TaxInclusiveUnitPrice), stringFormat: "{0:N2}");
                inclusivePriceLabel.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                    Value = true,
                    Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
                });

                var exclusivePriceLabel = new Label();
                exclusivePriceLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.TaxExclusiveUnitPrice), stringFormat: "{0:N2}");
                // This trigger mirrors the one above: a true flag hides this label, and otherwise
                // IsVisible falls back to its default of true.
                exclusivePriceLabel.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                    Value = true,
                    Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                });

                // Children are laid out in the order listed, so the unit appears first and the
                // visible price last.
                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        unitLabel,
                        currencyLabel,
                        inclusivePriceLabel,
                        exclusivePriceLabel
                    }
                };
            });
        }
    }
}
