/*
 * Applies product trade agreements to purchase limits, product visibility, minimum prices and cart
 * related-item links. The purchase-limit members all resolve the governing item through
 * GetProductTradeAgreementPurchaseLimitItem and then read its PurchaseLimitMode and
 * PurchaseLimitValue. IsProductVisible and the model-based minimum-price lookup share one
 * selection pattern: matching items are ranked by effective precedence level, lower-priority items
 * are ignored and ties are broken by a rule (visible wins, or the higher price wins). Feature
 * switches come from _settings. Cart annotation runs two passes in a fixed order over the same
 * list.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    using System.Collections.Generic;
    using System.Linq;

    using Alvevo.Arclight.Base.Core.Enums;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
    using Alvevo.Arclight.Base.Core.Models.Alvevo;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
    using Alvevo.Arclight.Base.Core.Repositories;

    using Force.DeepCloner;

    public partial class TradeAgreementV2Service : ITradeAgreementV2Service
    {
        /// <summary>
        /// Returns the limit value of the highest-priority purchase-limit item, or zero when the
        /// product has no such item.
        /// </summary>
        public decimal GetCurrentPurchaseLimitValue(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            WpProductTradeAgreementItem item =
                this.GetProductTradeAgreementPurchaseLimitItem(tradeAgreementDependentVariableModel);
            return item?.TradeAgreementData.PurchaseLimitValue ?? decimal.Zero;

        }

        /// <summary>
        /// Resolves the purchase-limit item for the model and formats its mode and value through
        /// the string overload below.
        /// </summary>
        public string GetConditionValueUnitString(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            ILineItemViewModel lineItemViewModel = null)
        {
            WpProductTradeAgreementData productTradeAgreementData =
                this.GetProductTradeAgreementPurchaseLimitItem(tradeAgreementDependentVariableModel).TradeAgreementData;
            string purchaseLimitMode = productTradeAgreementData.PurchaseLimitMode;
            decimal purchaseLimitValue = productTradeAgreementData.PurchaseLimitValue;
            return this.GetConditionValueUnitString(purchaseLimitMode, purchaseLimitValue, lineItemViewModel);
        }

        /// <summary>
        /// Builds the display text for a purchase limit from its mode. Quantity takes the first
        /// attribute option of the selected variation as a suffix, volume and weight append the
        /// store's units, and subtotal and price prefix the currency symbol. A mode that matches no
        /// case returns an empty string.
        /// </summary>
        public string GetConditionValueUnitString(
            string productTradeAgreementPurchaseLimitMode,
            decimal productTradeAgreementPurchaseLimitValue,
            ILineItemViewModel lineItemViewModel = null)
        {
            // "N0" rounds to a whole number and adds group separators by the current culture, so
            // 1500.6 becomes "1,501" under an en-US culture.
            string purchaseLimitValue = productTradeAgreementPurchaseLimitValue.ToString("N0");
            // Without a line item, or when the first attribute has no option, the tag is empty, so
            // quantity shows the bare number.
            string variationSizeTag = lineItemViewModel?.SelectedVariation.Attributes.FirstOrDefault()?.Option ?? string.Empty;
            string dimensionUnit = _settings.SiteMeta.Store.Meta.DimensionUnit;
            string weightUnit = _settings.SiteMeta.Store.Meta.WeightUnit;
            string currencySymbol = this._settings.CurrencySymbol;

            string unitValue = string.Empty;
            switch (productTradeAgreementPurchaseLimitMode)
            {
                case "quantity":
                    // With a tag of "L" and a value of 10 this gives "10 L", with a space between
                    // the number and the tag.
                    unitValue = string.IsNullOrEmpty(variationSizeTag)
                        ? purchaseLimitValue
                        : purchaseLimitValue + " " + variationSizeTag;
                    break;
                case "volume":
                    unitValue = purchaseLimitValue + dimensionUnit + "³";
                    break;
                case "weight":
                    unitValue = purchaseLimitValue + weightUnit;
                    break;
                case "subtotal":
                    unitValue = currencySymbol + purchaseLimitValue;
                    break;
                case "price":
                    unitValue = currencySymbol + purchaseLimitValue;
                    break;
            }

            return unitValue;
        }

        /// <summary>
        /// Keeps the caller's status unless the product has a purchase-limit item and
        /// IsPurchaseLimitExceeded reports the current purchased value as over it. In that case the
        /// line needs approval.
        /// </summary>
        public LineItemStatus GetPurchaseLimitStatusForLineItem(
            ILineItemViewModel lineItem,
            decimal currentPurchasedValue,
            LineItemStatus originalLineItemStatus)
        {
            // The view model is converted first, so the limit lookup and the exceeded check work
            // on the same dependent-variable model.
            var tradeAgreementDependentVariableModel = ToTradeAgreementDependentVariableModel(lineItem);
            WpProductTradeAgreementItem productTradeAgreementItem =
                GetProductTradeAgreementPurchaseLimitItem(tradeAgreementDependentVariableModel);
            if (productTradeAgreementItem == null)
            {
                return originalLineItemStatus;
            }

            if (!this.IsPurchaseLimitExceeded(tradeAgreementDependentVariableModel, lineItem, currentPurchasedValue))
            {
                return originalLineItemStatus;
            }

            return LineItemStatus.PendingApproval;
        }

        /// <summary>
        /// Does the same as the view-model overload for a stored line item. The exceeded test is
        /// done inline against the item's PurchaseLimitValue.
        /// </summary>
        public LineItemStatus GetPurchaseLimitStatusForLineItem(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            WpLineItem lineItem,
            decimal currentPurchasedValue,
            LineItemStatus originalLineItemStatus)
        {
            WpProductTradeAgreementItem productTradeAgreementItem =
                this.GetProductTradeAgreementPurchaseLimitItem(tradeAgreementDependentVariableModel);
            if (productTradeAgreementItem == null)
            {
                return originalLineItemStatus;
            }

            decimal purchaseLimitValue = productTradeAgreementItem.TradeAgreementData.PurchaseLimitValue;
            // The comparison is strict. With a limit of 100, a computed value of 100 keeps the
            // original status and 101 returns PendingApproval.
            if (!(this.GetPurchaseLimitForLineItem(tradeAgreementDependentVariableModel,
                    lineItem,
                    currentPurchasedValue) > purchaseLimitValue))
            {
                return originalLineItemStatus;
            }

            return LineItemStatus.PendingApproval;
        }

        /// <summary>
        /// Returns null when there is no product or the product has no purchase limits. Otherwise
        /// it narrows the product's trade agreement items to the PurchaseLimit data type and keeps
        /// the single highest-priority one.
        /// </summary>
        public WpProductTradeAgreementItem GetProductTradeAgreementPurchaseLimitItem(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel
        )
        {
            var wpProduct = tradeAgreementDependentVariableModel.Product;

            if (wpProduct == null)
            {
                return null;
            }

            // The HasPurchaseLimits flag short-circuits before any item filtering, so a product
            // without it never yields a limit even if it has limit items.
            if (!wpProduct.HasPurchaseLimits)
            {
                return null;
            }

            var tradeAgreementDataTypes = new List<TradeAgreementDataType>
                                              {
                                                  TradeAgreementDataType.PurchaseLimit
                                              };

            var productTradeAgreementItems =
                this.GetTradeAgreementItems(tradeAgreementDataTypes, tradeAgreementDependentVariableModel);

            // When several limit items match, GetMostPriorityTradeAgreementItem decides which one
            // governs, so callers see one limit value per product.
            WpProductTradeAgreementItem productTradeAgreementItem = this.GetMostPriorityTradeAgreementItem(productTradeAgreementItems);

            return productTradeAgreementItem;
        }

        /// <summary>
        /// Decides visibility from two independent features: business-partner visibility and team
        /// visibility. Each enabled feature must end with a matching effective item that marks the
        /// product visible, and the two results are combined with AND. A disabled feature counts as
        /// passing.
        /// </summary>
        public bool IsProductVisible(Supplier supplier,
                                     TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
                                     IList<ProductTradeAgreement> allProductTradeAgreements = null)
        {
            // Business-partner visibility is treated as disabled when there is no user, so an
            // anonymous request is judged by team visibility alone.
            var isBusinessPartnerVisibilityEnabled = _settings.CloudSettings?.Site?.TradeAgreement?.IsBusinessPartnerVisibilityEnabled ?? false;
            if (tradeAgreementDependentVariableModel?.User == null)
            {
                isBusinessPartnerVisibilityEnabled = false;
            }
            var isTeamVisibilityEnabled = _settings.CloudSettings?.Site?.TradeAgreement?.IsTeamVisibilityEnabled ?? false;

            // Both visibility feature do NOT need to check
            if (!isBusinessPartnerVisibilityEnabled && !isTeamVisibilityEnabled)
            {
                // With both features off, the agreements are not loaded at all.
                return true;
            }

            // Team visibility check will NEED to check if user exist
            if (isTeamVisibilityEnabled)
            {
                // Team visibility depends on the current user, so without a user the product is
                // hidden rather than evaluated.
                if (tradeAgreementDependentVariableModel?.User == null)
                {
                    return false;
                }
            }

            // Get product TA action
            var proTATahBusinessPartnerValidationTypes = new List<TradeAgreementValidationType>
                                         {
                                             TradeAgreementValidationType.Customer,
                                             TradeAgreementValidationType.Product,
                                         };
            // The level and visibility pairs hold the best item found so far for each feature.
            // Null visibility means no matching item has been seen yet.
            int? proTABpLevel = null;
            bool? isProTABpVisible = null;
            // Team matching is checked against the current user and the product, while
            // business-partner matching uses the customer and the product.
            var productTeamTradeAgreementValidationTypes = new List<TradeAgreementValidationType>
                                                 {
                                                     TradeAgreementValidationType.CurrentUser,
                                                     TradeAgreementValidationType.Product,
                                                 };
            int? proTATeamLevel = null;
            bool? isProTATeamVisible = null;

            // Callers that evaluate many products can pass one preloaded list. Otherwise the
            // supplier's agreements are fetched from the repository on every call.
            allProductTradeAgreements = allProductTradeAgreements ?? _personalizedCatalogRepository.GetProductTradeAgreements(supplier);

            // Get showhide TA states from business partner and team visibility
            var tradeAgreementDataTypes = new List<TradeAgreementDataType>
                                              {
                                                  TradeAgreementDataType.Visibility,
                                                  TradeAgreementDataType.TeamVisibility,
                                              };
            foreach (var productTradeAgreement in allProductTradeAgreements)
            {
                // An agreement that qualifies for both features is judged only as business
                // partner, because the branches below test validateProTABp first.
                bool validateProTABp = isBusinessPartnerVisibilityEnabled && IsProductTradeAgreementVisibilityType(productTradeAgreement);
                bool validateProTATeam = isTeamVisibilityEnabled && IsProductTradeAgreementTeamVisibilityType(productTradeAgreement);
                if (validateProTABp || validateProTATeam)
                {
                    foreach (var item in productTradeAgreement.ProductTradeAgreementItems)
                    {
                        // Only Visibility or TeamVisibility items that are effective on their
                        // dates take part. Other data types in the same agreement are ignored.
                        if (IsTradeAgreementDataTypeMatched(tradeAgreementDataTypes, item)
                            && IsTradeAgreementDateEffective(item))
                        {
                            bool tradeAgreementMatched;
                            if (validateProTABp)
                            {
                                tradeAgreementMatched = this.IsTradeAgreementValidationMatched(
                                    proTATahBusinessPartnerValidationTypes,
                                    tradeAgreementDependentVariableModel,
                                    item);
                            }
                            else
                            {
                                tradeAgreementMatched = this.IsTradeAgreementValidationMatched(
                                    productTeamTradeAgreementValidationTypes,
                                    tradeAgreementDependentVariableModel,
                                    item);
                            }

                            if (tradeAgreementMatched)
                            {
                                // The precedence level of a matched item is compared with the best
                                // level kept so far for the same feature.
                                var level = GetTradeAgreementItemEffectivePrecedenceLevel(tradeAgreementDependentVariableModel,
                                    item);
                                var isOn = item.TradeAgreementData.IsProductVisible;
                                var proTAsCompareResult =
                                    validateProTABp
                                        ? GetTradeAgreementPrecedenceLevelComparisonType(level, proTABpLevel)
                                        : GetTradeAgreementPrecedenceLevelComparisonType(level, proTATeamLevel);
                                // A lower-priority item is skipped. A higher-priority item
                                // replaces the stored state whatever its visibility.
                                if (proTAsCompareResult != TradeAgreementPrecedenceLevelComparisonType.LowerPriority)
                                {
                                    // For equal priority the first item is stored, and later ones
                                    // replace it only if visible. With hidden then visible at the
                                    // same level, the result is visible; with visible then hidden,
                                    // it stays visible.
                                    if (proTAsCompareResult == TradeAgreementPrecedenceLevelComparisonType.SimilarPriority)
                                    {
                                        // Prefer visible if priority is similar
                                        if (validateProTABp)
                                        {
                                            if (isProTABpVisible == null)
                                            {
                                                // Initial case
                                            }
                                            else
                                            {
                                                // Continue to check until one is visible for similar priority
                                                // If team trade agreement is same item, then it will TRUE OR operation at last part
                                                if (isOn)
                                                {
                                                    // Do nothing to catch the visibility
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (isProTATeamVisible == null)
                                            {
                                                // Initial case
                                            }
                                            else
                                            {
                                                // Continue to check until one is visible for similar priority
                                                // If business partner trade agreement is same item, then it will TRUE OR operation at last part
                                                if (isOn)
                                                {
                                                    // Do nothing to catch the visibility
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }

                                    // The visibility and level are stored together so the next
                                    // comparison uses the level of the item that set the current
                                    // state.
                                    if (validateProTABp)
                                    {
                                        isProTABpVisible = isOn;
                                        proTABpLevel = level;
                                    }
                                    else
                                    {
                                        isProTATeamVisible = isOn;
                                        proTATeamLevel = level;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The defaults are overwritten in both branches below. They only exist so the
            // variables are assigned.
            var proTaBpToogleCheck = false;

            if (isBusinessPartnerVisibilityEnabled)
            {
                // A null state, meaning no matching effective item, counts as hidden for an
                // enabled feature.
                proTaBpToogleCheck = isProTABpVisible == true;
            }
            else
            {
                // Visible due to TA not exist or not enabled
                proTaBpToogleCheck = true;
            }

            var proTeamTaToogleCheck = false;

            if (isTeamVisibilityEnabled)
            {
                proTeamTaToogleCheck = isProTATeamVisible == true;
            }
            else
            {
                // Visible due to TA not exist or not enabled
                proTeamTaToogleCheck = true;
            }

            // For example, business partner visible and team with no match gives false when team
            // visibility is on, and true when it is off.
            var isProductVisible = proTaBpToogleCheck && proTeamTaToogleCheck;

            return isProductVisible;
        }

        /// <summary>
        /// Computes the discounted price an item allows and writes it into that item's
        /// MinimumPrice, changing the shared item data. When the discount yields no price,
        /// MinimumPrice is left as it was.
        /// </summary>
        private void AnnotateTradeAgreementMinimumPrice(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            WpProductTradeAgreementItem productTradeAgreementItem,
            decimal productOriginalPrice)
        {
            // An item tied to a product group is priced from the base variation unless the current
            // variation already is the base.
            var isBaseVariation = IsVariationBaseVariation(tradeAgreementDependentVariableModel);
            var isBaseVariationRelatedTradeAgreement = productTradeAgreementItem.ProductGroup != null && !isBaseVariation;
            if (isBaseVariationRelatedTradeAgreement)
            {
                // Set base variation into variation
                var baseVariation = this.GetBaseVariation(tradeAgreementDependentVariableModel.Product);
                // A deep clone carries the base variation, so the caller's model keeps its own
                // Variation while the original price is recomputed.
                var baseVariationModel = tradeAgreementDependentVariableModel.DeepClone();
                baseVariationModel.Variation = baseVariation;
                productOriginalPrice = this.GetOriginalPrice(baseVariationModel, productTradeAgreementItem);
            }

            var productTradeAgreementData = productTradeAgreementItem.TradeAgreementData;
            var priceAfterDiscount =
                this.GetPriceBasedOnTradeAgreementDiscount(productOriginalPrice, productTradeAgreementItem);

            if (!priceAfterDiscount.HasValue)
            {
                return;
            }

            // A base-variation price is scaled by the current variation's conversion rate. A base
            // price discounted to 8 with a rate of 6 stores 48.
            if (isBaseVariationRelatedTradeAgreement)
            {
                decimal conversionRate = tradeAgreementDependentVariableModel.Variation.ConversionRate;
                productTradeAgreementData.MinimumPrice = priceAfterDiscount.Value *
                                                           conversionRate;
            }
            else
            {
                productTradeAgreementData.MinimumPrice = priceAfterDiscount.Value;
            }
        }

        /// <summary>
        /// Uses the trade agreement items stored on the product, without any model to validate them
        /// against.
        /// </summary>
        public decimal? GetTradeAgreementMinimumPrice(WpProduct product)
        {
            var tradeAgreementItems = product.TradeAgreementItems;
            return this.GetTradeAgreementMinimumPrice(tradeAgreementItems);
        }

        /// <summary>
        /// Returns the minimum price of the best product-matched minimum-price item. If none is
        /// accepted, it falls back to the highest per-unit price across matched items, scaled to
        /// the current variation. The result is null when the product has no such items.
        /// </summary>
        public decimal? GetTradeAgreementMinimumPrice(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            var tradeAgreementItems = tradeAgreementDependentVariableModel.Product.TradeAgreementItems;
            if (tradeAgreementItems.IsNullOrEmpty())
            {
                return default;
            }

            // Filter minimum price only
            var minimumPriceTradeAgreementItems = tradeAgreementItems.Where(i => i.TradeAgreementData != null && i.IsMinimumPriceType).ToList();
            // Items without data or of another type are dropped before matching. If none remain,
            // the result is null.
            if (minimumPriceTradeAgreementItems.IsNullOrEmpty())
            {
                return default;
            }

            // To help to get highest price effective item
            int? bestLevel = null;
            // bestPrice and bestLevel move together, so a tie is judged against the level of the
            // price currently kept.
            decimal? bestPrice = null;

            // Check product related only TA
            var tradeAgreementValidationTypes = new List<TradeAgreementValidationType>
                                                    {
                                                        TradeAgreementValidationType.Product,
                                                    };

            var currentPrice = tradeAgreementDependentVariableModel.Variation.EffectivePrice;
            foreach (var minimumPriceTradeAgreementItem in minimumPriceTradeAgreementItems)
            {
                // Only the Product validation type is checked, so user and customer conditions on
                // these items play no part here.
                if (this.IsTradeAgreementValidationMatched(tradeAgreementValidationTypes,
                                                           tradeAgreementDependentVariableModel,
                                                           minimumPriceTradeAgreementItem))
                {
                    var level = GetTradeAgreementItemEffectivePrecedenceLevel(tradeAgreementDependentVariableModel,
                                                                              minimumPriceTradeAgreementItem);
                    var itemMinimumPrice = minimumPriceTradeAgreementItem.TradeAgreementData.MinimumPrice;
                    var tasCompareResult = GetTradeAgreementPrecedenceLevelComparisonType(level, bestLevel);
                    if (tasCompareResult != TradeAgreementPrecedenceLevelComparisonType.LowerPriority)
                    {
                        // For equal priority the lower price is skipped and an equal or higher one
                        // replaces it. Prices of 5 then 7 keep 7, and 7 then 5 also keep 7.
                        if (tasCompareResult == TradeAgreementPrecedenceLevelComparisonType.SimilarPriority)
                        {
                            // Prefer higher price if priority is similar
                            if (bestPrice != null && itemMinimumPrice < bestPrice)
                            {
                                continue;
                            }
                        }

                        bestPrice = itemMinimumPrice;
                        bestLevel = level;
                    }
                }
            }

            // Reached only when no item was accepted by the precedence loop above.
            if (bestPrice == null)
            {
                // Check variation related TA
                var variationBestPrices =
                    minimumPriceTradeAgreementItems.Where(x => this.IsTradeAgreementValidationMatched(
                                                              tradeAgreementValidationTypes,
                                                              tradeAgreementDependentVariableModel,
                                                              x)).Select(x => new KeyValuePair<int?, decimal>(x.VariationId, x.TradeAgreementData.MinimumPrice));
                // The running maximum starts at zero, so only positive unit prices can raise it.
                decimal bestUnitPrice = default;
                foreach (var item in variationBestPrices)
                {
                    // A variation missing from the product's list gives a null rate, which counts
                    // as 1, so the price is used as-is.
                    var conversionRate = tradeAgreementDependentVariableModel.Product.Variations.FirstOrDefault(
                                                                                   variation => variation.Id == item.Key)
                                                                               ?.ConversionRate;
                    // An item at 24 for a variation with rate 12 gives a unit price of 2.
                    var unitPrice = item.Value / (conversionRate ?? 1);

                    if (bestUnitPrice < unitPrice)
                    {
                        bestUnitPrice = unitPrice;
                    }
                }

                // Continuing the example, a current variation with rate 6 gives 2 × 6 = 12.
                // Without a current variation the result is null.
                if (tradeAgreementDependentVariableModel.Variation?.ConversionRate != null)
                {
                    return bestUnitPrice * tradeAgreementDependentVariableModel.Variation.ConversionRate;
                }

                return default;
            }

            return bestPrice;
        }

        /// <summary>
        /// A null or empty list, or a list with no minimum-price items carrying data, returns null.
        /// </summary>
        public decimal? GetTradeAgreementMinimumPrice(IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            if (productTradeAgreementItems.IsNullOrEmpty())
            {
                return default;
            }

            // Filter TA with minimum price only
            var tradeAgreementItems =
                productTradeAgreementItems.Where(i => i.TradeAgreementData != null && i.IsMinimumPriceType)
                                          .ToList();
            if (tradeAgreementItems.IsNullOrEmpty())
            {
                return default;
            }

            var bestPrice = default(decimal?);

            if (bestPrice == null)
            {
                return default;
            }

            return bestPrice;
        }

        /// <summary>
        /// Builds the related-item links for every cart item in two passes over the same list. The
        /// similar-SKU pass goes second so that it sees the RelatedCartItems left by the V2 pass.
        /// </summary>
        public void AnnotateCartItemRelatedModel(IList<CartItemViewModel> cartItems)
        {
            this.AnnotateCartItemRelatedModelV2(cartItems);
            this.AnnotateCartItemSimilarSku(cartItems);
        }

        /// <summary>
        /// Only runs when EnableMultipleSameSKUTradeAgreement is on; a missing setting counts as
        /// off.
        /// </summary>
        private void AnnotateCartItemSimilarSku(IList<CartItemViewModel> cartItems)
        {
            var enableMultipleSameSKUTradeAgreement = _settings?.CloudSettings?.SettingsCart?.EnableMultipleSameSKUTradeAgreement ?? default;
            if (!enableMultipleSameSKUTradeAgreement)
            {
                return;
            }

            foreach (var cartItem in cartItems)
            {
                // Package parents are skipped and keep their related items unchanged.
                if (cartItem.IsPackageParent)
                {
                    continue;
                }

                // An item already linked as mixed SKU keeps those links, so mixed SKU wins over
                // similar SKU.
                var cartItemRelatedModel = cartItem.CartItemRelatedModel;
                if (cartItemRelatedModel.RelatedCartItems != null && cartItemRelatedModel.RelatedCartItems.Any(
                    i => i.TradeAgreementVolumePricingType == TradeAgreementVolumePricingType.MixedSku))
                {
                    // Mixed sku related item found, no need to find similar sku
                    continue;
                }

                // Similar-SKU matching is forced here, and only the results of the SimilarSku type
                // are kept.
                var similarSkuItems = this.GetCartItemRelatedModelBasedOnVolumePricing(cartItem, cartItems, isSimilarSkuForced: true).Where(
                    i => i.TradeAgreementVolumePricingType == TradeAgreementVolumePricingType.SimilarSku).ToList();

                // Existing related items are replaced only when at least one similar-SKU match is
                // found, so an empty result leaves them in place.
                if (!similarSkuItems.IsNullOrEmpty())
                {
                    cartItemRelatedModel.RelatedCartItems = similarSkuItems;
                }
            }
        }
    }
}
