/*
 * Builds, in code, the list-row template for an order's line items, binding each row's tap
 * gesture, image, labels and visibility flags to properties of the row's item. Price rows share
 * one four-value binding shape, and the four redeem rows share one two-value visibility binding.
 * The converters for the combined bindings are looked up by resource key, first in the page's
 * resources and then in the application's.
 */
using System;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        /// <summary>
        /// Returns a template whose factory runs again for each row, so every row gets its own
        /// StackLayout, gesture recognizer and bindings, with the row's item as the binding
        /// context. The order in which children are added is the order in which they stack
        /// vertically in the row.
        /// </summary>
        private DataTemplate CreateLineItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout();

                // The tap is attached to the whole layout, so tapping anywhere in the row runs the
                // item's select command.
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(LineItemViewModel.SelectItemCommand));
                layout.GestureRecognizers.Add(tap);

                var packageIndicator = new BoxView();
                packageIndicator.SetBinding(IsVisibleProperty, nameof(LineItemViewModel.IsPackageParent));
                layout.Children.Add(packageIndicator);

                var image = new Image();
                image.SetBinding(IsVisibleProperty, nameof(LineItemViewModel.IsImageVisible));
                image.SetBinding(Image.SourceProperty, nameof(LineItemViewModel.ImageUrl));
                layout.Children.Add(image);

                var statusLabel = new Label();
                statusLabel.SetBinding(IsVisibleProperty, nameof(LineItemViewModel.IsStatusLabelVisible));
                statusLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.LineItemStatusLabel));
                layout.Children.Add(statusLabel);

                var transferredFromLabel = new Label();
                transferredFromLabel.SetBinding(IsVisibleProperty, nameof(LineItemViewModel.TransferredFromVisible));
                transferredFromLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.TransferredFromOrderId));
                layout.Children.Add(transferredFromLabel);

                var skuLabel = new Label();
                skuLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSku));
                layout.Children.Add(skuLabel);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductDisplayName));
                layout.Children.Add(nameLabel);

                var unitPriceLabel = new Label();
                // The unit price, regular price and total labels all use the same combined binding
                // and differ only in which plain and tax-inclusive properties they pass.
                unitPriceLabel.SetBinding(Label.TextProperty, CreatePriceBinding(
                    nameof(LineItemViewModel.ProductUnitPrice),
                    nameof(LineItemViewModel.ProductTaxInclusiveUnitPrice)));
                layout.Children.Add(unitPriceLabel);

                var regularPriceLabel = new Label();
                // The regular price shows only when the item is discounted, so it sits beside the
                // unit price as the undiscounted figure.
                regularPriceLabel.SetBinding(IsVisibleProperty, nameof(LineItemViewModel.IsProductDiscounted));
                regularPriceLabel.SetBinding(Label.TextProperty, CreatePriceBinding(
                    nameof(LineItemViewModel.ProductRegularPrice),
                    nameof(LineItemViewModel.ProductTaxInclusiveRegularPrice)));
                layout.Children.Add(regularPriceLabel);

                var discountLabel = new Label();
                discountLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.DiscountListText));
                layout.Children.Add(discountLabel);

                var quantityLabel = new Label();
                quantityLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.QuantityText));
                layout.Children.Add(quantityLabel);

                var attributeOptionLabel = new Label();
                attributeOptionLabel.SetBinding(IsVisibleProperty, nameof(LineItemViewModel.IsAttributeOptionAndUomVisible));
                attributeOptionLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSelectedAttributeOption));
                layout.Children.Add(attributeOptionLabel);

                var totalLabel = new Label();
                totalLabel.SetBinding(Label.TextProperty, CreatePriceBinding(
                    nameof(LineItemViewModel.Total),
                    nameof(LineItemViewModel.TaxInclusiveTotal)));
                layout.Children.Add(totalLabel);

                var unitRedeemPointsLabel = new Label();
                // Each of the four redeem labels calls the helper again rather than reusing one
                // binding, so every label gets its own MultiBinding instance.
                unitRedeemPointsLabel.SetBinding(IsVisibleProperty, CreateRedeemVisibilityBinding());
                unitRedeemPointsLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.UnitRedeemPointsText));
                layout.Children.Add(unitRedeemPointsLabel);

                var redeemQuantityLabel = new Label();
                redeemQuantityLabel.SetBinding(IsVisibleProperty, CreateRedeemVisibilityBinding());
                // The quantity text is bound both here and on the quantity label above. The two
                // labels differ only in the visibility binding on this one.
                redeemQuantityLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.QuantityText));
                layout.Children.Add(redeemQuantityLabel);

                var redeemAttributeOptionLabel = new Label();
                redeemAttributeOptionLabel.SetBinding(IsVisibleProperty, CreateRedeemVisibilityBinding());
                redeemAttributeOptionLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSelectedAttributeOption));
                layout.Children.Add(redeemAttributeOptionLabel);

                var totalRedeemPointsLabel = new Label();
                totalRedeemPointsLabel.SetBinding(IsVisibleProperty, CreateRedeemVisibilityBinding());
                totalRedeemPointsLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.TotalRedeemPointsText));
                layout.Children.Add(totalRedeemPointsLabel);

                var rewardPointsLabel = new Label();
                rewardPointsLabel.SetBinding(IsVisibleProperty, nameof(LineItemViewModel.IsRewardAvailable));
                rewardPointsLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.RewardPoints));
                layout.Children.Add(rewardPointsLabel);

                var baseUnitPriceLabel = new Label();
                baseUnitPriceLabel.SetBinding(IsVisibleProperty, nameof(LineItemViewModel.IsProductBaseUnitPriceVisible));
                // The second binding uses the path "." so the converter receives the whole line
                // item as its second value, together with the currency symbol.
                baseUnitPriceLabel.SetBinding(Label.TextProperty, new MultiBinding
                {
                    Bindings =
                    {
                        new Binding(nameof(LineItemViewModel.CurrencySymbol)),
                        new Binding(".")
                    },
                    Converter = GetMultiValueConverter("BaseUnitPriceConverter")
                });
                layout.Children.Add(baseUnitPriceLabel);

                return new ViewCell { View = layout };
            });
        }

        /// <summary>
        /// The converter receives the values by position: currency symbol, the tax-display flag,
        /// the plain price, then the tax-inclusive price. Reordering these bindings changes what
        /// the converter sees in each slot.
        /// </summary>
        private MultiBinding CreatePriceBinding(string pricePath, string taxInclusivePricePath)
        {
            return new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(LineItemViewModel.CurrencySymbol)),
                    new Binding(nameof(LineItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
                    new Binding(pricePath),
                    new Binding(taxInclusivePricePath)
                },
                Converter = GetMultiValueConverter("PriceConverter")
            };
        }

        /// <summary>
        /// Visibility depends on two values: the item's own redeem mode, and the flag read through
        /// the item's Parent on the parent view model. The converter combines them into one
        /// visibility value.
        /// </summary>
        private MultiBinding CreateRedeemVisibilityBinding()
        {
            return new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(LineItemViewModel.IsRedeemMode)),
                    new Binding(nameof(LineItemViewModel.Parent) + "." + nameof(OrderViewModel.IsViewingRedeemHistory))
                },
                Converter = GetMultiValueConverter("RedeemVisibilityConverter")
            };
        }

        /// <summary>
        /// Looks up the converter by key. An entry in the page's resources takes precedence over
        /// one with the same key in the application's resources. The result is null when neither
        /// dictionary has the key. It is also null when the page's entry exists but is not an
        /// IMultiValueConverter, because the application's resources are then never checked.
        /// </summary>
        private IMultiValueConverter GetMultiValueConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var converter))
            {
                return converter as IMultiValueConverter;
            }

            // The null-conditional guards the lookup for the case where no current application is
            // set.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out converter))
            {
                return converter as IMultiValueConverter;
            }

            return null;
        }
    }
}
