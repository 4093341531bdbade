/*
 * Fills in a line item's regular price, unit price and discounts from its price and
 * trade-agreement data, then records the result in price history. Both annotate methods use the
 * same steps: set the regular and effective prices, copy the discounts or derive one percentage
 * discount, and recalculate cart items through the line-item discount service. The custom-discount
 * variant also reapplies the discounts the line item held before. A separate helper formats the
 * volume-pricing offer text for a table-rate pricing row.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.SharedLibrary.Utils;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;
using Force.DeepCloner;
using MoreLinq;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class ProductIntegrityService : IProductIntegrityService
    {
        /// <summary>
        /// Returns without touching the line item when no pricing info is given, so the item keeps
        /// its previous prices and no history entry is added.
        /// </summary>
        public void AnnotateLineItemPrice(ILineItemViewModel lineItemViewModel, PriceAndTradeAgreementInfo priceAndTradeAgreementInfo)
        {
            if (priceAndTradeAgreementInfo == null)
            {
                return;
            }

            // The overwritten base price takes priority over Value as the regular price shown
            // before discounts.
            lineItemViewModel.ProductRegularPrice = priceAndTradeAgreementInfo
                                                    .OverwrittenBasePriceBeforeDiscount ??
                                                    priceAndTradeAgreementInfo.Value;
            lineItemViewModel.ProductUnitPrice = priceAndTradeAgreementInfo.EffectiveValue;
            // The supplied discounts are deep-cloned so later edits to the line item cannot change
            // the shared pricing info. Only when they are null is a discount derived from the gap
            // between the regular and unit prices.
            lineItemViewModel.Discounts = priceAndTradeAgreementInfo.Discounts?.DeepClone() ??
                                          GetDiscountBasedOnPrice(priceAndTradeAgreementInfo.Discounts,
                                                                  lineItemViewModel.ProductRegularPrice,
                                                                  lineItemViewModel.ProductUnitPrice);

            // For cart items this replaces the EffectiveValue unit price set above with one
            // recalculated from the regular price and discounts.
            AnnotateCartLineItemPrice(lineItemViewModel);

            // Runs last so the history entry holds the final annotated prices.
            _productPriceHistoryService.AddProductPriceHistory(ProductPriceHistoryType.Variable, lineItemViewModel);
        }

        /// <summary>
        /// Derives at most one percentage discount. It only does so when no discounts were
        /// supplied, and returns an empty list otherwise.
        /// </summary>
        public List<Discount> GetDiscountBasedOnPrice(IList<Discount> discounts, decimal productRegularPrice,
                                                      decimal productUnitPrice)
        {
            var result = new List<Discount>();

            if (!discounts.IsNullOrEmpty())
            {
                return new List<Discount> { };
            }

            // Rejecting a negative unit price also rules out a zero regular price in the next
            // branch, so the division cannot divide by zero.
            if (productUnitPrice < 0m || productRegularPrice < 0m)
            {
                return result;
            }

            if (productUnitPrice < productRegularPrice)
            {
                // For example, a regular price of 50 and a unit price of 40 give (10 / 50) * 100 =
                // 20 percent.
                var discountPercentage = ((productRegularPrice - productUnitPrice) / productRegularPrice) * 100m;
                var discount = new Discount
                {
                    Type = "percentage",
                    Value = discountPercentage,
                };
                result.Add(discount);
            }

            return result;
        }

        public string GetVolumePricingDiscountOfferString(WpProductTableRatePricingItem tableRatePricingItem,
                                                          string taxClass)
        {
            var currencySymbol = _settings.CurrencySymbol;
            var hasMinimumQuantity = tableRatePricingItem.HasBasePrice;
            var minimumQuantity = tableRatePricingItem.UnitPrice;
            var saleUnitPrice = tableRatePricingItem.SaleUnitPrice ?? 0m;
            var discounts = tableRatePricingItem.Discounts;
            var effectiveUnitPrice = tableRatePricingItem.EffectiveUnitPrice;
            // The price is made tax-inclusive for the tax class and rounded to two decimals. It is
            // only used when HasBasePrice is true.
            var price = MathUtil.Round(_tax.GetTaxInclusivePrice(effectiveUnitPrice, taxClass), 2);

            var defaultDiscountPercentage = CalculateDefaultDiscountPercentage(minimumQuantity, saleUnitPrice);
            var discountText = GetDiscountListTextForVolumePricing(currencySymbol, discounts, defaultDiscountPercentage);

            // Without a base price, the offer is given as discount text such as "<discount> Off
            // Each" rather than as a price.
            if (!hasMinimumQuantity)
            {
                return $"{discountText} {AppResource.Off} {AppResource.Each}";
            }

            return $"{currencySymbol}{price} {AppResource.Each}";
        }

        public void AnnotateLineItemPriceBasedOnCustomDiscount(ILineItemViewModel lineItemViewModel,
                                                               PriceAndTradeAgreementInfo priceAndTradeAgreementInfo)
        {
            if (priceAndTradeAgreementInfo == null)
            {
                return;
            }
            var discounts = lineItemViewModel.Discounts.DeepClone();
            lineItemViewModel.ProductRegularPrice = priceAndTradeAgreementInfo.OverwrittenBasePriceBeforeDiscount ??
                                                    priceAndTradeAgreementInfo.Value;
            lineItemViewModel.ProductUnitPrice = priceAndTradeAgreementInfo.EffectiveValue;
            lineItemViewModel.Discounts = priceAndTradeAgreementInfo.Discounts?.DeepClone() ??
                                          GetDiscountBasedOnPrice(priceAndTradeAgreementInfo.Discounts,
                                                                  lineItemViewModel.ProductRegularPrice,
                                                                  lineItemViewModel.ProductUnitPrice);
            AnnotateCartLineItemPrice(lineItemViewModel);
            // Runs after the cart recalculation, so the custom discounts are applied on top of the
            // recalculated unit price.
            _lineItemDiscountService.AnnotatePriceBasedOnCustomDiscount(lineItemViewModel,
                                                                        discounts);

            _productPriceHistoryService.AddProductPriceHistory(ProductPriceHistoryType.Variable, lineItemViewModel);
        }

        /// <summary>
        /// Does nothing for line items that are not cart items.
        /// </summary>
        private void AnnotateCartLineItemPrice(ILineItemViewModel lineItemViewModel)
        {
            if (!(lineItemViewModel is CartItemViewModel cartItemViewModel))
            {
                return;
            }

            // The unit price is rebuilt from the regular price, not the current unit price, so the
            // discounts are applied only once. The quantity is passed in, which lets the discount
            // service take quantity into account.
            var productUnitPriceAfterDiscount = _lineItemDiscountService.GetProductUnitPriceAfterDiscount(
                cartItemViewModel.ProductRegularPrice,
                cartItemViewModel.Discounts,
                cartItemViewModel.Product,
                cartItemViewModel.ShouldDisplayPriceInclusiveOfTax,
                cartItemViewModel.TaxRate,
                cartItemViewModel.CurrencySymbol,
                true,
                cartItemViewModel.Quantity);

            lineItemViewModel.ProductUnitPrice = productUnitPriceAfterDiscount;

            var cartLineItem = cartItemViewModel.CartLineItem;

            // Keeps the underlying cart line, when present, in step with the view model's unit
            // price.
            if (cartLineItem != null)
            {
                cartLineItem.ProductUnitPrice = productUnitPriceAfterDiscount;
            }
        }
    }
}
