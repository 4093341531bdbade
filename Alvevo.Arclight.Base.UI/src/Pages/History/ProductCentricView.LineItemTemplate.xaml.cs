/*
 * Builds the item template for the product-centric history view, where each item becomes a
 * vertical stack of labels, an image and two horizontal price rows, each bound to a property of
 * that item's binding context. Every binding goes through LineItemBinding, which pairs a property
 * path with a value converter fetched by key from this view's Resources. That lookup runs inside
 * the template factory, each time an item view is built, not when the template is created.
 */
#nullable disable
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
    public partial class ProductCentricView : ContentView
    {
        private DataTemplate CreateLineItemTemplate()
        {
            // The DataTemplate only stores this factory. The lambda runs once per item view that
            // the consuming control creates, so each item gets its own controls and bindings.
            return new DataTemplate(() =>
            {
                var skuLabel = new Label();
                // Paths resolve against each item's binding context. Using nameof on
                // LineItemViewModel keeps them in step if those properties are renamed.
                skuLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.ProductSku), "GetDisplayNameValue"));

                var displayNameLabel = new Label();
                displayNameLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.ProductDisplayName), "GetDisplayName"));

                var productImage = new Image();
                // The image carries two bindings, visibility and source, and each goes through its
                // own converter.
                productImage.SetBinding(VisualElement.IsVisibleProperty, LineItemBinding(nameof(LineItemViewModel.IsImageVisible), "GetProductImageVisible"));
                productImage.SetBinding(Image.SourceProperty, LineItemBinding(nameof(LineItemViewModel.ImageUrl), "GetImageUrl"));

                var discountAmountLabel = new Label();
                discountAmountLabel.SetBinding(VisualElement.IsVisibleProperty, LineItemBinding(nameof(LineItemViewModel.IsDiscountVisible), "GetDiscountAmountVisible"));

                var discountTextLabel = new Label();
                discountTextLabel.SetBinding(VisualElement.IsVisibleProperty, LineItemBinding(nameof(LineItemViewModel.IsDiscountVisible), "GetDiscountLabelVisible"));
                discountTextLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.CompleteDiscountText), "GetLabelPercentage"));

                var currencyLabel = new Label();
                currencyLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.CurrencySymbol), "GetCurrencyPosition"));

                var unitPriceLabel = new Label();
                unitPriceLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.ProductUnitPrice), "GetFormattedAmount"));

                // The symbol and amount sit side by side, so binding visibility on the layout
                // hides or shows both together.
                var unitPriceLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { currencyLabel, unitPriceLabel }
                };
                unitPriceLayout.SetBinding(VisualElement.IsVisibleProperty, LineItemBinding(nameof(LineItemViewModel.IsUnitPriceVisible), "GetUnitPriceVisibility"));

                var totalCurrencyLabel = new Label();
                var totalPriceLabel = new Label();
                var totalPriceLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { totalCurrencyLabel, totalPriceLabel }
                };
                // This reuses the unit-price visibility flag and the currency converter, so this
                // pair shows and hides with the unit price pair above; the value is the line total.
                totalPriceLayout.SetBinding(VisualElement.IsVisibleProperty, LineItemBinding(nameof(LineItemViewModel.IsUnitPriceVisible), "GetUnitPriceVisibility"));
                totalCurrencyLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.CurrencySymbol), "GetCurrencyPosition"));
                totalPriceLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.Total), "GetFormattedAmount"));

                var quantityLabel = new Label();
                // Quantity goes through the same amount converter as the unit price and the total.
                quantityLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.Quantity), "GetFormattedAmount"));

                var optionLabel = new Label();
                optionLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.ProductSelectedAttributeOption), "GetDefaultOptionValue"));

                var lastPurchasedLabel = new Label();
                lastPurchasedLabel.SetBinding(Label.TextProperty, LineItemBinding(nameof(LineItemViewModel.LastPurchasedDate), "GetFormattedDateTime"));

                // This outer StackLayout keeps the default vertical orientation, so the order of
                // the children below is their top-to-bottom order on screen.
                return new StackLayout
                {
                    Children =
                    {
                        skuLabel,
                        displayNameLabel,
                        productImage,
                        discountAmountLabel,
                        discountTextLabel,
                        unitPriceLayout,
                        totalPriceLayout,
                        quantityLabel,
                        optionLabel,
                        lastPurchasedLabel
                    }
                };
            });
        }

        private Binding LineItemBinding(string path, string converterKey)
        {
            // The as cast gives null when the resource is not an IValueConverter, and the Binding
            // then passes the value through unconverted. For example, LineItemBinding("Total",
            // "GetFormattedAmount") binds the Total path through the resource stored under
            // GetFormattedAmount.
            return new Binding(path, converter: Resources[converterKey] as IValueConverter);
        }
    }
}
