/*
 * Builds in code the template for one volume pricing tier row and adds it to the view's resources
 * when the view is created. Each row binds to an item view model: a condition label, then a
 * currency symbol and a unit price pushed to the far end.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class VolumePricingTiersDetailsView : ContentView
{
    public VolumePricingTiersDetailsView()
    {
        InitializeComponent();

        // The template goes into the resources under this key each time a view is constructed.
        Resources.Add("VolumePricingTierTemplate", CreateVolumePricingTierTemplate());
    }

    private static DataTemplate CreateVolumePricingTierTemplate()
    {
        // The factory runs once per displayed item, so every row gets its own labels.
        return new DataTemplate(() =>
        {
            var conditionLabel = new Label();
            conditionLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.ConditionValueUnitString));

            var currencyLabel = new Label();
            currencyLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.CurrencySymbol));

            var priceLabel = new Label();
            priceLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.TaxExclusiveUnitPrice));

            // show the tax-inclusive price when the tier asks for it
            var inclusivePriceTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                Value = true
            };
            // While the flag is true, this binding replaces the tax-exclusive one, and the
            // tax-exclusive price comes back when the flag turns false.
            inclusivePriceTrigger.Setters.Add(new Setter
            {
                Property = Label.TextProperty,
                Value = new Binding(nameof(VolumePricingItemViewModel.TaxInclusiveUnitPrice))
            });
            priceLabel.Triggers.Add(inclusivePriceTrigger);

            // EndAndExpand takes up the row's spare width, which pushes the currency and price to
            // the trailing edge.
            var priceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children = { currencyLabel, priceLabel }
            };

            // This outer row is the root of each item's layout.
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { conditionLabel, priceLayout }
            };
        });
    }
}
