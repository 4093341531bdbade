/*
 * Decides whether a trade agreement item applies to a given product, customer, cart line or moment
 * in time, by combining many small yes/no tests. The public list matchers run each requested
 * validation, data type or volume-pricing rule through a switch-based dispatcher, and either
 * require every rule to pass or accept the first one that does. Product and similar-SKU checks
 * branch on the site's IsNonBaseUomHandled setting into V2 variants, and incoterm checks are
 * bypassed entirely when the incoterm feature is off. Nothing is cached between calls; results
 * depend only on the arguments, the shared _settings and _session, and the current clock.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class TradeAgreementV2Service : ITradeAgreementV2Service
    {
        public bool IsTradeAgreementDateEffective(WpProductTradeAgreementItem productTradeAgreementItem)
        {
            // The item's stored dates are treated as UTC and shifted to local time, so they can be
            // compared against DateTime.Now in the private overload, which runs with isDateTimeUtc
            // left false.
            System.DateTime? startDate = null;

            if (productTradeAgreementItem.StartDate.HasValue)
            {
                startDate = System.DateTime.SpecifyKind(productTradeAgreementItem.StartDate.Value, System.DateTimeKind.Utc).ToLocalTime();
            }

            System.DateTime? endDate = null;

            if (productTradeAgreementItem.EndDate.HasValue)
            {
                endDate = System.DateTime.SpecifyKind(productTradeAgreementItem.EndDate.Value, System.DateTimeKind.Utc).ToLocalTime();
            }

            // A missing start or end leaves that side open, so an item with neither date is always
            // effective.
            return IsTradeAgreementDateEffective(startDate, endDate);
        }

        private bool IsTradeAgreementDateEffective(System.DateTime? startDate, System.DateTime? endDate, bool isDateTimeUtc = false)
        {
            // The clock must be in the same kind as the bounds; when isDateTimeUtc is true the
            // caller is expected to pass UTC bounds.
            var now = isDateTimeUtc ? System.DateTime.UtcNow : System.DateTime.Now;
            // Both bounds are inclusive: with a start of 09:00 and an end of 17:00, both 09:00 and
            // 17:00 count as effective, while 08:59 and 17:01 do not.
            if (startDate.HasValue && now < startDate)
            {
                return false;
            }

            if (endDate.HasValue && now > endDate)
            {
                return false;
            }

            return true;
        }

        private bool IsTradeAgreementItemTargetBaseVariation(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            // Without a product there is no base variation to compare against, so the item cannot
            // target it.
            var product = tradeAgreementDependentVariableModel.Product;
            if (product == null)
            {
                return false;
            }

            // An item without a variation id is not treated as targeting the base variation, even
            // though other checks treat a null variation id as a wildcard.
            var productTradeAgreementItemVariationId = productTradeAgreementItem.VariationId;
            if (productTradeAgreementItemVariationId == null)
            {
                return false;
            }

            // The base variation is resolved through the product's own GetBaseVariation call, not
            // through the private helper below.
            var baseVariationId = product.GetBaseVariation().Id;
            return baseVariationId == productTradeAgreementItemVariationId;
        }

        /// <summary>
        /// A base variation is the first visible variation whose conversion rate is exactly 1,
        /// meaning one unit of it equals one base unit.
        /// </summary>
        private WpVariation GetBaseVariation(WpProduct product)
        {
            // Bundles and composites are never given a base variation, so callers get null for
            // them.
            if (product.IsBundleOrComposite)
            {
                return null;
            }

            var variations = product.Variations;
            if (variations == null)
            {
                return null;
            }

            // When several visible variations have a rate of 1, list order decides, and only the
            // first one is returned.
            var baseVariation = variations.FirstOrDefault(v => v.IsVisible && v.ConversionRate == decimal.One);
            return baseVariation;
        }

        /// <summary>
        /// Unpacks the model and defers to the id-based overload, returning false when the model
        /// has no product.
        /// </summary>
        private bool IsVariationBaseVariation(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            var variation = tradeAgreementDependentVariableModel.Variation;

            if (product == null)
            {
                return false;
            }

            var variationId = variation.Id;
            return IsVariationBaseVariation(product, variationId);
        }

        /// <summary>
        /// Uses the same visible-and-rate-1 rule as GetBaseVariation, but compares only the ids.
        /// </summary>
        private bool IsVariationBaseVariation(WpProduct product, int variationId)
        {
            if (product.IsBundleOrComposite)
            {
                return false;
            }

            // Null variations or no qualifying variation give a null id here.
            var baseVariationId = product.Variations?.FirstOrDefault(v => v.IsVisible && v.ConversionRate == decimal.One)?.Id;
            // A missing base id becomes 0, so in that case only a variationId of 0 compares equal.
            return baseVariationId.GetValueOrDefault() == variationId;
        }

        /// <summary>
        /// A dependent-variable model counts as usable only when both a product and a selected
        /// variation are present.
        /// </summary>
        private bool IsTradeAgreementDependentVariableValid(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            var variation = tradeAgreementDependentVariableModel.Variation;
            if (product == null || variation == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every validation type is checked against the same model and item. In all-mode the first
        /// failure returns false; in any-mode the first success returns true. For example, with
        /// [Customer, Product] where Customer fails, all-mode stops and returns false after
        /// Customer, while any-mode goes on to Product.
        /// </summary>
        public bool IsTradeAgreementValidationMatched(IList<TradeAgreementValidationType> tradeAgreementValidationTypes, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem, bool isAllMatchingRequired = true, bool skippingVariationIdCheck = false)
        {
            foreach (var tradeAgreementValidationType in tradeAgreementValidationTypes)
            {
                var isMatched = IsTradeAgreementValidationMatched(tradeAgreementValidationType, tradeAgreementDependentVariableModel, productTradeAgreementItem, skippingVariationIdCheck);
                if (isAllMatchingRequired && !isMatched)
                {
                    return false;
                }

                if (!isAllMatchingRequired && isMatched)
                {
                    return true;
                }
            }

            // Reaching here means no early exit, and the return value also settles the empty-list
            // case. An empty list gives true in all-mode because nothing failed, and false in
            // any-mode because nothing matched.
            return isAllMatchingRequired;
        }

        /// <summary>
        /// Uses the same all/any short-circuit as the validation matcher, testing the item's type
        /// flags. An empty list yields isAllMatchingRequired.
        /// </summary>
        public bool IsTradeAgreementDataTypeMatched(IList<TradeAgreementDataType> tradeAgreementDataTypes, WpProductTradeAgreementItem productTradeAgreementItem, bool isAllMatchingRequired = true)
        {
            foreach (var tradeAgreementDataType in tradeAgreementDataTypes)
            {
                var isMatched = IsTradeAgreementDataTypeMatched(tradeAgreementDataType, productTradeAgreementItem);
                if (isAllMatchingRequired && !isMatched)
                {
                    return false;
                }

                if (!isAllMatchingRequired && isMatched)
                {
                    return true;
                }
            }

            return isAllMatchingRequired;
        }

        /// <summary>
        /// Uses the same all/any short-circuit for volume-pricing rules, comparing one cart line
        /// with another. An empty list yields isAllMatchingRequired.
        /// </summary>
        public bool IsTradeAgreementVolumePricingTypeMatched(IList<TradeAgreementVolumePricingType> tradeAgreementVolumePricingTypes, CartItemViewModel cartItem, CartItemViewModel comparisionCartItem, bool isAllMatchingRequired = true)
        {
            foreach (var tradeAgreementVolumePricingType in tradeAgreementVolumePricingTypes)
            {
                var isMatched = IsTradeAgreementVolumePricingTypeMatched(tradeAgreementVolumePricingType, cartItem, comparisionCartItem);
                if (isAllMatchingRequired && !isMatched)
                {
                    return false;
                }

                if (!isAllMatchingRequired && isMatched)
                {
                    return true;
                }
            }

            return isAllMatchingRequired;
        }

        /// <summary>
        /// Unrecognised validation types fail the match rather than being ignored.
        /// skippingVariationIdCheck only affects the Product case.
        /// </summary>
        private bool IsTradeAgreementValidationMatched(TradeAgreementValidationType tradeAgreementValidationType, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem, bool skippingVariationIdCheck = false)
        {
            switch (tradeAgreementValidationType)
            {
                case TradeAgreementValidationType.Customer:
                    return IsTradeAgreementCustomerMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem);
                case TradeAgreementValidationType.Product:
                    return IsTradeAgreementProductMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem, skippingVariationIdCheck);
                case TradeAgreementValidationType.PriceConditionMode:
                    return IsTradeAgreementPriceConditionModeMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem);
                case TradeAgreementValidationType.Incoterm:
                    return IsTradeAgreementIncotermMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem);
                case TradeAgreementValidationType.SpecificProductTradeAgreementItem:
                    return IsProductTradeAgreementItemMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem);
                case TradeAgreementValidationType.CurrentUser:
                    return IsTradeAgreementCurrentUserMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each data type maps to one boolean flag on the item, and an unknown type never matches.
        /// </summary>
        private bool IsTradeAgreementDataTypeMatched(TradeAgreementDataType tradeAgreementDataType, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            switch (tradeAgreementDataType)
            {
                case TradeAgreementDataType.Pricing:
                    return productTradeAgreementItem.IsPricingType;
                case TradeAgreementDataType.Document:
                    return productTradeAgreementItem.IsDocumentType;
                case TradeAgreementDataType.MinimumStockHolding:
                    return productTradeAgreementItem.IsMinimumStockHoldingType;
                case TradeAgreementDataType.MustSell:
                    return productTradeAgreementItem.IsMustSellType;
                case TradeAgreementDataType.PurchaseLimit:
                    return productTradeAgreementItem.IsPurchaseLimitType;
                case TradeAgreementDataType.Visibility:
                    return productTradeAgreementItem.IsVisibilityType;
                case TradeAgreementDataType.MixedGroup:
                    return productTradeAgreementItem.IsMixedGroupType;
                case TradeAgreementDataType.TeamVisibility:
                    return productTradeAgreementItem.IsTeamVisibilityType;
                case TradeAgreementDataType.MinimumPrice:
                    return productTradeAgreementItem.IsMinimumPriceType;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Unknown volume-pricing types never match.
        /// </summary>
        private bool IsTradeAgreementVolumePricingTypeMatched(TradeAgreementVolumePricingType tradeAgreementVolumePricingType, CartItemViewModel cartItem, CartItemViewModel comparisonCartItem)
        {
            switch (tradeAgreementVolumePricingType)
            {
                case TradeAgreementVolumePricingType.SimilarSku:
                    return IsCartItemSimilarSkuMatched(cartItem, comparisonCartItem);
                case TradeAgreementVolumePricingType.MixedSku:
                    return IsCartItemMixedSkuMatched(cartItem, comparisonCartItem);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Customer and CurrentUser validations share this path, and the flag only chooses which
        /// user is handed on: the session's current user or the model's User.
        /// </summary>
        private bool IsTradeAgreementCustomerMatched(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem, bool isCurrentUserCheckEnabled = false)
        {
            var user = isCurrentUserCheckEnabled ? _session.CurrentUser : tradeAgreementDependentVariableModel.User;
            return IsProductTradeAgreementUserMatched(user, productTradeAgreementItem);
        }

        /// <summary>
        /// An agreement with no tier applies to every customer, whereas a customer with no tiers
        /// cannot satisfy an agreement that names one.
        /// </summary>
        private bool IsCustomerTierMatched(IList<string> customerTiers, string tradeAgreementCustomerTier)
        {
            if (string.IsNullOrEmpty(tradeAgreementCustomerTier))
            {
                return true;
            }

            if (customerTiers.IsNullOrEmpty())
            {
                return false;
            }

            foreach (var customerTier in customerTiers)
            {
                // The comparison is an exact, case-sensitive string match, so "Gold" does not
                // match "gold".
                if (customerTier.Equals(tradeAgreementCustomerTier))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This is the variant used when non-base units of measure are handled. The tests run in a
        /// fixed order: product id, then variation id, then product group, and the first failure
        /// stops the rest.
        /// </summary>
        private bool IsTradeAgreementProductMatchedV2(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem, bool skippingVariationIdCheck = false)
        {
            var isProductIdMatched = IsProductIdMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem);
            if (!isProductIdMatched)
            {
                return false;
            }

            var isVariationIdMatched = IsVariationIdMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem);
            // The variation comparison still runs, but its result is overridden when the caller
            // asks to skip it.
            if (skippingVariationIdCheck)
            {
                isVariationIdMatched = true;
            }
            if (!isVariationIdMatched)
            {
                return false;
            }

            var isProductGroupMatched = IsTradeAgreementProductGroupMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem);
            if (isProductGroupMatched)
            {
                return true;
            }

            // This line is reached only when the group check has failed, so the expression
            // evaluates to false.
            return (isProductIdMatched && isVariationIdMatched && isProductGroupMatched);
        }

        private bool IsTradeAgreementProductMatched(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem, bool skippingVariationIdCheck = false)
        {
            // A missing settings chain leaves isNonBaseUomHandled null, and null routes to the
            // original logic below, not to V2.
            var isNonBaseUomHandled = _settings.CloudSettings?.Site?.TradeAgreement?.IsNonBaseUomHandled;
            if (isNonBaseUomHandled == true)
            {
                return IsTradeAgreementProductMatchedV2(tradeAgreementDependentVariableModel, productTradeAgreementItem, skippingVariationIdCheck);
            }

            var product = tradeAgreementDependentVariableModel.Product;
            var variation = tradeAgreementDependentVariableModel.Variation;

            if (product == null)
            {
                return false;
            }

            var productId = product.Id;
            var variationId = variation?.Id;

            var tradeAgreementProductId = productTradeAgreementItem.ProductId;
            var tradeAgreementVariationId = productTradeAgreementItem.VariationId;

            // A null agreement product id acts as a wildcard that matches any product.
            bool isProductIdMatched;
            if (tradeAgreementProductId != null)
            {
                isProductIdMatched = tradeAgreementProductId == productId;
            }
            else
            {
                isProductIdMatched = true;
            }

            bool isVariationIdMatched;
            // The variation ids are compared only when both sides have one; if either is missing,
            // the variation test passes.
            if (tradeAgreementVariationId != null && variationId != null)
            {
                isVariationIdMatched = tradeAgreementVariationId == variationId;
            }
            else
            {
                isVariationIdMatched = true;
            }

            // The group check runs even when the id checks have already failed, because all three
            // results are combined only at the end.
            var isProductGroupMatched = IsTradeAgreementProductGroupMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem);

            // skippingVariationIdCheck removes the variation condition, but the product id and
            // product group must still match.
            return (isProductIdMatched && (skippingVariationIdCheck || isVariationIdMatched)) && isProductGroupMatched;
        }

        /// <summary>
        /// Without a product, nothing can match. Otherwise a null agreement product id matches any
        /// product, and a set id must equal the product's id.
        /// </summary>
        private bool IsProductIdMatched(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var product = tradeAgreementDependentVariableModel.Product;

            if (product == null)
            {
                return false;
            }

            var productId = product.Id;
            var tradeAgreementProductId = productTradeAgreementItem.ProductId;

            if (tradeAgreementProductId != null)
            {
                return tradeAgreementProductId == productId;
            }

            return true;
        }

        private bool IsVariationIdMatched(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            var variation = tradeAgreementDependentVariableModel.Variation;

            // With no product the check fails, even though a missing variation alone would pass.
            if (product == null)
            {
                return false;
            }

            var variationId = variation?.Id;
            var tradeAgreementVariationId = productTradeAgreementItem.VariationId;

            // If either side lacks a variation id, the check passes. For example, a model
            // variation of 42 against an item with no variation id matches.
            if (variationId == null || tradeAgreementVariationId == null)
            {
                return true;
            }

            var variationIdVal = variationId.Value;
            var tradeAgreementVariationIdVal = tradeAgreementVariationId.Value;

            // The list holds only the model's variation id, so the loop below amounts to a direct
            // equality test against the item's variation id.
            var variationIdList = new List<int>();

            variationIdList.Add(variationIdVal);

            foreach (var itemVariationId in variationIdList)
            {
                if (itemVariationId == tradeAgreementVariationIdVal)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsTradeAgreementProductGroupMatched(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            if (product == null)
            {
                return false;
            }

            // A non-empty SpecificProductGroup on the model replaces the product's own groups, so
            // only that one group is tested.
            var productGroup = tradeAgreementDependentVariableModel.SpecificProductGroup;

            IList<string> groups;
            if (!string.IsNullOrEmpty(productGroup))
            {
                IList<string> productGroups = new List<string> { productGroup };
                groups = productGroups;
            }
            else
            {
                groups = product.ProductGroups;
            }

            var tradeAgreementProductGroup = productTradeAgreementItem.ProductGroup;
            // An item without a product group applies to every product.
            if (string.IsNullOrEmpty(tradeAgreementProductGroup))
            {
                return true;
            }

            // The item names a group but the product has none, so there is nothing that could
            // match it.
            if (!string.IsNullOrEmpty(tradeAgreementProductGroup) && groups.IsNullOrEmpty())
            {
                return false;
            }

            foreach (var pg in groups)
            {
                // Matching is exact and case-sensitive. For example, groups ["Dairy", "Frozen"]
                // against an item group of "Frozen" match, while "frozen" would not.
                if (pg.Equals(tradeAgreementProductGroup))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsTradeAgreementPriceConditionModeMatched(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            // Price conditions live in the item's trade agreement data, so an item without that
            // data can never meet one.
            var tradeAgreementData = productTradeAgreementItem.TradeAgreementData;
            if (tradeAgreementData == null)
            {
                return false;
            }

            // Only pricing-type items carry a price condition, so non-pricing items are rejected
            // before any figures are computed.
            var isPricingTypeMatched = IsTradeAgreementDataTypeMatched(new List<TradeAgreementDataType> { TradeAgreementDataType.Pricing }, productTradeAgreementItem, true);
            if (!isPricingTypeMatched)
            {
                return false;
            }

            var variation = tradeAgreementDependentVariableModel.Variation;
            var quantity = tradeAgreementDependentVariableModel.Quantity;

            var conditionMode = tradeAgreementData.ConditionMode;
            var conditionValue = tradeAgreementData.ConditionValue;
            var basePrice = tradeAgreementData.BasePrice;

            // The compare price comes from the agreement's base price and the variation's base
            // price, as resolved by GetOriginalPrice, and is multiplied by quantity to give the
            // line subtotal.
            var originalPrice = GetVariationBasePrice(variation);
            var comparePrice = GetOriginalPrice(basePrice, originalPrice);

            var volume = variation.Volume * quantity;
            // A variation without a weight counts as zero weight, so weight thresholds above 0
            // cannot be met.
            var weight = variation.Weight.GetValueOrDefault() * quantity;
            var subtotal = comparePrice * quantity;

            if (string.IsNullOrEmpty(conditionMode))
            {
                return false;
            }

            // Each keyword is found by substring search, so a mode string that names several
            // measures passes when any one threshold is reached. Thresholds are inclusive. For
            // example, with mode "quantity", value 10 and quantity 10, the check passes; with
            // quantity 9, it fails.
            bool isQuantityMatched = conditionMode.Contains("quantity") && quantity >= conditionValue;
            bool isVolumeMatched = conditionMode.Contains("volume") && volume >= conditionValue;
            bool isWeightMatched = conditionMode.Contains("weight") && weight >= conditionValue;
            bool isSubtotalMatched = conditionMode.Contains("subtotal") && subtotal >= conditionValue;

            return isQuantityMatched || isVolumeMatched || isWeightMatched || isSubtotalMatched;
        }

        private bool IsTradeAgreementIncotermMatched(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            // Unpacks the incoterms chosen for the whole document and for the individual line.
            var selectedDocumentIncoterm = tradeAgreementDependentVariableModel.SelectedDocumentIncoterm;
            var selectedLineItemIncoterm = tradeAgreementDependentVariableModel.SelectedLineItemIncoterm;
            return IsTradeAgreementIncotermMatched(selectedDocumentIncoterm, selectedLineItemIncoterm, productTradeAgreementItem);
        }

        private bool IsTradeAgreementIncotermMatched(IncotermModel selectedDocumentIncoterm, IncotermModel selectedLineItemIncoterm, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            // A line-level incoterm takes precedence over the document-level one, and when neither
            // is chosen the agreement is not restricted by incoterm.
            var selectedIncotermModel = selectedLineItemIncoterm ?? selectedDocumentIncoterm;
            if (selectedIncotermModel == null)
            {
                return true;
            }

            var tradeAgreementIncotermModel = ToIncotermModel(productTradeAgreementItem);
            // The agreement side is passed as the second incoterm with its null-pass flag set, so
            // an agreement with no incoterm accepts any selected incoterm.
            return IsIncotermMatched(selectedIncotermModel, tradeAgreementIncotermModel, false, true);
        }

        /// <summary>
        /// Compares two cart lines with both null-pass flags off. Two lines without incoterms still
        /// match, but a line with an incoterm does not match one without.
        /// </summary>
        public bool IsIncotermMatched(CartItemViewModel firstCartItemViewModel, CartItemViewModel secondCartItemViewModel)
        {
            var firstIncotermModel = ToIncotermModel(firstCartItemViewModel);
            var secondIncotermModel = ToIncotermModel(secondCartItemViewModel);
            return IsIncotermMatched(firstIncotermModel, secondIncotermModel, false, false);
        }

        /// <summary>
        /// Empty incoterm strings are normalised to null before comparing. Each flag lets a missing
        /// value on its own side pass outright; otherwise the types must be equal as exact,
        /// case-sensitive strings.
        /// </summary>
        private bool IsIncotermMatched(IncotermModel firstIncotermModel, IncotermModel secondIncotermModel, bool isFirstIncotermNullPassed = false, bool isSecondIncotermNullPassed = false)
        {
            /* If Incoterm disabled, pass validation */
            var isEnabled = _settings.CloudSettings.Site?.Incoterm?.IsEnabled;
            // The check passes when the incoterm feature is off and also when the setting is
            // absent, since null is not true.
            if (isEnabled != true)
            {
                return true;
            }

            /* If incoterm is not passed,  default parameter value assumes that incoterm has been selected */
            var firstIncotermType = string.IsNullOrEmpty(firstIncotermModel?.IncotermType) ? null : firstIncotermModel.IncotermType;
            if (isFirstIncotermNullPassed && firstIncotermType == null)
            {
                return true;
            }

            var secondIncotermType = string.IsNullOrEmpty(secondIncotermModel?.IncotermType) ? null : secondIncotermModel.IncotermType;
            if (isSecondIncotermNullPassed && secondIncotermType == null)
            {
                return true;
            }

            /* If incoterms are null, permit and pass validation */
            if (firstIncotermType == null && secondIncotermType == null)
            {
                return true;
            }

            // A null first type against a non-null second type falls through to false. For
            // example, with both flags off, first = null and second = "FOB" fail, while "FOB" and
            // "FOB" match.
            return firstIncotermType?.Equals(secondIncotermType) ?? false;
        }

        private bool IsProductTradeAgreementItemMatched(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            var hasSpecificProductTradeAgreementItemId = tradeAgreementDependentVariableModel.SpecificProductTradeAgreementItemId.HasValue;
            var specificProductTradeAgreementItem = tradeAgreementDependentVariableModel.SpecificProductTradeAgreementItem;
            // When the model singles out no particular item, either by id or by object, this
            // validation does not restrict the candidates.
            if (!hasSpecificProductTradeAgreementItemId && specificProductTradeAgreementItem == null)
            {
                return true;
            }

            // If the singled-out item's own price condition is not met, the restriction is lifted
            // and every candidate item passes.
            if (specificProductTradeAgreementItem != null && !IsTradeAgreementPriceConditionModeMatched(tradeAgreementDependentVariableModel, specificProductTradeAgreementItem))
            {
                return true;
            }

            // An explicit id on the model takes precedence over the id of the singled-out item
            // object.
            var specificProductTradeAgreementItemId = hasSpecificProductTradeAgreementItemId
                ? tradeAgreementDependentVariableModel.SpecificProductTradeAgreementItemId
                : specificProductTradeAgreementItem.Id;

            return specificProductTradeAgreementItemId == productTradeAgreementItem.Id;
        }

        /// <summary>
        /// Runs the customer match against the session's current user instead of the model's user.
        /// </summary>
        private bool IsTradeAgreementCurrentUserMatched(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            return IsTradeAgreementCustomerMatched(tradeAgreementDependentVariableModel, productTradeAgreementItem, true);
        }

        /// <summary>
        /// Unlike the customer tier check, an empty selected agent code fails here. The code must
        /// appear in the list exactly, with case-sensitive comparison.
        /// </summary>
        private bool IsRepresentativeAgentCodeMatched(IList<string> representativeAgentCodes, string selectedRepresentativeAgentCode)
        {
            if (string.IsNullOrEmpty(selectedRepresentativeAgentCode))
            {
                return false;
            }

            if (representativeAgentCodes.IsNullOrEmpty())
            {
                return false;
            }

            foreach (var representativeAgentCode in representativeAgentCodes)
            {
                if (representativeAgentCode.Equals(selectedRepresentativeAgentCode))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The original similar-SKU rule: two cart lines are similar only if both have a selected
        /// variation and the two variation ids are equal.
        /// </summary>
        private bool IsCartItemSimilarSkuMatched(CartItemViewModel cartItem, CartItemViewModel comparisionCartItem)
        {
            // When non-base units of measure are handled, similarity widens to any variation of
            // the first line's product.
            var isNonBaseUomHandled = _settings.CloudSettings?.Site?.TradeAgreement?.IsNonBaseUomHandled;
            if (isNonBaseUomHandled == true)
            {
                return IsCartItemSimilarSkuMatchedV2(cartItem, comparisionCartItem);
            }

            var selectedVariation = cartItem.SelectedVariation;
            if (selectedVariation == null)
            {
                return false;
            }

            var selectedComparisonVariation = comparisionCartItem.SelectedVariation;
            if (selectedComparisonVariation == null)
            {
                return false;
            }

            var variationId = selectedVariation.Id;
            var comparisonVariationId = selectedComparisonVariation.Id;

            return variationId == comparisonVariationId;
        }

        /// <summary>
        /// The comparison line matches when its selected variation is any of the variations of the
        /// first line's product. For example, product variations [10, 11] and a selected variation
        /// of 11 match.
        /// </summary>
        private bool IsCartItemSimilarSkuMatchedV2(CartItemViewModel cartItem, CartItemViewModel comparisionCartItem)
        {
            var groupVariations = cartItem.Product.Variations;

            // A product without variations gives nothing to compare against, so the lines are not
            // similar.
            if (groupVariations.IsNullOrEmpty())
            {
                return false;
            }

            var selectedComparisonVariation = comparisionCartItem.SelectedVariation;
            if (selectedComparisonVariation == null)
            {
                return false;
            }

            var comparisonVariationIds = groupVariations.Select(i => i.Id);
            var comparisonVariationId = selectedComparisonVariation.Id;

            foreach (var comparisonVaritionId in comparisonVariationIds)
            {
                if (comparisonVaritionId == comparisonVariationId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Two lines form a mixed-SKU match only when both are flagged as part of a mixed-SKU group
        /// and their products share at least one product group.
        /// </summary>
        private bool IsCartItemMixedSkuMatched(CartItemViewModel cartItem, CartItemViewModel comparisionCartItem)
        {
            var isMixedSkuGroupPartial = cartItem.IsPartOfMixedSkuGroup;
            var isMixedSkuGroupComparison = comparisionCartItem.IsPartOfMixedSkuGroup;

            if (!isMixedSkuGroupPartial || !isMixedSkuGroupComparison)
            {
                return false;
            }

            var product = cartItem.Product;
            var comparisonProductGroup = comparisionCartItem.Product;

            var productGroups = product.ProductGroups;
            var comparisonProductGroups = comparisonProductGroup.ProductGroups;

            var areProductGroupsEmpty = productGroups.IsNullOrEmpty();
            var areComparisonProductGroupsEmpty = comparisonProductGroups.IsNullOrEmpty();

            // If either product has no groups, no shared group is possible.
            if (areProductGroupsEmpty || areComparisonProductGroupsEmpty)
            {
                return false;
            }

            /* Results are inclusive on both sets */
            var intersectResult = productGroups.Intersect(comparisonProductGroups);

            return !intersectResult.IsNullOrEmpty();
        }

        /// <summary>
        /// The agreement type must equal the lowercase string exactly. A null agreement or a null
        /// type gives false rather than throwing.
        /// </summary>
        private bool IsProductTradeAgreementPricingType(ProductTradeAgreement productTradeAgreement)
        {
            return productTradeAgreement?.Type?.Equals("pricing") == true;
        }

        /// <summary>
        /// The same exact-string rule applies to "must_sell", and null inputs give false.
        /// </summary>
        private bool IsProductTradeAgreementMustSellType(ProductTradeAgreement productTradeAgreement)
        {
            return productTradeAgreement?.Type?.Equals("must_sell") == true;
        }

        /// <summary>
        /// The same exact-string rule applies to "visibility", and null inputs give false.
        /// </summary>
        private bool IsProductTradeAgreementVisibilityType(ProductTradeAgreement productTradeAgreement)
        {
            return productTradeAgreement?.Type?.Equals("visibility") == true;
        }
    }
}
