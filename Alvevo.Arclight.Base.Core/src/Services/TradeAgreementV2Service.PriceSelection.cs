/*
 * Selects trade agreement prices for a product variation and turns them into price info, falling
 * back to the variation's own regular and sale prices when no agreement price is found. For volume
 * pricing, each grouped condition value is written into a deep-cloned copy of the input model as
 * its Quantity, and each copy is evaluated separately. Evaluation reads site settings to choose
 * between evaluating base price and discount separately or picking the lowest effective price. It
 * then lets a result based on the base variation override that choice, and excludes tax last.
 * Other helpers filter agreement items by data type, by condition value and mode, by mixed group
 * membership, by price book origin and by precedence level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Force.DeepCloner;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class TradeAgreementV2Service : ITradeAgreementV2Service
    {
        /// <summary>
        /// Pick one with the lowest unitPrice
        /// </summary>
        /// <param name="productTradeAgreementItems"></param>
        private IList<WpTradeAgreementPrice> GetProductTradeAgreementPriceForVolumePricings(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            // A null or empty item list yields null rather than an empty list, so callers must
            // check for null as well as for no entries.
            if (productTradeAgreementItems.IsNullOrEmpty())
            {
                return null;
            }

            // When no condition values are derived from the items, there are no tiers to price, so
            // null is returned here too.
            var groupedConditionValues = GetProductTradeAgreementItemsConditionValueList(tradeAgreementDependentVariableModel, productTradeAgreementItems);

            if (groupedConditionValues.IsNullOrEmpty())
            {
                return null;
            }

            var productTradeAgreementPriceList = new List<WpTradeAgreementPrice>();

            // The clone keeps the caller's model untouched while its Quantity is overwritten per
            // tier. Only one clone is made, so each iteration reuses it and replaces the quantity
            // the previous one set.
            var clonedTradeAgreementDependentVariableModel = tradeAgreementDependentVariableModel.DeepClone();
            foreach (var conditionValue in groupedConditionValues)
            {
                // Each tier is priced as if the order quantity equalled the tier's condition
                // value. For example, with values 10 and 50 the lowest price is evaluated first
                // for quantity 10 and then for quantity 50.
                clonedTradeAgreementDependentVariableModel.Quantity = conditionValue;
                var lowestTradeAgreementPrice = GetLowestTradeAgreementPrice(clonedTradeAgreementDependentVariableModel, productTradeAgreementItems);

                if (lowestTradeAgreementPrice != null)
                {
                    // Tiers that produce no price are skipped, so the returned list can be shorter
                    // than the list of condition values. Each returned price records which value
                    // triggered it.
                    lowestTradeAgreementPrice.CurrentPriceConditionTriggerValue = conditionValue;
                    productTradeAgreementPriceList.Add(lowestTradeAgreementPrice);
                }
            }

            return productTradeAgreementPriceList;
        }

        public PriceAndTradeAgreementInfo GetTradeAgreementPriceInfo(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            bool returnRegularPriceByDefault = false)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            var variation = tradeAgreementDependentVariableModel.Variation;

            // The product is required. The variation, however, may be null, and only affects the
            // fallback prices below.
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            var productTradeAgreementPrice = GetTradeAgreementPrice(tradeAgreementDependentVariableModel, null);

            if (productTradeAgreementPrice != null)
            {
                // IsFromTradeAgreement is always the inverse of IsFromPriceBook, so a price book
                // hit is reported as not coming from a trade agreement.
                return new PriceAndTradeAgreementInfo
                {
                    Value = productTradeAgreementPrice.UnitPrice,
                    SaleValue = productTradeAgreementPrice.SaleUnitPrice,
                    OverwrittenBasePriceBeforeDiscount = productTradeAgreementPrice.OverwrittenBasePriceBeforeDiscount,
                    Discounts = productTradeAgreementPrice.Discounts,
                    IsFromTradeAgreement = !productTradeAgreementPrice.IsFromPriceBook,
                    IsFromPriceBook = productTradeAgreementPrice.IsFromPriceBook
                };
            }

            // This fallback uses a regular price of 0 when there is no variation. For regular 20
            // and sale 15, SaleValue is 15 by default, or 20 when returnRegularPriceByDefault is
            // true. Without a variation and with the flag off, SaleValue is null.
            var regularPrice = variation?.RegularPrice ?? 0;

            return new PriceAndTradeAgreementInfo
            {
                Value = regularPrice,
                SaleValue = returnRegularPriceByDefault ? regularPrice : variation?.SalePrice
            };
        }

        /// <summary>
        /// Reduces the items to at most one per matching condition value and mode. Items must pass
        /// the Product and Incoterm validations and have trade agreement data.
        /// </summary>
        private IList<WpProductTradeAgreementItem> GetFilteredProductTradeAgreementItemsBasedOnPricingCondition(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            var effectiveProductTradeAgreementItems = new List<WpProductTradeAgreementItem>();

            var productTradeAgreementValidationTypes = new List<TradeAgreementValidationType>
            {
                TradeAgreementValidationType.Product,
                TradeAgreementValidationType.Incoterm
            };

            foreach (var productTradeAgreementItem in productTradeAgreementItems)
            {
                if (!IsTradeAgreementValidationMatched(productTradeAgreementValidationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem, true))
                {
                    continue;
                }

                var tradeAgreementData = productTradeAgreementItem.TradeAgreementData;
                if (tradeAgreementData == null)
                {
                    continue;
                }

                var productTradeAgreementconditionMode = tradeAgreementData.ConditionMode;
                var productTradeAgreementconditionValue = tradeAgreementData.ConditionValue;

                // We could directly use the ConditionMode as a key but that doesn't means 'Eq_To'
                // and 'lte_To' would trigger the pricing to use the one with the highest priority level 
                if (!string.IsNullOrEmpty(productTradeAgreementconditionMode))
                {
                    // We fix one target but change the value by that to find a pricing conditon with the
                    // same value but higher precedence level someone set
                    var targetTradeAgreementItemPrecedenceLevel = productTradeAgreementItem.EffectivePrecedenceLevel;
                    var targetTradeAgreementItemEffectPrice = tradeAgreementData.EffectivePrice;
                    // The mode check is a substring match on the stored item's mode, so an
                    // existing mode that contains the new one counts as the same slot. The
                    // condition value must be equal.
                    var existedIndex = effectiveProductTradeAgreementItems.FindIndex(i => i.TradeAgreementData.ConditionValue == productTradeAgreementconditionValue
                        && i.TradeAgreementData.ConditionMode.Contains(productTradeAgreementconditionMode));

                    // If we can't find any trade agreement condition item with same condition mode
                    // just add one into the list
                    if (existedIndex == -1)
                    {
                        effectiveProductTradeAgreementItems.Add(productTradeAgreementItem);
                    }
                    else
                    {
                        var comparedTradeAgreementItem = effectiveProductTradeAgreementItems[existedIndex];
                        var comparedTradeAgreementItemPrecedenceLevel = comparedTradeAgreementItem.EffectivePrecedenceLevel;
                        var comparedTradeAgreementItemEffectPrice = comparedTradeAgreementItem.TradeAgreementData.EffectivePrice;
                        var shouldReplace = false;

                        // The precedence comparison between the new item and the stored one
                        // decides the winner first.
                        var tradeAgreementPrecedenceLevelComparisonType = GetTradeAgreementPrecedenceLevelComparisonType(targetTradeAgreementItemPrecedenceLevel,
                            comparedTradeAgreementItemPrecedenceLevel);

                        if (tradeAgreementPrecedenceLevelComparisonType == TradeAgreementPrecedenceLevelComparisonType.HigherPriority)
                        {
                            shouldReplace = true;
                        }

                        // If the priority level is the same, we'll start evaluating the effective price
                        if (tradeAgreementPrecedenceLevelComparisonType == TradeAgreementPrecedenceLevelComparisonType.SimilarPriority
                            && (targetTradeAgreementItemEffectPrice < comparedTradeAgreementItemEffectPrice))
                        {
                            shouldReplace = true;
                        }

                        if (shouldReplace)
                        {
                            // The winner replaces the stored item at the same index, so the list
                            // keeps its first-seen order of slots.
                            effectiveProductTradeAgreementItems[existedIndex] = productTradeAgreementItem;
                        }
                    }
                }
            }

            return effectiveProductTradeAgreementItems;
        }

        /// <summary>
        /// Chooses between a pool of mixed group items and a pool of ordinary items. The variation
        /// must not be null here because its Id is read.
        /// </summary>
        private IList<WpProductTradeAgreementItem> GetFilteredProductTradeAgreementItemsBasedOnMixedGroupType(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            var variation = tradeAgreementDependentVariableModel.Variation;

            var mixedFilteredProductTradeAgreementItems = new List<WpProductTradeAgreementItem>();
            var filteredProductTradeAgreementItems = new List<WpProductTradeAgreementItem>();

            var acceptedModelTradeAgreementDataTypes = new List<TradeAgreementDataType>
            {
                TradeAgreementDataType.Pricing
            };

            var acceptedModelTradeAgreementValidationTypes = new List<TradeAgreementValidationType>
            {
                TradeAgreementValidationType.Incoterm
            };

            var isProductBaseVariation = IsVariationBaseVariation(product, variation.Id);
            var hasMixedGettingFilteredProductTradeAgreementItems = productTradeAgreementItems.Any(i => i.IsMixedGroupType);

            // This means when the product and variation selected is the product default variation
            // and there was at least one mixed product trade agreement then we'll just try 
            // finding the pool for mixed product, otherwise, we'll just try finding the pool 
            // without mixed product.
            if (isProductBaseVariation && hasMixedGettingFilteredProductTradeAgreementItems)
            {
                foreach (var productTradeAgreementItem in productTradeAgreementItems)
                {
                    // A mixed item must be pricing data, pass Incoterm validation and match the
                    // product to join the pool.
                    if (!productTradeAgreementItem.IsMixedGroupType ||
                            !IsTradeAgreementDataTypeMatched(acceptedModelTradeAgreementDataTypes, productTradeAgreementItem, true) ||
                            !IsTradeAgreementValidationMatched(acceptedModelTradeAgreementValidationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem, true) ||
                            !IsTradeAgreementProductMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem))
                    {
                        continue;
                    }

                    mixedFilteredProductTradeAgreementItems.Add(productTradeAgreementItem);
                }
            }

            // The ordinary pool is built for non-base variations, or as a fallback when the mixed
            // pool came out empty. It excludes mixed items and, unlike the mixed pool, does not
            // check Incoterm validation.
            if (!isProductBaseVariation || mixedFilteredProductTradeAgreementItems.IsNullOrEmpty())
            {
                foreach (var productTradeAgreementItem in productTradeAgreementItems)
                {
                    if (productTradeAgreementItem.IsMixedGroupType ||
                            !IsTradeAgreementDataTypeMatched(acceptedModelTradeAgreementDataTypes, productTradeAgreementItem, true) ||
                            !IsTradeAgreementProductMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem))
                    {
                        continue;
                    }

                    filteredProductTradeAgreementItems.Add(productTradeAgreementItem);
                }
            }

            // The result is the mixed pool when it has items, otherwise the ordinary pool. It is
            // never null, though it may be empty.
            return mixedFilteredProductTradeAgreementItems.IsNullOrEmpty() ? filteredProductTradeAgreementItems : mixedFilteredProductTradeAgreementItems;
        }

        public IList<WpProductTradeAgreementItem> GetTradeAgreementItemsBasedOnDataType(TradeAgreementDataType tradeAgreementDataType
            , TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            // The model's Product must be non-null here. A null or empty item list returns null.
            var productTradeAgreementItems = tradeAgreementDependentVariableModel.Product.TradeAgreementItems;
            if (productTradeAgreementItems.IsNullOrEmpty())
            {
                return null;
            }

            // A data type not covered by the switch leaves this null, so the caller gets null
            // rather than an empty list.
            IList<WpProductTradeAgreementItem> returnList = null;

            switch (tradeAgreementDataType)
            {
                case TradeAgreementDataType.Pricing:
                    returnList = productTradeAgreementItems.Where(i => i.IsPricingType).ToList();
                    break;

                case TradeAgreementDataType.Document:
                    returnList = productTradeAgreementItems.Where(i => i.IsDocumentType).ToList();
                    break;

                case TradeAgreementDataType.MinimumStockHolding:
                    returnList = productTradeAgreementItems.Where(i => i.IsMinimumStockHoldingType).ToList();
                    break;

                case TradeAgreementDataType.MustSell:
                    returnList = productTradeAgreementItems.Where(i => i.IsMustSellType).ToList();
                    break;

                case TradeAgreementDataType.PurchaseLimit:
                    returnList = productTradeAgreementItems.Where(i => i.IsPurchaseLimitType).ToList();
                    break;

                case TradeAgreementDataType.Visibility:
                    returnList = productTradeAgreementItems.Where(i => i.IsVisibilityType).ToList();
                    break;

                case TradeAgreementDataType.MixedGroup:
                    returnList = productTradeAgreementItems.Where(i => i.IsMixedGroupType).ToList();
                    break;

                case TradeAgreementDataType.TeamVisibility:
                    returnList = productTradeAgreementItems.Where(i => i.IsTeamVisibilityType).ToList();
                    break;

                case TradeAgreementDataType.MinimumPrice:
                    returnList = productTradeAgreementItems.Where(i => i.IsMinimumPriceType).ToList();
                    break;
            }

            return returnList;
        }

        public IList<WpProductTradeAgreementItem> GetMostPriorityTradeAgreementItems(IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            // The smallest EffectivePrecedenceLevel value is treated as the most priority.
            var smallestEffectivePrecedenceValue = productTradeAgreementItems.Min(i => i.EffectivePrecedenceLevel);

            // Every item tied at the smallest level is returned. For levels 1, 1 and 3, the two
            // items at level 1 come back. Where never yields null, so the result is always the
            // filtered list.
            return productTradeAgreementItems.Where(i => i.EffectivePrecedenceLevel == smallestEffectivePrecedenceValue)?.ToList() ?? new List<WpProductTradeAgreementItem>();
        }

        public WpProductTradeAgreementItem GetMostPriorityTradeAgreementItem(IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            productTradeAgreementItems.Min(i => i.EffectivePrecedenceLevel);
            // OrderBy keeps the list order among ties, so the first item at the smallest level is
            // returned. An empty list gives null.
            return productTradeAgreementItems.OrderBy(i => i.EffectivePrecedenceLevel).FirstOrDefault();
        }

        /// <summary>
        /// Returns the price from the first price book item that passes Product validation,
        /// converted and with tax excluded. Later matching price book items are ignored, and no
        /// match yields null.
        /// </summary>
        private WpTradeAgreementPrice GetPriceBookTradeAgreementPrice(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            var productTradeAgreementItems = tradeAgreementDependentVariableModel.Product.TradeAgreementItems;
            if (productTradeAgreementItems.IsNullOrEmpty())
            {
                return null;
            }

            var productTradeAgreementValidationTypes = new List<TradeAgreementValidationType>
            {
                TradeAgreementValidationType.Product
            };

            foreach (var productTradeAgreementItem in productTradeAgreementItems)
            {
                if (!productTradeAgreementItem.IsFromPriceBook || !IsTradeAgreementValidationMatched(productTradeAgreementValidationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem, true))
                {
                    continue;
                }

                var tradeAgreementPrice = ToTradeAgreementPrice(tradeAgreementDependentVariableModel, productTradeAgreementItem);

                ExcludeTax(tradeAgreementDependentVariableModel, tradeAgreementPrice);

                return tradeAgreementPrice;
            }

            return null;
        }

        // Should not cater any parameter change e.g. unitPrice, quantity, conditionValue etc
        private WpTradeAgreementPrice GetLowestTradeAgreementPrice(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            // We did all the same evaluation for volume pricing and single pricing
            // if the logic has changed we can also try implementing the newly logic
            // if the logic is the same, we can just follow how we deal it then
            return GetEvaluatedTradeAgreementPrice(tradeAgreementDependentVariableModel, productTradeAgreementItems);
        }

        /// <summary>
        /// Shared by single and volume pricing. For volume tiers the model passed in is the cloned
        /// copy with the tier quantity set.
        /// </summary>
        private WpTradeAgreementPrice GetEvaluatedTradeAgreementPrice(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            // A missing settings branch at any level means the combined lowest-effective-price
            // strategy is used.
            var areBasePriceAndDiscountEvaluatedSeparately = _settings.CloudSettings?.Site?.TradeAgreement?.AreBasePriceAndDiscountEvaluatedSeparately ?? false;

            // Quantity annotation by conversion rate runs only when the site setting is on and the
            // model is not already marked as having non-base units of measure handled.
            if ((_settings.CloudSettings?.Site?.TradeAgreement?.IsNonBaseUomHandled ?? false) && !tradeAgreementDependentVariableModel.IsNonBaseUomHandled)
            {
                AnnotateTradeAgreementQuantityBasedOnConversionRate(tradeAgreementDependentVariableModel);
            }

            var evaluatedTradeAgreementPrice = areBasePriceAndDiscountEvaluatedSeparately
                ? GetTradeAgreementPriceByEvaluatingEachParameterSeparately(tradeAgreementDependentVariableModel, productTradeAgreementItems)
                : GetTradeAgreementPriceWithTheLowestEffectivePrice(tradeAgreementDependentVariableModel, productTradeAgreementItems);

            // A non-null result derived from the base variation takes precedence over the
            // evaluated price. Otherwise the evaluated price is kept.
            var basedOnBaseVariationTradeAgreementPrice = GetTradeAgreementPriceBasedOnBaseVariation(tradeAgreementDependentVariableModel, evaluatedTradeAgreementPrice, areBasePriceAndDiscountEvaluatedSeparately);

            if (basedOnBaseVariationTradeAgreementPrice != null)
            {
                evaluatedTradeAgreementPrice = basedOnBaseVariationTradeAgreementPrice;
            }

            // Tax is excluded only after the final price is chosen, so it is applied to the
            // returned price and not to a discarded candidate.
            ExcludeTax(tradeAgreementDependentVariableModel, evaluatedTradeAgreementPrice);

            return evaluatedTradeAgreementPrice;
        }
    }
}
