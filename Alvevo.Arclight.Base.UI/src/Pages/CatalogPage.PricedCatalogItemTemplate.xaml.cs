/*
 * Builds, in code, the data template for one catalog row bound to a CatalogItemViewModel, with an
 * image column on the left and a stacked details column on the right. Each control's visibility
 * and text are bound to flags and values on the item view model, so a row reshapes itself as those
 * values change instead of being rebuilt. Price text comes from CreatePriceLabel and
 * CreatePriceBinding, which join the currency symbol to a price and switch to the tax-inclusive
 * price through a data trigger. Tapping either the image or the details runs the item's
 * SelectItemCommand.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CatalogPage
    {
        #region === Private Methods ===

        /// <summary>
        /// The lambda runs each time the template creates content, so every row gets its own
        /// controls and gesture recognizers; only the static helper methods are shared.
        /// </summary>
        private static DataTemplate CreateCatalogItemTemplate() => new DataTemplate(() =>
        {
            var imageTap = new TapGestureRecognizer();
            // The path is resolved against the row's binding context, so the command belongs to
            // the tapped item's view model.
            imageTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CatalogItemViewModel.SelectItemCommand));

            var imageContainer = new Grid { WidthRequest = 80, HeightRequest = 80 };
            // The container and the image both bind IsImageVisible, so hiding it removes the
            // picture and its tap target together.
            imageContainer.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsImageVisible));
            imageContainer.GestureRecognizers.Add(imageTap);

            var image = new Image { Aspect = Aspect.AspectFit };
            image.SetBinding(Image.SourceProperty, nameof(CatalogItemViewModel.ImageUrl));
            image.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsImageVisible));
            imageContainer.Children.Add(image);

            var selectionIndicator = new BoxView { WidthRequest = 12, HeightRequest = 12, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            // The dotted path reaches through the item's Parent to the catalog view model, so the
            // indicator follows the list-wide selection mode rather than a per-item flag.
            selectionIndicator.SetBinding(VisualElement.IsVisibleProperty,
                $"{nameof(CatalogItemViewModel.Parent)}.{nameof(BaseCatalogViewModel.IsSelectionMode)}");
            imageContainer.Children.Add(selectionIndicator);

            var volumePricingLayout = new StackLayout();
            volumePricingLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsVolumePricingTableVisible));
            volumePricingLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(CatalogItemViewModel.VolumePricingItems));

            var focOptionComboBox = new SfComboBox();
            focOptionComboBox.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsAttributeOptionVisible));
            // TwoWay so a picked or typed option writes back into
            // FocSelectedVisibleAttributeOption.
            focOptionComboBox.SetBinding(SfComboBox.TextProperty, nameof(CatalogItemViewModel.FocSelectedVisibleAttributeOption), BindingMode.TwoWay);

            var focQuantity = new SfNumericUpDown();
            // TwoWay so changes made with the spinner flow back into FocQuantity.
            focQuantity.SetBinding(SfNumericUpDown.ValueProperty, nameof(CatalogItemViewModel.FocQuantity), BindingMode.TwoWay);

            var focLayout = new StackLayout { Children = { focOptionComboBox, focQuantity } };
            // This visibility gates both children, so the combo box shows only when IsFocVisible
            // and IsAttributeOptionVisible are both true.
            focLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsFocVisible));

            var detailsTap = new TapGestureRecognizer();
            detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CatalogItemViewModel.SelectItemCommand));

            var mixedSkuLabel = new Label { Text = "Mixed SKU" };
            mixedSkuLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsPartOfMixedSkuGroup));

            var mustSellLabel = new Label { Text = "Must Sell" };
            mustSellLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsMustSell));

            var salesRemainingDaysLabel = new Label();
            salesRemainingDaysLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.HasSalesRemainingDays));
            // The format drops trailing zeros: 3.5 shows "3.5 days", 2 shows "2 days", 1.257 shows
            // "1.26 days".
            salesRemainingDaysLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.SalesRemainingDays), stringFormat: "{0:0.##} days");

            var barcodeLabel = new Label();
            barcodeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.HasBarcode));
            barcodeLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.Barcode));

            var skuLabel = new Label();
            skuLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductSku));

            var stockQuantityLabel = new Label();
            // The label itself is the source and the path climbs to its parent's binding context,
            // because the label's own context is replaced below by the stock quantity view model,
            // while the visibility flag lives on the item view model that detailsLayout carries.
            stockQuantityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                $"{nameof(Element.Parent)}.{nameof(BindableObject.BindingContext)}.{nameof(CatalogItemViewModel.IsStockQuantityVisible)}")
            {
                Source = RelativeBindingSource.Self
            });
            stockQuantityLabel.SetBinding(BindableObject.BindingContextProperty, nameof(CatalogItemViewModel.ProductStockQuantityItemViewModel));
            // The "." path binds the text to the binding context itself, so what shows is that
            // view model converted to text.
            stockQuantityLabel.SetBinding(Label.TextProperty, ".");

            var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
            nameLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductDisplayName));

            var regularPriceLabel = CreatePriceLabel(
                nameof(CatalogItemViewModel.ProductRegularPrice),
                nameof(CatalogItemViewModel.ProductTaxInclusiveRegularPrice));
            // Struck through and shown only when discounted, so it reads as the old price beside
            // the current unit price.
            regularPriceLabel.TextDecorations = TextDecorations.Strikethrough;
            regularPriceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsProductDiscounted));

            var discountPercentageLabel = new Label();
            discountPercentageLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsProductDiscounted));
            // A discount of 15 shows "-15%" and 12.5 shows "-12.5%".
            discountPercentageLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductDiscountPercentage), stringFormat: "-{0:0.##}%");

            var unitPriceLabel = CreatePriceLabel(
                nameof(CatalogItemViewModel.ProductUnitPrice),
                nameof(CatalogItemViewModel.ProductTaxInclusiveUnitPrice));

            var editUnitPriceIndicator = new Label { Text = "Edit" };
            editUnitPriceIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsEditUnitPriceVisible));

            var priceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { regularPriceLabel, discountPercentageLabel, unitPriceLabel, editUnitPriceIndicator }
            };
            // While IsRedeemMode is true the trigger hides the whole price row; when it turns
            // false the setter is undone and the row is visible again, since IsVisible has no
            // binding of its own here.
            priceLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding(nameof(CatalogItemViewModel.IsRedeemMode)),
                Value = true,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });

            var rewardPointsLabel = new Label();
            rewardPointsLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsRewardAvailable));
            // 120 points shows "120 pts"; 12.345 shows "12.35 pts".
            rewardPointsLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.RewardPoints), stringFormat: "{0:0.##} pts");

            var baseUnitPriceLabel = new Label();
            baseUnitPriceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsProductBaseUnitPriceVisible));
            // The base unit price has no tax-inclusive variant, so it takes the plain price
            // binding instead of CreatePriceLabel.
            baseUnitPriceLabel.SetBinding(Label.TextProperty, CreatePriceBinding(nameof(CatalogItemViewModel.ProductBaseUnitPrice)));

            // Child order is the top-to-bottom order on screen.
            var detailsLayout = new StackLayout
            {
                Children =
                {
                    mixedSkuLabel,
                    mustSellLabel,
                    salesRemainingDaysLabel,
                    barcodeLabel,
                    skuLabel,
                    stockQuantityLabel,
                    nameLabel,
                    priceLayout,
                    rewardPointsLabel,
                    baseUnitPriceLabel,
                    volumePricingLayout,
                    focLayout
                }
            };
            // Same command as the image tap, so either side of the row selects the item.
            detailsLayout.GestureRecognizers.Add(detailsTap);

            var root = new Grid
            {
                Padding = new Thickness(8),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // Column 0 is Auto and sized by the 80-unit image container; column 1 is Star and
            // takes the remaining width.
            root.Children.Add(imageContainer, 0, 0);
            root.Children.Add(detailsLayout, 1, 0);

            return root;
        });

        /// <summary>
        /// Shows the price at pricePath, and while ShouldDisplayPriceInclusiveOfTax is true the
        /// trigger replaces the text binding with one on taxInclusivePricePath; when the flag turns
        /// false the setter is undone and the base binding applies again.
        /// </summary>
        private static Label CreatePriceLabel(string pricePath, string taxInclusivePricePath)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, CreatePriceBinding(pricePath));
            label.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(CatalogItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                Value = true,
                Setters = { new Setter { Property = Label.TextProperty, Value = CreatePriceBinding(taxInclusivePricePath) } }
            });
            return label;
        }

        /// <summary>
        /// Each call returns a new MultiBinding for one target; with symbol "$" and price 1234.5
        /// the result is "$1,234.50" in a culture that groups with commas, since N2 always gives
        /// two decimals.
        /// </summary>
        private static MultiBinding CreatePriceBinding(string pricePath) => new MultiBinding
        {
            StringFormat = "{0}{1:N2}",
            Bindings =
            {
                new Binding(nameof(CatalogItemViewModel.CurrencySymbol)),
                new Binding(pricePath)
            }
        };

        #endregion
    }
}
