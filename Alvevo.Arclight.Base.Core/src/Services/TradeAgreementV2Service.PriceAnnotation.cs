/*
 * Works out trade-agreement pricing for cart items and products, mostly by changing the passed
 * models in place rather than returning results. The mixed-group pass matches each cart item to
 * trade agreement items and ranks those items. It then lets the highest-ranked item claim its cart
 * items first, and stores the resulting volume-pricing group on each cart item's related model.
 * Other helpers do the following: scale quantities and prices by a variation's conversion rate;
 * turn a base-price string into an absolute or percentage price; apply discounts and rename them
 * from custom discount settings; fill missing product and variation ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class TradeAgreementV2Service : ITradeAgreementV2Service
    {
        /// <summary>
        /// Works in two passes. The first pass groups cart items by the Id of each trade agreement
        /// item that is a MixedGroup item and passes Product and Incoterm validation. The second
        /// pass walks those items in ranked order. It checks each cart item against
        /// PriceConditionMode using the group's quantity, then writes the group to every matched
        /// cart item's CartItemRelatedModel. Each product's TradeAgreementItems is enumerated
        /// directly, so it must not be null.
        /// </summary>
        private void AnnotateCartItemRelatedModelV2(IList<CartItemViewModel> cartItems)
        {
            // The list holds each matched item once, in first-seen order, for ranking later. The
            // dictionary maps that item's Id to every cart item that matched it. Example: if cart
            // items A and B both match item 7, the dictionary holds 7 → [A, B] and the list holds
            // item 7 once.
            var validTradeAgreementItems = new List<WpProductTradeAgreementItem>();
            var validTradeAgreementItemDictionary = new Dictionary<int, IList<CartItemViewModel>>();

            foreach (var cartItem in cartItems)
            {
                // Package parents never join a volume-pricing group, so their trade agreement
                // items are not checked.
                if (cartItem.IsPackageParent)
                {
                    continue;
                }

                var product = cartItem.Product;
                var tradeAgreementDependentVariableModel = ToTradeAgreementDependentVariableModel(cartItem);
                var allProductTradeAgreementItems = product.TradeAgreementItems;
                var tradeAgreementDataTypes = new List<TradeAgreementDataType>
                {
                    TradeAgreementDataType.MixedGroup
                };
                var tradeAgreementValidationTypes = new List<TradeAgreementValidationType>
                {
                    TradeAgreementValidationType.Product,
                    TradeAgreementValidationType.Incoterm
                };

                foreach (var productTradeAgreementItem in allProductTradeAgreementItems)
                {
                    if (IsTradeAgreementDataTypeMatched(tradeAgreementDataTypes, productTradeAgreementItem, true) &&
                        IsTradeAgreementValidationMatched(tradeAgreementValidationTypes,
                            tradeAgreementDependentVariableModel, productTradeAgreementItem, true))
                    {
                        var ptaId = productTradeAgreementItem.Id;

                        // When a second cart item matches the same Id, it is only appended to the
                        // existing group. This keeps Ids unique in the list, so the second pass
                        // reads each group from the dictionary exactly once.
                        if (validTradeAgreementItemDictionary.ContainsKey(ptaId))
                        {
                            validTradeAgreementItemDictionary[ptaId].Add(cartItem);
                        }
                        else
                        {
                            validTradeAgreementItemDictionary.Add(ptaId, new List<CartItemViewModel>
                            {
                                cartItem,
                            });

                            validTradeAgreementItems.Add(productTradeAgreementItem);
                        }
                    }
                }
            }

            // If nothing matched, no cart item's related model is touched.
            if (validTradeAgreementItems.IsNullOrEmpty())
            {
                return;
            }

            // Lower EffectivePrecedenceLevel comes first, and ties go to the higher
            // ConditionValue. Example: (level 1, value 10), (level 2, value 100), (level 1, value
            // 50) sort as (1,50), (1,10), (2,100).
            var orderedPtaItems = validTradeAgreementItems
                .OrderBy(i => i.EffectivePrecedenceLevel)
                .ThenByDescending(i => i.TradeAgreementData.ConditionValue)
                .ToList();
            var tradeAgreementValidationTypeForVariation = new List<TradeAgreementValidationType>
            {
                TradeAgreementValidationType.PriceConditionMode
            };
            // Shared across all ranked items. Once a higher-ranked item takes a cart item into its
            // group, lower-ranked items cannot add it again.
            var currentlySelectedCartItemIds = new List<string>();

            foreach (var productTradeAgreementItem in orderedPtaItems)
            {
                var id = productTradeAgreementItem.Id;
                var matchedCartItems = validTradeAgreementItemDictionary[id];
                var cartItemRelatedItems = new List<CartItemRelatedItemModel>();
                // The quantity is computed from the whole matched group and copied onto each cart
                // item's model. The PriceConditionMode check therefore judges the group's
                // quantity, not a single line's.
                var answeredQuantity = GetQuantity(matchedCartItems);

                foreach (var cartItem in matchedCartItems)
                {
                    var tradeAgreementDependentVariableModel = ToTradeAgreementDependentVariableModel(cartItem);
                    tradeAgreementDependentVariableModel.Quantity = answeredQuantity;

                    if (IsTradeAgreementValidationMatched(tradeAgreementValidationTypeForVariation,
                        tradeAgreementDependentVariableModel, productTradeAgreementItem, true))
                    {
                        var cartItemId = cartItem.CartItemId;

                        // Skips cart items already claimed by an earlier, higher-ranked item, so
                        // they are not duplicated in this group.
                        if (!currentlySelectedCartItemIds.Contains(cartItemId))
                        {
                            currentlySelectedCartItemIds.Add(cartItemId);
                            var cartItemRelatedModel = ToCartItemRelatedItemModel(cartItem,
                                CartItemRelationshipType.VolumePricing,
                                TradeAgreementVolumePricingType.MixedSku);

                            cartItemRelatedItems.Add(cartItemRelatedModel);
                        }
                    }
                }

                foreach (var matchedCartItem in matchedCartItems)
                {
                    var relatedCartItemId = matchedCartItem.CartItemId;

                    // Cart items that matched but did not join this group keep their old item as
                    // PreviousSpecificProductTradeAgreementItem, and their specific item is
                    // cleared.
                    if (!cartItemRelatedItems.Any(i => i.CartItemRelationshipType == CartItemRelationshipType.VolumePricing
                                && i.CartItem.CartItemId == relatedCartItemId))
                    {
                        matchedCartItem.CartItemRelatedModel.PreviousSpecificProductTradeAgreementItem =
                            matchedCartItem.CartItemRelatedModel.SpecificProductTradeAgreementItem;
                        matchedCartItem.CartItemRelatedModel.SpecificProductTradeAgreementItem = null;
                    }
                    else
                    {
                        // Earlier VolumePricing relations on this cart item are gathered so that
                        // members dropped from the group can be kept as excluded entries.
                        var cartItemRelatedModels = matchedCartItem?.CartItemRelatedModel
                            ?.RelatedCartItems?.Where(i => i.CartItemRelationshipType == CartItemRelationshipType.VolumePricing)
                            ?? new List<CartItemRelatedItemModel>();

                        if (!cartItemRelatedModels.IsNullOrEmpty())
                        {
                            foreach (var item in cartItemRelatedModels)
                            {
                                var relatedCartModelItemId = item.CartItem.CartItemId;

                                // An earlier relation whose cart item is not in the new group is
                                // retyped in place as ExcludedVolumePricing and appended. The Id
                                // check keeps it from appearing twice in the list.
                                if (!cartItemRelatedItems.Any(i => i.CartItem.CartItemId == relatedCartModelItemId))
                                {
                                    item.CartItemRelationshipType = CartItemRelationshipType.ExcludedVolumePricing;
                                    cartItemRelatedItems.Add(item);
                                }
                            }
                        }

                        matchedCartItem.CartItemRelatedModel.PreviousSpecificProductTradeAgreementItem =
                            matchedCartItem.CartItemRelatedModel.SpecificProductTradeAgreementItem;
                        matchedCartItem.CartItemRelatedModel.SpecificProductTradeAgreementItem = null;

                        // The trade agreement item is applied only when at least two VolumePricing
                        // members share it. Example: a group holding only cart item A leaves A's
                        // specific item null.
                        if (cartItemRelatedItems.Where(i =>
                                    i.CartItemRelationshipType == CartItemRelationshipType.VolumePricing).Count() > 1)
                        {
                            matchedCartItem.CartItemRelatedModel.SpecificProductTradeAgreementItem =
                                productTradeAgreementItem;
                        }

                        // The same list instance is assigned to every member of the group, so all
                        // members share one list, including excluded entries appended while
                        // handling earlier members.
                        matchedCartItem.CartItemRelatedModel.RelatedCartItems = cartItemRelatedItems;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the model's Quantity with the value converted for its Variation, so later
        /// quantity checks use the variation's units.
        /// </summary>
        private void AnnotateTradeAgreementQuantityBasedOnConversionRate(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            var variation = tradeAgreementDependentVariableModel.Variation;
            var quantity = tradeAgreementDependentVariableModel.Quantity;

            tradeAgreementDependentVariableModel.Quantity = GetVariationQuantityBasedOnConversionRate(variation, quantity);
        }

        /// <summary>
        /// Example: with conversion rate 12, a unit price of 2 becomes 24 and a "unit" discount of
        /// 0.5 becomes 6. A percentage discount of 10 stays 10, because it already scales with the
        /// price. The "unit" type test is a case-sensitive string comparison.
        /// </summary>
        private void AnnotateTradeAgreementPriceBasedOnConversionRate(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpTradeAgreementPrice tradeAgreementPrice)
        {
            var conversionRate = tradeAgreementDependentVariableModel.Variation.ConversionRate;

            tradeAgreementPrice.UnitPrice *= conversionRate;
            tradeAgreementPrice.SaleUnitPrice *= conversionRate;

            var discounts = tradeAgreementPrice.Discounts;

            if (discounts.IsNullOrEmpty())
            {
                return;
            }

            foreach (var discount in discounts)
            {
                if (discount.Type.Equals("unit"))
                {
                    discount.Value *= conversionRate;
                }
            }
        }

        /// <summary>
        /// Returns without changing the product when the product is null or has no trade agreement
        /// items. IsMustSell is set to whether any item is a must-sell type. Attachments are
        /// replaced only when at least one Document-type item applies; otherwise they are left as
        /// they were.
        /// </summary>
        public void AnnotateAdditionalProductTradeAgreementItemInformation(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            var product = tradeAgreementDependentVariableModel.Product;

            if (product == null)
            {
                return;
            }

            var allProductTradeAgreementItems = product.TradeAgreementItems;

            if (allProductTradeAgreementItems.IsNullOrEmpty())
            {
                return;
            }

            var isMustSell = allProductTradeAgreementItems.Any(i => i.IsMustSellType);

            product.IsMustSell = isMustSell;

            var productTradeAgreementItems = GetTradeAgreementItemsBasedOnDataType(TradeAgreementDataType.Document, tradeAgreementDependentVariableModel);

            if (!productTradeAgreementItems.IsNullOrEmpty())
            {
                // Only the files of the single item chosen as top priority are used, even when
                // several Document items apply.
                var documents = GetMostPriorityTradeAgreementItem(productTradeAgreementItems)
                    .TradeAgreementData.Files;

                product.Attachments = documents;
            }
        }

        /// <summary>
        /// This function created to retrieved CartItemRelatedItemModel
        /// Conditions that satisfy the CartItemRelatedItemModel provided in the parameter
        ///   - Is not exclude in this module
        ///   - Match with the conditions to be part of same volume pricing group depending on the same sku type
        /// </summary>
        /// <param name="cartItem"></param>
        /// <param name="comparisonCartItems"></param>
        /// <param name="isSimilarSkuForced"></param>
        /// <returns>List of CartItemRelatedItemModel</returns>
        private IList<CartItemRelatedItemModel> GetCartItemRelatedModelBasedOnVolumePricing(
            CartItemViewModel cartItem,
            IList<CartItemViewModel> comparisonCartItems,
            bool isSimilarSkuForced = false)
        {
            var cartItemRelatedItems = new List<CartItemRelatedItemModel>();
            var volumePricingType = cartItem.IsPartOfMixedSkuGroup ? 
                TradeAgreementVolumePricingType.MixedSku : // Mixed SKU
                TradeAgreementVolumePricingType.SimilarSku; // Same SKU

            if (isSimilarSkuForced)
            {
                volumePricingType = TradeAgreementVolumePricingType.SimilarSku;
            }

            foreach (var comparisonCartItem in comparisonCartItems)
            {
                // Because && short-circuits, package parents are rejected before the type and
                // incoterm checks run. Each remaining comparison item must pass both checks to be
                // added.
                if (!comparisonCartItem.IsPackageParent &&
                    IsTradeAgreementVolumePricingTypeMatched(volumePricingType, cartItem, comparisonCartItem) &&
                    IsIncotermMatched(cartItem, comparisonCartItem))
                {
                    var cartItemRelatedItemModel = ToCartItemRelatedItemModel(
                        comparisonCartItem,
                        CartItemRelationshipType.VolumePricing, // Volume Pricing
                        volumePricingType);

                    cartItemRelatedItems.Add(cartItemRelatedItemModel);
                }
            }

            return cartItemRelatedItems;
        }

        /// <summary>
        /// The steps run in a fixed order. The original price is resolved first, then the
        /// discounted unit price, then tax exclusion. The minimum-price check last receives the
        /// pre-discount original price, not the discounted one. Items without TradeAgreementData
        /// are left unchanged.
        /// </summary>
        private void AnnotateTradeAgreementPrice(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var tradeAgreementData = productTradeAgreementItem.TradeAgreementData;

            if (tradeAgreementData == null)
            {
                return;
            }

            var originalPrice = GetOriginalPrice(tradeAgreementDependentVariableModel, productTradeAgreementItem);

            // Update unit price
            UpdateTradeAgreementPriceAfterDiscount(originalPrice, productTradeAgreementItem);
            
            ExcludeTax(tradeAgreementDependentVariableModel, productTradeAgreementItem);

            if (productTradeAgreementItem.IsMinimumPriceType)
            {
                AnnotateTradeAgreementMinimumPrice(tradeAgreementDependentVariableModel, productTradeAgreementItem, originalPrice);
            }
        }

        /// <summary>
        /// A null discounted price means no discount result, so the data and its discount names are
        /// left as they were.
        /// </summary>
        private void UpdateTradeAgreementPriceAfterDiscount(decimal originalPrice, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var tradeAgreementData = productTradeAgreementItem.TradeAgreementData;
            var priceAfterDiscount = GetPriceBasedOnTradeAgreementDiscount(originalPrice, productTradeAgreementItem);

            if (!priceAfterDiscount.HasValue)
            {
                return;
            }

            // OriginalPrice takes the larger of the two values. Example: original 100 and
            // discounted 80 give OriginalPrice 100 and UnitPrice 80. Original 100 and a result of
            // 120 set both to 120.
            var isDiscounted = priceAfterDiscount > originalPrice;

            tradeAgreementData.OriginalPrice = isDiscounted ? priceAfterDiscount.Value : originalPrice;
            tradeAgreementData.UnitPrice = priceAfterDiscount;

            if (isDiscounted)
            {
                // Clone the Discount 
                tradeAgreementData.Discount.Clone();
            }

            AnnotateTradeAgreementCustomDiscountDetails(tradeAgreementData);
        }

        /// <summary>
        /// Does nothing unless the custom discount setting exists and is enabled. The names come
        /// from the line-item discounts whose Id matches each configured Id; a missing match gives
        /// an empty name. A single discount is renamed by its type. Any other type, or zero
        /// discounts, leaves the names as they are.
        /// </summary>
        private void AnnotateTradeAgreementCustomDiscountDetails(WpProductTradeAgreementData productTradeAgreementData)
        {
            var customDiscount = _settings.CloudSettings.SettingsDocument?.CustomDiscount;

            if (!(customDiscount?.IsCustomDiscountEnabled ?? false))
            {
                return;
            }

            var lineItemDiscounts = customDiscount.LineItemDiscounts;
            var discounts = productTradeAgreementData.Discounts;
            var discountCount = discounts.Count;

            var absoluteDiscountName = lineItemDiscounts.FirstOrDefault(i => customDiscount.ApplySingleAbsoluteDiscountToLineItemDiscountId == i.Id)?.Name ?? string.Empty;
            var percentageDiscountName = lineItemDiscounts.FirstOrDefault(i => customDiscount.ApplySinglePercentageDiscountToLineItemDiscountId == i.Id)?.Name ?? string.Empty;
            var multipleDiscountName = lineItemDiscounts.FirstOrDefault(i => customDiscount.ApplyMultipleDiscountToLineItemDiscountId == i.Id)?.Name ?? string.Empty;
            
            // Update the first discount only
            if (discountCount == 1)
            {
                var discount = discounts.FirstOrDefault();

                if (discount.Type == "unit")
                {
                    discount.Name = absoluteDiscountName;
                }
                else if (discount.Type == "percentage")
                {
                    discount.Name = percentageDiscountName;
                }
            }
            else if (discountCount > 1)
            {
                // The first discount is captured before Clear, so that same object is reused as
                // the one remaining discount.
                var discount = discounts.FirstOrDefault();

                productTradeAgreementData.Discounts.Clear();

                discount.Name = multipleDiscountName;
                discount.Type = "unit";
                // Several discounts collapse into one unit discount: OriginalPrice minus
                // UnitPrice, rounded for display. Example: OriginalPrice 100 and UnitPrice 72.5
                // give one unit discount of 27.5. A null UnitPrice counts as 0, so the amount
                // equals OriginalPrice.
                var discountAmount = productTradeAgreementData.OriginalPrice - (productTradeAgreementData.UnitPrice ?? 0);

                discountAmount = MathUtil.RoundForDisplay(discountAmount);
                discount.Value = discountAmount;

                productTradeAgreementData.Discounts.Add(discount);
            }
        }

        /// <summary>
        /// Only missing ids are filled, taken from the model's Product and Variation. Ids already
        /// on the item are kept.
        /// </summary>
        private void AnnotateTradeAgreementItemProductDetails(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var productId = productTradeAgreementItem.ProductId;
            var variationId = productTradeAgreementItem.VariationId;

            if (!productId.HasValue)
            {
                var product = tradeAgreementDependentVariableModel.Product;
                var id = product.Id;

                productTradeAgreementItem.ProductId = id;
            }

            if (!variationId.HasValue)
            {
                var variation = tradeAgreementDependentVariableModel.Variation;
                var id = variation.Id;

                productTradeAgreementItem.VariationId = id;
            }
        }

        /// <summary>
        /// Returns 1 for a mixed-group item with a non-empty ProductGroup when cross-line items are
        /// prioritized. Otherwise it returns the item's stored EffectivePrecedenceLevel unchanged.
        /// </summary>
        private int GetTradeAgreementItemEffectivePrecedenceLevel(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var isPrioritized = tradeAgreementDependentVariableModel.IsCrossLineItemTradeAgreementPrioritized;
            var precedenceLevel = productTradeAgreementItem.EffectivePrecedenceLevel;

            if (isPrioritized &&
                !string.IsNullOrEmpty(productTradeAgreementItem.ProductGroup) &&
                productTradeAgreementItem.IsMixedGroupType)
            {
                return 1;
            }

            return precedenceLevel;
        }

        private decimal GetOriginalPrice(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            var variation = tradeAgreementDependentVariableModel.Variation;
            var isTaxExclusionCalculated = product.IsTaxExclusionCalculated;
            // The regular price falls back from RegularPriceBeforeDiscount, to RegularPrice, to 0.
            // The base-price string is then resolved against it.
            var regularPrice = variation.RegularPriceBeforeDiscount ?? (variation.RegularPrice ?? 0);
            var basePrice = productTradeAgreementItem.TradeAgreementData.BasePrice;
            var originalPrice = GetOriginalPrice(basePrice, regularPrice);

            if (isTaxExclusionCalculated)
            {
                // For products with tax exclusion calculated, the resolved price is converted to a
                // tax-inclusive price before it is returned.
                return _taxService.GetTaxInclusivePrice(originalPrice, product);
            }

            return originalPrice;
        }
        
        /// <summary>
        /// Resolves a base-price string. Examples with originalPrice 50: "" gives 50; "45.5" gives
        /// 45.5; "80%" drops its last character, parses 80 and gives 40; "0%" or "-5%" gives 50. A
        /// string whose last-character-trimmed part does not parse, such as "ab", also gives 50.
        /// </summary>
        private decimal GetOriginalPrice(string basePrice, decimal originalPrice)
        {
            //Condition to handle basePrice null or empty
            if (string.IsNullOrEmpty(basePrice))
            {
                return originalPrice;
            }

            //Condition to handle basePrice as decimal
            if (decimal.TryParse(basePrice, out var absolutePrice))
            {
                return absolutePrice;
            }

            //Condition to hand basePrice as a percentage
            var basePriceLength = basePrice.Count() - 1;

            if (!decimal.TryParse(basePrice.Remove(basePriceLength), out var percentage))
            {
                return originalPrice;
            }

            return percentage <= 0 ? originalPrice : originalPrice * (percentage / 100);
        }

        /// <summary>
        /// A string containing "%" has the sign trimmed from both ends and is used as a percentage
        /// of the given price: "15%" on 200 gives 30. Any other string is parsed as the absolute
        /// price itself.
        /// </summary>
        private decimal GetAbsolutePrice(decimal originalAbsolutePrice, string calculationString)
        {
            if (calculationString.Contains("%"))
            {
                var percentage = DecimalUtil.Parse(calculationString.Trim(char.Parse("%")));

                return originalAbsolutePrice * (percentage / 100);
            }
            else
            {
                return DecimalUtil.Parse(calculationString);
            }
        }

        /// <summary>
        /// Example: "10%" gives a "percentage" discount of 10, and "5" gives a "unit" discount of
        /// 5. These type strings are the ones compared against when scaling and renaming discounts.
        /// </summary>
        private Discount GetDiscountFromTradeAgreementPriceString(string discountString)
        {
            if (discountString.Contains("%"))
            {
                var percentage =
                    DecimalUtil.Parse(discountString.Trim(char.Parse("%")));

                return new Discount
                {
                    DiscountCategory = "Trade Agreement",
                    Type = "percentage",
                    Value = percentage
                };
            }
            else
            {
                var discountValue = DecimalUtil.Parse(discountString);

                return new Discount
                {
                    DiscountCategory = "Trade Agreement",
                    Type = "unit",
                    Value = discountValue
                };
            }
        }

        /// <summary>
        /// Returns the incoterm selected for the whole document. The null-conditional access gives
        /// null for a null model, as in the line-item variant below.
        /// </summary>
        private IncotermModel GetIncotermFromDocumentLevel(
            TradeAgreementValidationModel tradeAgreementValidationModel)
        {
            return tradeAgreementValidationModel?.SelectedIncoterm;
        }

        private IncotermModel GetIncotermFromLineItemLevel(
            TradeAgreementValidationModel tradeAgreementValidationModel)
        {
            return tradeAgreementValidationModel?.SelectedIncotermFromLineItem;
        }
        
        /// <summary>
        /// Passes the agreement's StartsAt and EndsAt to the overload that does the date check.
        /// </summary>
        public bool IsTradeAgreementDateEffective(WpProductTradeAgreement tradeAgreement)
        {
            var effectiveFrom = tradeAgreement.StartsAt;
            var effectiveUntil = tradeAgreement.EndsAt;

            return IsTradeAgreementDateEffective(effectiveFrom, effectiveUntil);
        }
    }
}
