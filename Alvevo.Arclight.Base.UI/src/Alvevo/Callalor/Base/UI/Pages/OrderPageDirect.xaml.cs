/*
 * Builds the line-item row template for the direct order page in code rather than XAML. Each row
 * is a vertical stack of labels, an image and small nested layouts, and their text and visibility
 * bind to properties on whatever BindingContext the row receives. CreateLineItemTemplate puts the
 * row together. It calls CreatePriceRow for the unit, regular and total prices, and
 * CreateRedeemVisibilityBinding for the two redeem-only sections. Bindings are plain property-name
 * paths on the row's context, and only the redeem binding reaches further, through Parent to the
 * order-level view model.
 */
using Alvevo.Callalor.Base.Core.ItemViewModels;
using Alvevo.Callalor.Base.Core.ViewModels;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace Alvevo.Callalor.Base.UI.Pages
{
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        /// <summary>
        /// The factory lambda inside the DataTemplate runs once for every row that gets created. So
        /// each row builds its own controls and binding objects, and no control is shared between
        /// rows.
        /// </summary>
        private DataTemplate CreateLineItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var packageIndicator = new BoxView();
                // The indicator shows only when the row's item is a package parent; otherwise it
                // takes no space.
                packageIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsPackageParent));

                // This gesture is attached to the outer layout at the end, so a tap anywhere on
                // the row runs the item's own SelectItemCommand. No CommandParameter is set, so
                // the command receives null.
                var selectItemGesture = new TapGestureRecognizer();
                selectItemGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(LineItemViewModel.SelectItemCommand));

                var productImage = new Image();
                productImage.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsImageVisible));
                productImage.SetBinding(Image.SourceProperty, nameof(LineItemViewModel.ImageUrl));

                var statusLabel = new Label();
                statusLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsStatusLabelVisible));
                statusLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.LineItemStatusLabel));

                var transferredFromOrderLabel = new Label();
                transferredFromOrderLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.TransferredFromVisible));
                transferredFromOrderLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.TransferredFromOrderId));

                var skuLabel = new Label();
                skuLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSku));

                var displayNameLabel = new Label();
                displayNameLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductDisplayName));

                var pointsPerUnitLabel = new Label();
                pointsPerUnitLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.PointsPerUnitText));

                var directTotalRedeemPointsLabel = new Label();
                directTotalRedeemPointsLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.TotalRedeemPointsText));

                // The single label sits in its own layout so that the IsDirectB2C flag can hide
                // the whole block. The path is only the property name, resolved on the row's
                // context at runtime.
                var directLayout = new StackLayout { Children = { directTotalRedeemPointsLabel } };
                directLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(BaseItemViewModel.IsDirectB2C));

                // The unit price row has no visibility binding and always shows. The regular price
                // row below appears only while IsProductDiscounted is true.
                var unitPriceRow = CreatePriceRow(nameof(LineItemViewModel.ProductUnitPrice), nameof(LineItemViewModel.ProductTaxInclusiveUnitPrice));

                var regularPriceRow = CreatePriceRow(nameof(LineItemViewModel.ProductRegularPrice), nameof(LineItemViewModel.ProductTaxInclusiveRegularPrice));
                regularPriceRow.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsProductDiscounted));

                var discountListLabel = new Label();
                discountListLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.DiscountListText));

                var quantityLabel = new Label();
                quantityLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.QuantityText));

                var attributeOptionLabel = new Label();
                attributeOptionLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSelectedAttributeOption));

                // The wrapper lets IsAttributeOptionAndUomVisible hide the attribute option, while
                // the quantity label above stays visible.
                var attributeOptionLayout = new StackLayout { Children = { attributeOptionLabel } };
                attributeOptionLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsAttributeOptionAndUomVisible));

                var totalRow = CreatePriceRow(nameof(LineItemViewModel.Total), nameof(LineItemViewModel.TaxInclusiveTotal));

                var unitRedeemPointsLabel = new Label();
                unitRedeemPointsLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.UnitRedeemPointsText));

                var unitRedeemPointsLayout = new StackLayout { Children = { unitRedeemPointsLabel } };
                // This section shows when either redeem condition holds; see
                // CreateRedeemVisibilityBinding.
                unitRedeemPointsLayout.SetBinding(VisualElement.IsVisibleProperty, CreateRedeemVisibilityBinding());

                var redeemQuantityLabel = new Label();
                redeemQuantityLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.QuantityText));

                var redeemAttributeOptionLabel = new Label();
                redeemAttributeOptionLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSelectedAttributeOption));

                var totalRedeemPointsLabel = new Label();
                totalRedeemPointsLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.TotalRedeemPointsText));

                var redeemTotalLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { redeemQuantityLabel, redeemAttributeOptionLabel, totalRedeemPointsLabel }
                };
                // A second call builds a separate MultiBinding instance for this layout instead of
                // reusing the one made above.
                redeemTotalLayout.SetBinding(VisualElement.IsVisibleProperty, CreateRedeemVisibilityBinding());

                var rewardPointsLabel = new Label();
                rewardPointsLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.RewardPoints));

                var rewardLayout = new StackLayout { Children = { rewardPointsLabel } };
                rewardLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsRewardAvailable));

                // A StackLayout is vertical by default, so this child order is the top-to-bottom
                // order of the row.
                var layout = new StackLayout
                {
                    Children =
                    {
                        packageIndicator,
                        productImage,
                        statusLabel,
                        transferredFromOrderLabel,
                        skuLabel,
                        displayNameLabel,
                        pointsPerUnitLabel,
                        directLayout,
                        unitPriceRow,
                        regularPriceRow,
                        discountListLabel,
                        quantityLabel,
                        attributeOptionLayout,
                        totalRow,
                        unitRedeemPointsLayout,
                        redeemTotalLayout,
                        rewardLayout
                    }
                };
                layout.GestureRecognizers.Add(selectItemGesture);
                return layout;
            });
        }

        /// <summary>
        /// Returns a horizontal currency-symbol-and-price pair. The price label binds to pricePath
        /// by default. While ShouldDisplayPriceInclusiveOfTax is true, the DataTrigger's setter
        /// replaces that binding with taxInclusivePricePath, and when the flag turns false the
        /// setter is undone and pricePath shows again. For example, with a price of 10.00, a
        /// tax-inclusive price of 11.00 and the flag true, the label shows 11.00.
        /// </summary>
        private static StackLayout CreatePriceRow(string pricePath, string taxInclusivePricePath)
        {
            var currencySymbolLabel = new Label();
            // Each price row has its own currency label bound to the same CurrencySymbol property.
            currencySymbolLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.CurrencySymbol));

            var priceLabel = new Label();
            priceLabel.SetBinding(Label.TextProperty, pricePath);
            priceLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(LineItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                Value = true,
                Setters =
                {
                    new Setter { Property = Label.TextProperty, Value = new Binding(taxInclusivePricePath) }
                }
            });

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { currencySymbolLabel, priceLabel }
            };
        }

        /// <summary>
        /// Returns a fresh MultiBinding on each call, combining the item's IsRedeemMode with
        /// Parent.IsViewingRedeemHistory. VariableMultiValueConverter with the Any condition yields
        /// true when at least one of the bound values is true. For example, IsRedeemMode false and
        /// IsViewingRedeemHistory true gives true, which makes the target visible. If both are
        /// false, the target is hidden.
        /// </summary>
        private static MultiBinding CreateRedeemVisibilityBinding()
        {
            return new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(LineItemViewModel.IsRedeemMode)),
                    new Binding($"{nameof(LineItemViewModel.Parent)}.{nameof(OrderViewModel.IsViewingRedeemHistory)}")
                },
                Converter = new VariableMultiValueConverter { ConditionType = MultiBindingCondition.Any }
            };
        }
    }
}
