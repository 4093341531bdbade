/*
 * Works out stock-check entries and unit prices for products, bundles and composites.
 * GetProductQuantityMetas turns a product and order quantity into one entry per stock-tracked
 * item, scaling and merging child quantities. Pricing is layered: GetDynamicPrice tries the trade
 * agreement service first, then the product's price books, then the variation's own prices.
 * GetBasePrice and GetRegularPrice read that result at quantity one, and the bundle and composite
 * totals are built on those two. The shared fields are _settings for the inventory-sharing flag,
 * _tradeAgreementService for agreement prices, and _tax for the tax adjustments in the composite
 * totals.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.SharedLibrary.Utils;
using Humanizer;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class ProductIntegrityService : IProductIntegrityService
    {
        /// <summary>
        /// Returns one entry per item whose stock must be checked, each holding the quantity being
        /// ordered. A bundle or composite yields its own entry plus entries for its children, and
        /// any other product yields a single entry. selectedComponentProducts is only read for
        /// composites.
        /// </summary>
        public System.Collections.Generic.IList<ProductQuantityMeta> GetProductQuantityMetas(WpProduct product, decimal quantity, WpVariation selectedVariation, int branchId, System.Collections.Generic.IEnumerable<CartLineItem> selectedComponentProducts = null)
        {
            // Products with bulk variation input enabled get no entries at all, so callers have
            // nothing to check for them.
            if (product.BulkVariationInput != null && product.BulkVariationInput.IsEnabled == true)
            {
                return new System.Collections.Generic.List<ProductQuantityMeta>();
            } 

            // Read once here and passed to every stock lookup below, so all entries use the same
            // branch-sharing rule.
            var shareBranchIdsInventoryDuringOrdering = _settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering;
            var companyProductsQuantityMeta = new System.Collections.Generic.List<ProductQuantityMeta>();
            if (product.IsBundleOrComposite)
            {
                // The parent entry carries the full ordered quantity and its own IsComposite flag.
                // Child entries are always created with false.
                var stockQuanity = GetStockQuantityBasedOnBranchId(product, branchId, shareBranchIdsInventoryDuringOrdering);
                companyProductsQuantityMeta.Add(new ProductQuantityMeta(
                    product.Id,
                    product.Name,
                    quantity,
                    stockQuanity,
                    product.BackordersAllowed,
                    product.ManageStock,
                    product.InStock,
                    product.IsComposite));
                if (product.IsBundle)
                {
                    foreach (var childProduct in product.BundleProductDetails.BundleProducts)
                    {
                        // Bundle children are keyed by their allowed variation's Id. The search
                        // below also covers the parent entry added above.
                        var childVariationId = childProduct.Product.AllowedVariation.Id;
                        // A child whose Id already has an entry is merged into it rather than
                        // listed twice, so shared items are checked against their combined demand.
                        var quantityMeta = companyProductsQuantityMeta.FirstOrDefault(x => x.Id == childVariationId);
                        if (quantityMeta == null)
                        {
                            // Stock and backorder flags come from the matching variation of the
                            // child product, not from the child product itself.
                            var variation = childProduct.Product.Variations.FirstOrDefault(v => v.Id == childVariationId);
                            var stockQty = GetStockQuantityBasedOnBranchId(variation, branchId, shareBranchIdsInventoryDuringOrdering);
                            var backordersAllowed = variation.BackordersAllowed;
                            var manageStock = variation.ManageStock;
                            var inStock = variation.InStock;
                            // Child quantity is the per-bundle minimum times the bundle quantity.
                            // For example, a minimum of 2 with 3 bundles ordered gives 6. A null
                            // minimum counts as 0.
                            var quantityForChildProduct = childProduct.MinimumQuantity.GetValueOrDefault() * quantity;
                            var productName = childProduct.Product.Name;
                            companyProductsQuantityMeta.Add(new ProductQuantityMeta(childVariationId, productName, quantityForChildProduct, stockQty, backordersAllowed, manageStock, inStock, false));                            
                        }
                        else
                        {
                            var quantityForChildProduct = childProduct.MinimumQuantity.GetValueOrDefault() * quantity;
                            quantityMeta.Quantity += quantityForChildProduct;
                        }
                    }
                }
                else if (product.IsComposite && selectedComponentProducts != null)
                {
                    foreach (var childProduct in selectedComponentProducts)
                    {
                        // Composite children are keyed by product Id, unlike bundle children,
                        // which use the variation Id.
                        var childProductId = childProduct.Product.Id;

                        var quantityMeta = companyProductsQuantityMeta.FirstOrDefault(x => x.Id == childProductId);
                        if (quantityMeta == null)
                        {
                            // Example: a component line quantity of 2 with 4 composites ordered
                            // gives 8.
                            var quantityForChildProduct = childProduct.Quantity * quantity;
                            var productName = childProduct.ProductDisplayName;

                            // The variation is resolved from the chosen attribute option, and
                            // stock and flags are read from it.
                            var variation = GetSelectedVariation(childProduct.Product, childProduct.ProductAttributeOptionName, childProduct.ProductSelectedAttributeOption);
                            var manageStock = variation.ManageStock;
                            var backordersAllowed = variation.BackordersAllowed;
                            var inStock = variation.InStock;
                            var stockQty = GetStockQuantityBasedOnBranchId(variation, branchId, shareBranchIdsInventoryDuringOrdering);
                            companyProductsQuantityMeta.Add(new ProductQuantityMeta(childProductId, productName, quantityForChildProduct, stockQty, backordersAllowed, manageStock, inStock, false));
                        }
                        else
                        {
                            var quantityForChildProduct = childProduct.Quantity * quantity;
                            quantityMeta.Quantity += quantityForChildProduct;
                        }
                    }
                }
            }
            else
            {
                // Stock and flags come from selectedVariation, but the entry uses the parent
                // product's Id and Name.
                var manageStock = selectedVariation.ManageStock;
                var backordersAllowed = selectedVariation.BackordersAllowed;
                var inStock = selectedVariation.InStock;
                var stockQty = GetStockQuantityBasedOnBranchId(selectedVariation, branchId, shareBranchIdsInventoryDuringOrdering);
                companyProductsQuantityMeta.Add(new ProductQuantityMeta(product.Id, product.Name, quantity, stockQty, backordersAllowed, manageStock, inStock, false));
            }

            return companyProductsQuantityMeta;
        }

        /// <summary>
        /// Effective price for one unit, with no trade agreement validation model, taken from
        /// whichever source GetDynamicPrice picks.
        /// </summary>
        public decimal GetBasePrice(WpProduct product, int variationId)
        {
            var dynamicPrice = this.GetDynamicPrice(product, variationId, Decimal.One, null);
            return dynamicPrice.EffectiveValue;
        }

        /// <summary>
        /// Same lookup as GetBasePrice, but returns Value instead of EffectiveValue.
        /// </summary>
        public decimal GetRegularPrice(WpProduct product, int variationId)
        {
            var dynamicPrice = this.GetDynamicPrice(product, variationId, Decimal.One, null);
            return dynamicPrice.Value;
        }

        /// <summary>
        /// Resolves a unit price in a fixed order, and the first source that returns something
        /// wins: the trade agreement service, then the price books for this variation, then the
        /// variation's RegularPrice and SalePrice.
        /// </summary>
        public PriceAndTradeAgreementInfo GetDynamicPrice(
            WpProduct product, 
            int variationId,
            decimal quantity,
            TradeAgreementValidationModel tradeAgreementValidationModel,
            bool returnRegularPriceByDefault = false)
        {
            if (product == null)
            {
                // Only a null product throws. A missing variation falls through to the zero price
                // below.
                throw new ArgumentNullException(nameof(product));
            }

            // variation is null when Variations is null or no Id matches, and it is still passed
            // on to the trade agreement service.
            var variation = product.Variations?.FirstOrDefault(v => v.Id == variationId);
            var wpProductTradeAgreementPrice = _tradeAgreementService.GetDynamicTradeAgreementPrice(product, variation, quantity, null, tradeAgreementValidationModel);
            if (wpProductTradeAgreementPrice != null)
            {
                return new PriceAndTradeAgreementInfo
                {
                    Value = wpProductTradeAgreementPrice.UnitPrice,
                    SaleValue = wpProductTradeAgreementPrice.SaleUnitPrice,
                    OverwrittenBasePriceBeforeDiscount = wpProductTradeAgreementPrice.OverwrittenBasePriceBeforeDiscount,
                    Discounts = wpProductTradeAgreementPrice.Discounts
                };
            }

            // Takes the first price book for this variation whose group gives a price for this
            // quantity. A null PriceBooks leaves dynamicPrice null.
            var dynamicPrice = product.PriceBooks?.Where(i => i.VariationId == variationId).
                Select(g => GetPricingGroupPrice(g, quantity)).
                Where(p => p != null).
                FirstOrDefault();

            
            if (dynamicPrice != null)
            {
                return dynamicPrice;
            }

            // A missing variation or regular price yields 0. With returnRegularPriceByDefault,
            // SaleValue mirrors the regular price. Otherwise it is the variation's SalePrice,
            // which may be null.
            decimal price = variation?.RegularPrice ?? decimal.Zero;
            return new PriceAndTradeAgreementInfo
            {
                Value = price,
                SaleValue = returnRegularPriceByDefault ? price : variation?.SalePrice
            };
        }

        /// <summary>
        /// Similar to <see cref="GetDynamicPrice"/> but returns price and trade agreement result based on specified group tag ID.
        /// </summary>
        public PriceAndTradeAgreementInfo GetGroupedDynamicPrice(
            WpProduct product,
            int variationId,
            int groupTagId,
            WpTradeAgreementPrice tradeAgreementPrice,
            decimal totalQuantity, 
            decimal totalVolume, 
            decimal totalWeight, 
            decimal sumOfTotalPricesBeforeDiscount,
            decimal totalPricesBeforeDiscount,
            TradeAgreementValidationModel tradeAgreementValidationModel = null)
        {
            // A null product or trade agreement price returns an empty info object instead of
            // throwing.
            if (product == null)
            {
                return new PriceAndTradeAgreementInfo();
            }

            if (tradeAgreementPrice == null)
            {
                return new PriceAndTradeAgreementInfo();
            }

            var variation = product.Variations?.FirstOrDefault(v => v.Id == variationId);
            // The base price handed to the service is RegularPriceBeforeDiscount, then
            // RegularPrice, then 0, whichever is first non-null.
            var wpProductTradeAgreementPrice = _tradeAgreementService.GetDynamicPriceBasedOnGroupTagIdAndConditions(
                product, groupTagId, tradeAgreementPrice.PriceConditionMode,
                tradeAgreementPrice.PriceConditionValue, totalQuantity, totalVolume, totalWeight, 
                sumOfTotalPricesBeforeDiscount, variation?.RegularPriceBeforeDiscount ?? variation?.RegularPrice ?? decimal.Zero,
                tradeAgreementValidationModel);
            if (wpProductTradeAgreementPrice != null)
            {
                return new PriceAndTradeAgreementInfo
                {
                    Value = wpProductTradeAgreementPrice.UnitPrice,
                    SaleValue = wpProductTradeAgreementPrice.SaleUnitPrice,
                    OverwrittenBasePriceBeforeDiscount = wpProductTradeAgreementPrice.OverwrittenBasePriceBeforeDiscount,
                    Discounts = wpProductTradeAgreementPrice.Discounts
                };
            }
            // Unlike GetDynamicPrice, no price books are consulted before falling back to the
            // variation prices.
            return new PriceAndTradeAgreementInfo
            {
                Value = variation?.RegularPrice ?? decimal.Zero,
                SaleValue = variation?.SalePrice
            };
        }

        /// <summary>
        /// For bundles priced individually, sums MinimumQuantity times the base unit price of each
        /// child's allowed variation. Children with no minimum are skipped. For example, children
        /// at 2 × 5 and 1 × 10 give 20. Otherwise it returns the bundle's own RegularPrice, or 0.
        /// </summary>
        public decimal GetBaseBundlePrice(WpProduct product)
        {
            decimal? sumOfBundleProducts = decimal.Zero;

            if (product.IsPricedIndividually)
            {
                foreach (var bp in product.BundleProductDetails.BundleProducts)
                {
                    if (bp.MinimumQuantity != null)
                    {
                        var selectedVariation = bp.Product.AllowedVariation;
                        var unitPrice = GetBasePrice(bp.Product, selectedVariation.Id);

                        // Nullable arithmetic: this only adds when MinimumQuantity is set, as
                        // checked above.
                        sumOfBundleProducts += bp.MinimumQuantity * unitPrice;
                    }
                }
            }
            else
            {
                return product.RegularPrice ?? decimal.Zero;
            }

            return sumOfBundleProducts ?? decimal.Zero;
        }

        /// <summary>
        /// Like GetBaseBundlePrice, but applies each child's fixed price or percentage discount. A
        /// non-individually-priced product returns its EffectivePrice instead.
        /// </summary>
        public decimal GetDiscountedBundlePrice(WpProduct product)
        {
            decimal? sumOfBundleProducts = decimal.Zero;

            if (product.IsPricedIndividually)
            {
                // An individually priced product that is not a bundle skips this block and returns
                // 0.
                if (product.IsBundle)
                {
                    foreach (var bp in product.BundleProductDetails.BundleProducts)
                    {
                        if (bp.MinimumQuantity != null)
                        {
                            // A fixed price replaces the base price outright, and
                            // DiscountPercentage is not applied to it.
                            if (bp.FixedPrice != null)
                            {
                                var unitPrice = (decimal)bp.FixedPrice;
                                var subTotal = unitPrice * bp.MinimumQuantity;

                                sumOfBundleProducts += subTotal;
                            }
                            else
                            {
                                var selectedVariation = bp.Product.AllowedVariation;
                                var basePrice = GetBasePrice(bp.Product, selectedVariation.Id);

                                var subtotalBeforeDiscount = basePrice * bp.MinimumQuantity;

                                // Converts a percentage off into a multiplier. Example: 15 gives
                                // 0.85, so a base of 20 × 2 = 40 becomes 34. A null percentage
                                // means no discount.
                                var discountPercentage =
                                    (decimal?) (100 - (bp.DiscountPercentage ?? 0)) / 100;
                                var subTotalAfterDiscount = subtotalBeforeDiscount * discountPercentage;

                                sumOfBundleProducts += subTotalAfterDiscount;
                            }
                        }
                    }
                }
            }
            else
            {
                return product.EffectivePrice;
            }

            return sumOfBundleProducts ?? decimal.Zero;
        }

        /// <summary>
        /// Lowest possible total for an individually priced composite. For each component with a
        /// nonzero suggested quantity, it adds the cheapest option's subtotal. Other composites
        /// return their RegularPrice, or 0.
        /// </summary>
        public decimal GetBaseCheapestCompositePrice(WpProduct product, bool isTaxInclusive = false)
        {
            decimal? sumOfProducts = decimal.Zero;

            if (product.IsPricedIndividually)
            {
                foreach (var compProduct in product.CompositeProductDetails.CompositeComponents)
                {
                    if (compProduct.SuggestedQuantity != decimal.Zero)
                    {
                        var minSubTotalPricePerProduct = decimal.Zero;
                        // The minimum is seeded from the first option instead of zero, which would
                        // otherwise always stay the minimum. A component with no options adds 0.
                        bool isFirstLoop = true;

                        if (compProduct.FixedPrice != null)
                        {
                            // A fixed component price skips the per-option search entirely.
                            minSubTotalPricePerProduct = (decimal)compProduct.FixedPrice * compProduct.SuggestedQuantity;
                        }
                        else
                        {
                            foreach (var product1 in compProduct.Products)
                            {
                                var selectedVariation = product1.AllowedVariation;

                                decimal? productUnitPrice;
                                if (selectedVariation != null)
                                {
                                    // With an allowed variation, the regular price comes from the
                                    // dynamic pricing chain. Without one, the product's
                                    // RegularPrice is used, then its SalePrice.
                                    productUnitPrice = GetRegularPrice(product1, selectedVariation.Id);
                                }
                                else
                                {
                                    productUnitPrice = product1.RegularPrice ?? product1.SalePrice;
                                }

                                if (productUnitPrice != null)
                                {
                                    // When isTaxInclusive is false, GetPriceAfterTax is applied
                                    // with the product. When true, GetTaxInclusivePrice is applied
                                    // with its tax class.
                                    if (!isTaxInclusive)
                                    {
                                        productUnitPrice = _tax.GetPriceAfterTax((decimal)productUnitPrice, product1);
                                    }
                                    else
                                    {
                                        productUnitPrice = _tax.GetTaxInclusivePrice((decimal)productUnitPrice, product1.TaxClass);
                                    }
                                }

                                var subTotalPricePerProduct = productUnitPrice * compProduct.SuggestedQuantity;

                                // Keeps the cheapest option. Example: options costing 12 and 9 for
                                // the suggested quantity leave 9.
                                minSubTotalPricePerProduct = isFirstLoop
                                    ? (decimal)subTotalPricePerProduct
                                    : Math.Min((decimal)subTotalPricePerProduct, minSubTotalPricePerProduct);

                                isFirstLoop = false;
                            }
                        }

                        sumOfProducts += minSubTotalPricePerProduct;
                    }
                }
            }
            else
            {
                return product.RegularPrice ?? decimal.Zero;
            }

            return sumOfProducts ?? decimal.Zero;
        }

        /// <summary>
        /// Discounted counterpart of GetBaseCheapestCompositePrice. Free units are subtracted and
        /// each option's discount is applied before taking the cheapest. Composites not priced
        /// individually return EffectivePrice.
        /// </summary>
        public decimal GetDiscountedCheapestCompositePrice(WpProduct product, bool isTaxInclusive = false)
        {
            decimal? sumOfProducts = decimal.Zero;

            if (product.IsPricedIndividually)
            {
                foreach (var compProduct in product.CompositeProductDetails.CompositeComponents)
                {
                    if (compProduct.SuggestedQuantity != 0)
                    {
                        // Free units reduce the charged quantity. Example: suggested 5 with 2 free
                        // charges 3, and the next line clamps negative results to 0.
                        var qtyAfterDifferentItemFreeQty = compProduct.DifferentSkuFreeQuantity > 0 ? (compProduct.SuggestedQuantity - (compProduct.DifferentSkuFreeQuantity ?? 0)) : compProduct.SuggestedQuantity;
                        qtyAfterDifferentItemFreeQty = qtyAfterDifferentItemFreeQty > 0 ? qtyAfterDifferentItemFreeQty : 0;
                        var minSubTotalPricePerProduct = decimal.Zero;
                        // A null percentage becomes 0. discountAmount stays nullable, because
                        // GetDiscountedCompositeChildrenPrice treats a null or non-positive amount
                        // as "use the percentage".
                        decimal? discountPercentage = compProduct.DiscountPercentage ?? 0;
                        decimal? discountAmount = compProduct.DiscountAmount;
                        bool isFirstLoop = true;

                        if (compProduct.FixedPrice != null)
                        {
                            // Fixed prices are charged on the reduced quantity, with no percentage
                            // or amount discount.
                            minSubTotalPricePerProduct = (decimal)compProduct.FixedPrice * qtyAfterDifferentItemFreeQty;
                        }
                        else
                        {
                            foreach (var product1 in compProduct.Products)
                            {
                                // Options without an allowed variation are skipped, so a component
                                // made only of those adds 0.
                                if (product1.AllowedVariation != null)
                                {
                                    // Required to have subtotal per product calculated reflect actual discount based on each individual product regular price
                                    var productDiscountedPrice = GetDiscountedCompositeChildrenPrice(product1, compProduct.DiscountOnRegularPrice ?? false, discountPercentage, discountAmount);

                                    if (!isTaxInclusive)
                                    {
                                        productDiscountedPrice = _tax.GetPriceAfterTax(productDiscountedPrice, product1);
                                    }
                                    else
                                    {
                                        productDiscountedPrice = _tax.GetTaxInclusivePrice(productDiscountedPrice, product1.TaxClass);
                                    }

                                    // Tax is applied to the unit price before multiplying by the
                                    // charged quantity.
                                    var subTotalPricePerProduct = productDiscountedPrice * qtyAfterDifferentItemFreeQty;
                                    minSubTotalPricePerProduct = isFirstLoop
                                        ? subTotalPricePerProduct
                                        : Math.Min(subTotalPricePerProduct, minSubTotalPricePerProduct);
                                    isFirstLoop = false;
                                }
                            }
                        }

                        sumOfProducts += minSubTotalPricePerProduct;
                    }
                }
            }
            else
            {
                return product.EffectivePrice;
            }

            return sumOfProducts ?? decimal.Zero;
        }

        /// <summary>
        /// Unit price of one composite option after its component discount. A CartItemViewModel
        /// line item short-circuits to that line's own unit price.
        /// </summary>
        public decimal GetDiscountedCompositeChildrenPrice(WpProduct product, bool discountOnRegularPrice, decimal? discountPercentage = null, decimal? discountAmount = null, ILineItemViewModel lineItemViewModel = null, bool isPriceCalculatedBasedOnLineItemViewModel = false)
        {
            CartItemViewModel cartItemViewModel = null;
            // The flag is only forced on when the line item is a CartItemViewModel. Passing the
            // flag true without one still takes the product-price path.
            if (lineItemViewModel != null)
            {
                cartItemViewModel = lineItemViewModel as CartItemViewModel;
                if (cartItemViewModel != null)
                {
                    isPriceCalculatedBasedOnLineItemViewModel = true;
                }
            }

            if (cartItemViewModel != null && isPriceCalculatedBasedOnLineItemViewModel)
            {
                var productUnitPrice = lineItemViewModel.ProductUnitPrice;
                // A negative line-item unit price is returned as 0.
                productUnitPrice = productUnitPrice < decimal.Zero ? decimal.Zero : productUnitPrice;
                return productUnitPrice;
            }

            // Prefers the first listed allowed variation Id and falls back to AllowedVariation.
            var allowedVariationId = product.AllowedVariationsId.Any() ? product.AllowedVariationsId.First() : product.AllowedVariation.Id;
            // discountOnRegularPrice picks which base the discount is taken from: Value (regular)
            // or EffectiveValue.
            var productBasePrice = discountOnRegularPrice
                ? GetRegularPrice(product, allowedVariationId)
                : GetBasePrice(product, allowedVariationId);

            // The amount wins whenever it is positive. Otherwise the percentage applies. Example:
            // a base of 50 with 20% gives 40, while a base of 50 with an amount of 8 gives 42.
            if (discountAmount == null || discountAmount <= decimal.Zero)
            {
                // Percentage discount
                return productBasePrice * (100 - (decimal)discountPercentage) / 100;
            }

            // Fixed discount
            return productBasePrice - (decimal) discountAmount;
        }

        /// <summary>
        /// Percentage that unitPrice is below regularPrice, with 2 passed to MathUtil.Round.
        /// Example: 80 and 60 give 25.
        /// </summary>
        public decimal CalculateDefaultDiscountPercentage(decimal regularPrice, decimal unitPrice)
        {
            // Prevent division by 0
            var denominator = regularPrice == decimal.Zero ? decimal.One : regularPrice;

            return MathUtil.Round((regularPrice - unitPrice) / denominator * 100, 2);
        }

        /// <summary>
        /// Text for the next volume tier at this quantity. It takes the first non-null price book
        /// text for the variation, else text built from the trade agreement price, else an empty
        /// string.
        /// </summary>
        public string GetNextTierVolumePricingText(WpProduct product, int variationId, decimal quantity)
        {
            var dynamicPricingText = product.PriceBooks?.Where(i => i.VariationId == variationId).
                Select(g => GetPricingGroupNextTierVolumePricingText(g, quantity, product.TaxClass)).
                Where(p => p != null).
                FirstOrDefault();

            if (string.IsNullOrEmpty(dynamicPricingText))
            {
                // This fallback calls the trade agreement service without a validation model,
                // unlike GetDynamicPrice.
                var variation = product.Variations.FirstOrDefault(i => i.Id == variationId);
                var tradeAgreementPrice = _tradeAgreementService.GetDynamicTradeAgreementPrice(product, variation, quantity);
                dynamicPricingText = tradeAgreementPrice != null
                    ? GetPricingGroupText(tradeAgreementPrice.PriceConditionValue, tradeAgreementPrice.PriceConditionMode, tradeAgreementPrice.EffectivePrice, product.TaxClass)
                    : string.Empty;
            }
            return dynamicPricingText;
        }

        /// <summary>
        /// Delegates directly to GetAllVolumePricingsForVariationV1 with the same arguments.
        /// </summary>
        public System.Collections.Generic.IList<WpProductTableRatePricingItem> GetAllVolumePricingsForVariation(WpProduct product, WpVariation variation)
        {
            return GetAllVolumePricingsForVariationV1(product, variation);
        }
    }
}
