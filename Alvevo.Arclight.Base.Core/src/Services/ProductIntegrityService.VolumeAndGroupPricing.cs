/*
 * Resolves volume (tier) pricing for a product variation and turns pricing-group tiers and
 * composite-component rules into display text and eligibility results. Tier data comes from one of
 * two sources: the product's price book for the variation, or its trade-agreement pricings matched
 * against the tag ids from GetTagIdsForThisProduct. Agreement prices are copied into
 * WpProductTableRatePricingItem objects so callers handle both sources the same way. The
 * pricing-group helpers all check IsPricingGroupValidNow before reading tiers, and
 * GetPricingGroupText applies the store's tax display setting to every formatted price.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.SharedLibrary.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class ProductIntegrityService : IProductIntegrityService
    {
        /// <summary>
        /// Returns every tier for the variation. A matching price book wins and its tiers come back
        /// sorted by MinimumQuantity. Without one, agreement prices are converted into tier items
        /// in their stored order. Converted items carry no MinimumQuantity; the threshold travels
        /// in ConditionValue and ConditionMode.
        /// </summary>
        IList<WpProductTableRatePricingItem> GetAllVolumePricingsForVariationV1(WpProduct product, WpVariation variation)
        {
            var result = new List<WpProductTableRatePricingItem>();
            // A null variation maps to id 0, so the price book lookup then looks for a book whose
            // VariationId is 0.
            var variationId = variation?.Id ?? 0;
            var priceBook = product.PriceBooks?.FirstOrDefault(i => i.VariationId == variationId);
            if (priceBook != null)
            {
                // The price book tiers are re-sorted ascending here; they are not assumed to be
                // stored in order.
                foreach (var tableRatePricingItem in priceBook.TableRatePricings.OrderBy(t => t.MinimumQuantity))
                {
                    result.Add(tableRatePricingItem);
                }
            }
            else
            {
                PersonalizedProduct tradeAgreementPricing = null;
                var tradeAgreementPricingsUsedForMixedGroups = new List<PersonalizedProduct>();

                // The tag ids gate which group agreements apply to this product in both selection
                // passes below.
                var userTags = GetTagIdsForThisProduct(product);
                var isV = IsVariationBaseVariation(product, variationId);

                // Mixed-group agreements are gathered only when IsVariationBaseVariation is true
                // for this variation id; every matching one is kept, not just the first.
                if (isV)
                {
                    /* we wont check trade agreements for the master product as they may only apply to a specific variations for mixed pricing groups */
                    tradeAgreementPricingsUsedForMixedGroups = product.TradeAgreementPricings?.Where(i =>
                    {
                        if (i.IsMixedGroup && i.GroupTagId.HasValue)
                            return userTags.Contains(i.GroupTagId.Value);
                        return false;
                    }).ToList();
                }
                // The single non-mixed agreement is used when the mixed pass is skipped or found
                // nothing, so mixed groups take priority over it.
                if (tradeAgreementPricingsUsedForMixedGroups.IsNullOrEmpty() || isV == false)
                {
                    /* and that is why we check for trade agreement for the master product variation AFTER if we couldnt find any mixed trade agreements */
                    tradeAgreementPricing = product.TradeAgreementPricings?.Where(i =>
                    {
                        // A non-mixed agreement qualifies either through a customer tag or by
                        // naming this exact variation id; the first qualifying agreement in list
                        // order wins.
                        if (i.IsMixedGroup == false)
                        {
                            if (i.GroupTagId.HasValue && userTags.Contains(i.GroupTagId.Value))
                                return true;
                            if (i.ProductId.HasValue && i.ProductId == variationId)
                                return true;
                            return false;
                        }
                        return false;
                    }).FirstOrDefault();

                    // Agreement prices are only emitted for a real variation, so a null variation
                    // with no price book yields an empty list.
                    if (variation != null && tradeAgreementPricing != null)
                    {
                        foreach (var tat in tradeAgreementPricing.TradeAgreementPrices)
                        {
                            result.Add(new WpProductTableRatePricingItem()
                            {
                                GroupTagId = tat.GroupTagId,
                                IsPartOfMixedGroup = tat.IsMixedGroup,
                                UnitPrice = tat.UnitPrice,
                                SaleUnitPrice = tat.SaleUnitPrice,
                                ConditionValue = tat.PriceConditionValue,
                                ConditionMode = tat.PriceConditionMode,
                                PriceType = tat.PriceType,
                                IncotermType = tat.IncotermType,
                                IncotermFrom = tat.IncotermFrom,
                                IncotermTo = tat.IncotermTo
                            });
                        }
                    }
                }
                else
                {
                    // Prices from all matching mixed-group agreements are flattened into one
                    // sequence, keeping agreement order and then price order.
                    var tradeAgreementPricings = tradeAgreementPricingsUsedForMixedGroups.SelectMany(i => i.TradeAgreementPrices);
                    if (variation != null)
                    {
                        foreach (var tat in tradeAgreementPricings)
                        {
                            result.Add(new WpProductTableRatePricingItem()
                            {
                                GroupTagId = tat.GroupTagId,
                                IsPartOfMixedGroup = tat.IsMixedGroup,
                                UnitPrice = tat.UnitPrice,
                                SaleUnitPrice = tat.SaleUnitPrice,
                                ConditionValue = tat.PriceConditionValue,
                                ConditionMode = tat.PriceConditionMode,
                                PriceType = tat.PriceType,
                                IncotermType = tat.IncotermType,
                                IncotermFrom = tat.IncotermFrom,
                                IncotermTo = tat.IncotermTo
                            });
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Public entry point; it passes every argument unchanged to the V1 implementation.
        /// </summary>
        public IList<WpProductTableRatePricingItem> GetNextVolumePricingsForVariation(WpProduct product, int variationId, decimal quantity, int? requiredVolumePricingInformationCount = null, bool includeCurrentTier = true)
        {
            return GetNextVolumePricingsForVariationV1(product, variationId, quantity, requiredVolumePricingInformationCount, includeCurrentTier);
        }

        /// <summary>
        /// Returns the tier the quantity currently falls in (when includeCurrentTier is true)
        /// followed by the tiers above it. The combined count is capped by
        /// requiredVolumePricingInformationCount. When that count is null, only the current tier
        /// can be returned, because the next-tier step takes required ?? 0 items.
        /// </summary>
        IList<WpProductTableRatePricingItem> GetNextVolumePricingsForVariationV1(WpProduct product, int variationId, decimal quantity, int? requiredVolumePricingInformationCount = null, bool includeCurrentTier = true)
        {
            var result = new List<WpProductTableRatePricingItem>();
            // Worked example: required 3 with includeCurrentTier true adds the current tier, drops
            // required to 2, then takes at most two higher tiers. A null count stays null after
            // the decrement.
            int? required = requiredVolumePricingInformationCount;
            // A product with agreement pricings takes the agreement path; one whose agreement
            // list is null or empty uses its price books.
            if (!product.TradeAgreementPricings.IsNullOrEmpty())
            {
                // The variation may be null if no variation has this id; it is still passed to the
                // trade agreement service.
                var variation = product.Variations.FirstOrDefault(i => i.Id == variationId);
                // The service's quantity-based price is preferred as the current tier; the
                // agreement chosen below supplies the fallback and the list that later tiers are
                // filtered from.
                var tradeAgreement = _tradeAgreementService.GetDynamicTradeAgreementPrice(product, variation, quantity);
                PersonalizedProduct tradeAgreementPricing = null;

                var userTags = GetTagIdsForThisProduct(product);
                var isV = IsVariationBaseVariation(product, variationId);
                // Unlike GetAllVolumePricingsForVariationV1, only the first matching mixed-group
                // agreement is kept here.
                if (isV)
                {
                    /* we wont check trade agreements for the master product as they may only apply to a specific variations for mixed pricing groups */
                    tradeAgreementPricing = product.TradeAgreementPricings?.Where(i => i.IsMixedGroup && i.GroupTagId.HasValue && userTags.Contains(i.GroupTagId.Value)).FirstOrDefault();
                }

                // Falls back to the first non-mixed agreement matched by tag or variation id,
                // using the same rule as the all-tiers method.
                if (tradeAgreementPricing == null || isV == false)
                {
                    tradeAgreementPricing = product.TradeAgreementPricings?.Where(i =>
                    {
                        if (i.IsMixedGroup == false)
                        {
                            if (i.GroupTagId.HasValue && userTags.Contains(i.GroupTagId.Value))
                                return true;
                            if (i.ProductId.HasValue && i.ProductId == variationId)
                                return true;
                            return false;
                        }
                        return false;
                    }).FirstOrDefault();
                }

                // When the service gives no quantity-based price, the first price of the chosen
                // agreement becomes the current tier.
                if (tradeAgreement == null)
                {
                    tradeAgreement = tradeAgreementPricing?.TradeAgreementPrices.FirstOrDefault();
                }

                if (tradeAgreement != null)
                {
                    if (includeCurrentTier && tradeAgreement != null)
                    {
                        result.Add(new WpProductTableRatePricingItem()
                        {
                            UnitPrice = tradeAgreement.UnitPrice,
                            SaleUnitPrice = tradeAgreement.SaleUnitPrice,
                            ConditionValue = tradeAgreement.PriceConditionValue,
                            ConditionMode = tradeAgreement.PriceConditionMode,
                            PriceType = tradeAgreement.PriceType,
                            IncotermType = tradeAgreement.IncotermType,
                            IncotermFrom = tradeAgreement.IncotermFrom,
                            IncotermTo = tradeAgreement.IncotermTo
                        });
                        // If required was 0, it becomes -1, and Take with a negative count returns
                        // nothing, so only the current tier is returned.
                        required = required - 1;
                    }

                    // Higher tiers are filtered by the service against the current tier's
                    // condition mode, the quantity and its group tag, then capped at the remaining
                    // count.
                    var nextTAPricings = _tradeAgreementService.FilterTradeAgreementPricingsBasedOnGivenConditions(tradeAgreementPricing?.TradeAgreementPrices, variation, tradeAgreement.PriceConditionMode, quantity, tradeAgreement.GroupTagId)
                        ?.Take(required ?? 0);
                    foreach (var ta in nextTAPricings)
                    {
                        // Next-tier items expose their threshold as MinimumQuantityString and
                        // reuse the current tier's PriceType.
                        result.Add(new WpProductTableRatePricingItem()
                        {
                            MinimumQuantityString = ta.PriceConditionValue.ToString(),
                            UnitPrice = ta.UnitPrice,
                            SaleUnitPrice = ta.SaleUnitPrice,
                            ConditionMode = ta.PriceConditionMode,
                            PriceType = tradeAgreement.PriceType,
                        });
                    }
                }
            }
            else
            {
                // The price book path applies only when the product has no agreement pricings; no
                // book for the variation gives an empty list.
                var volumePricing = product.PriceBooks?.FirstOrDefault(i => i.VariationId == variationId);
                if (volumePricing == null)
                {
                    return result;
                }

                if (includeCurrentTier)
                {
                    // The current tier is the highest MinimumQuantity not above the quantity. With
                    // tiers 1, 10 and 50 and quantity 12, tier 10 is current.
                    var currentTableRatePricings = volumePricing.TableRatePricings.OrderByDescending(t => t.MinimumQuantity).Where(i => quantity >= i.MinimumQuantity).FirstOrDefault();
                    if (currentTableRatePricings != null)
                    {
                        result.Add(currentTableRatePricings);
                        required = required - 1;
                    }
                }

                // Later tiers start strictly above the quantity: in the same example only tier 50
                // qualifies, and a quantity of exactly 10 would make tier 10 current and start the
                // later tiers at 50.
                var nextTableRatePricings = volumePricing.TableRatePricings.OrderBy(t => t.MinimumQuantity).Where(i => i.MinimumQuantity > quantity).Take(required ?? 0);
                foreach (var tableRatePricingItem in nextTableRatePricings)
                {
                    result.Add(tableRatePricingItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the display line for the tier above the quantity; it returns null when the group
        /// is outside its date window or no higher tier exists.
        /// </summary>
        string GetPricingGroupNextTierVolumePricingText(WpProductPricingGroup pricingGroup, decimal quantity, string taxClass)
        {
            if (IsPricingGroupValidNow(pricingGroup) == false)
                return null;

            var nextTierTableRatePricing = GetNextTierTableRatePricing(pricingGroup, quantity);
            if (nextTierTableRatePricing == null)
                return null;

            // Pricing-group tiers are always formatted in quantity mode using the tier's
            // EffectiveUnitPrice.
            return GetPricingGroupText(nextTierTableRatePricing.MinimumQuantity, "quantity", nextTierTableRatePricing.EffectiveUnitPrice, taxClass);
        }

        string GetPricingGroupText(decimal conditionValue, string conditionMode, decimal taxExclusiveUnitPrice, string taxClass)
        {
            // The tax-inclusive price is computed on every call, but it is only used when the
            // store displays prices inclusive of tax.
            var taxForSingleUnitPrice = _tax.GetTaxInclusivePrice(taxExclusiveUnitPrice, taxClass);

            var effectiveUnitPrice =
                _settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax
                    ? taxForSingleUnitPrice
                    : taxExclusiveUnitPrice;

            // The condition value is prefixed or suffixed per mode: a cubed dimension unit for
            // volume, the weight unit for weight, a currency symbol for subtotal, and nothing for
            // quantity.
            switch (conditionMode)
            {
                case "quantity":
                    return $"{conditionValue} : {effectiveUnitPrice.GetValueWithCurrency(_settings.CurrencySymbol)}";
                case "volume":
                    return $"{conditionValue}{_settings.SiteMeta.Store.Meta.DimensionUnit}³ : {effectiveUnitPrice.GetValueWithCurrency(_settings.CurrencySymbol)}";
                case "weight":
                    return $"{conditionValue}{_settings.SiteMeta.Store.Meta.WeightUnit} : {effectiveUnitPrice.GetValueWithCurrency(_settings.CurrencySymbol)}";
                case "subtotal":
                    return $"{_settings.CurrencySymbol}{conditionValue} : {effectiveUnitPrice.GetValueWithCurrency(_settings.CurrencySymbol)}";
                // An unrecognized mode produces an empty string rather than null, unlike the null
                // returns of the next-tier text method.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the regular and sale unit price of the tier that applies to the quantity, or
        /// null if the group is not active now or no tier applies.
        /// </summary>
        PriceAndTradeAgreementInfo GetPricingGroupPrice(WpProductPricingGroup pricingGroup, decimal quantity)
        {
            if (IsPricingGroupValidNow(pricingGroup) == false)
                return null;

            var tableRatePricing = GetTableRatePricing(pricingGroup, quantity);
            if (tableRatePricing == null)
                return null;

            return new PriceAndTradeAgreementInfo()
            {
                Value = tableRatePricing.UnitPrice,
                SaleValue = tableRatePricing.SaleUnitPrice
            };
        }

        WpProductTableRatePricingItem GetTableRatePricing(WpProductPricingGroup pricingGroup, decimal quantity)
        {
            var tableRatePricings = pricingGroup.TableRatePricings;
            if (tableRatePricings == null)
                return null;

            // No sort is applied here, so the stored order of the tiers decides which qualifying
            // tier is returned first.
            return tableRatePricings.FirstOrDefault(i => quantity >= i.MinimumQuantity);
        }

        /// <summary>
        /// Sorting ascending before the search returns the nearest tier strictly above the
        /// quantity.
        /// </summary>
        WpProductTableRatePricingItem GetNextTierTableRatePricing(WpProductPricingGroup pricingGroup, decimal quantity)
        {
            var tableRatePricings = pricingGroup.TableRatePricings;
            if (tableRatePricings == null)
                return null;

            return tableRatePricings.OrderBy(i => i.MinimumQuantity).FirstOrDefault(i => i.MinimumQuantity > quantity);
        }

        bool IsPricingGroupValidNow(WpProductPricingGroup pricingGroup)
        {
            // Uses local server time. StartDate is inclusive and EndDate exclusive, and a null
            // bound leaves that side open.
            var theDateNow = DateTime.Now;
            if (pricingGroup.StartDate != null && theDateNow < pricingGroup.StartDate)
                return false;
            if (pricingGroup.EndDate != null && theDateNow >= pricingGroup.EndDate)
                return false;
            return true;
        }

        /// <summary>
        /// Produces the requirement rows for a composite component in a fixed order: the
        /// purchase-with-purchase minimum order, then the minimum order, then one combined SKU or
        /// quantity row. A null or zero limit omits its row.
        /// </summary>
        public IList<CompositeComponentRequirement> GetRequirementsOfCompositeComponents(WpCompositeComponent component, IList<CatalogItemViewModel> selectedProducts, CompositeComponentRequirement originalPWPMinimumOrderRequirement)
        {
            var componentRequirements = new List<CompositeComponentRequirement>();

            var pwpMinOrder = component.PurchaseWithPurchaseCompositeMinimumOrder;
            if (pwpMinOrder != null && pwpMinOrder > 0)
            {
                // Eligibility for the purchase-with-purchase minimum is copied from the caller's
                // requirement and counts as false when none is given.
                var isPWPMinOrderRequirementFulfilled = originalPWPMinimumOrderRequirement?.IsEligible ?? false;
                componentRequirements.Add(new CompositeComponentRequirement()
                {
                    RequirementType = "PWPMinimumOrderRequirementType",
                    Requirement = $"Purchase with Purchase minimum order {_settings.CurrencySymbol}{pwpMinOrder:0.00}",
                    IsEligible = isPWPMinOrderRequirementFulfilled
                });
            }

            var minOrder = component.CompositeMinimumOrder;
            if (minOrder != null && minOrder > 0)
            {
                // The order total is the sum of unit price times quantity over the selected items,
                // treated as 0 when nothing is selected.
                componentRequirements.Add(new CompositeComponentRequirement()
                {
                    RequirementType = "MinimumOrderRequirementType",
                    Requirement = $"Minimum order {_settings.CurrencySymbol}{minOrder:0.00}",
                    IsEligible = (selectedProducts?.Sum(i => i.ProductUnitPrice * i.Quantity) ?? 0) >= minOrder
                });
            }

            var min = component.MinimumQuantity;
            var max = component.MaximumQuantity;

            // Limits of zero or less count as absent. With no limits at all the quantity check
            // stays valid and qtyText stays empty.
            var hasMin = min != null && min > 0;
            var hasMax = max != null && max > 0;

            // Example: min 2, max 5 and selections of 3 and 3 give a total of 6, so isQtyValid is
            // false and qtyText reads "Min 2, Max 5".
            var totalSelectedQuantities = selectedProducts?.Sum(i => i.Quantity) ?? 0;
            var isQtyValid = true;

            var qtyText = string.Empty;
            if (hasMin && hasMax)
            {
                isQtyValid = totalSelectedQuantities >= min && totalSelectedQuantities <= max;
                qtyText = $"Min {min}, Max {max}";
            }
            else if (hasMin && hasMax == false)
            {
                isQtyValid = totalSelectedQuantities >= min;
                qtyText = $"Min {min}";
            }
            else if (hasMin == false && hasMax)
            {
                isQtyValid = totalSelectedQuantities <= max;
                qtyText = $"Max {max}";
            }

            var differentSKUs = component.NumberOfDifferentProductsAllowed;
            // Unique products are counted by SKU, so two selections of the same SKU count once.
            var totalUniqueProducts = selectedProducts?.DistinctBy(i => i.Product.Sku)?.Count() ?? 0;

            // When a SKU limit is set, the quantity rule is folded into this row, and eligibility
            // needs both the SKU count within the limit and a valid quantity.
            if (differentSKUs != null && differentSKUs != 0)
            {
                componentRequirements.Add(new CompositeComponentRequirement()
                {
                    RequirementType = "DifferentSKURequirementType",
                    Requirement = string.IsNullOrEmpty(qtyText) ? $"{differentSKUs}" + "Differnt SKUs Allowed" : $"{qtyText}" + $" ({differentSKUs} Different SKU)",
                    IsEligible = totalUniqueProducts <= differentSKUs && isQtyValid
                });
            }
            else if (string.IsNullOrEmpty(qtyText) == false)
            {
                // A quantity-only row is added only when a min or max produced text; otherwise no
                // quantity requirement is listed.
                componentRequirements.Add(new CompositeComponentRequirement()
                {
                    RequirementType = "QuantityRequirementType",
                    Requirement = $"{qtyText}" + " (Quantity)",
                    IsEligible = isQtyValid
                });
            }

            return componentRequirements;
        }
    }
}
