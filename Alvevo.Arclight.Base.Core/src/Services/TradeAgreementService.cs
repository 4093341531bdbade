/*
 * Works out trade agreement pricing, product rules and incoterm validation state for a supplier's
 * personalized catalog. Pricing lookups read agreements from the personalized catalog repository
 * or from a list the caller passes in. They keep items that are date-effective and match the
 * user's id or lowercased price tags, and choose one group by priority and precedence. Each price
 * tier then gets unit and sale prices and discounts from its price type and value mode, and the
 * tax service removes tax. Dynamic price lookups compare quantity, volume, weight or subtotal
 * totals against each tier's condition value. Purchase-limit and minimum-stock helpers read the
 * rules that AnnotateAdditionalProductInformation stores on products, and the incoterm methods
 * build TradeAgreementValidationModel instances that go into the session only while incoterms are
 * enabled in cloud settings.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.SharedLibrary.Utils;
using Force.DeepCloner;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Keeps no pricing state of its own; every lookup starts from the repository, the given
    /// product or the given lists. The only shared mutable state is the session's
    /// TradeAgreementValidationModel, which the incoterm methods read and replace.
    /// </summary>
    public class TradeAgreementService : ITradeAgreementService
    {
        /// <summary>
        /// Supplies product trade agreements and purchase limits. The filtering paths that go on to
        /// mutate items deep-clone what it returns before they annotate anything.
        /// </summary>
        private readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
        /// <summary>
        /// Cloud settings read here gate incoterm validation, custom discount naming and
        /// purchase-limit annotation, and also supply the units and currency symbol used in limit
        /// messages.
        /// </summary>
        private readonly ISettingsService _settings;
        /// <summary>
        /// Used only to ask the user to confirm a purchase-limit approval request.
        /// </summary>
        private readonly IUserDialogs _dialog;
        /// <summary>
        /// Holds the current TradeAgreementValidationModel, shared with other code through the
        /// session.
        /// </summary>
        private readonly ISessionService _session;
        private readonly ITaxService _taxService;

        /// <summary>
        /// The session service is not a constructor parameter; it is resolved from the MvvmCross
        /// container, so ISessionService must be registered before this service is built.
        /// </summary>
        public TradeAgreementService(
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            ISettingsService settings,
            IUserDialogs dialog, ITaxService taxService)
        {
            _personalizedCatalogRepository = personalizedCatalogRepository;
            _settings = settings;
            _dialog = dialog;
            // Resolved at construction time, so it is the instance registered at that moment; a
            // later re-registration is not seen by this object.
            _session = Mvx.IoCProvider.Resolve<ISessionService>();
            _taxService = taxService;
        }

        /// <summary>
        /// Returns the winning group of trade agreement items for one variation and user, with
        /// their tiers priced and tax removed. It returns an empty list, never null, when the
        /// variation, product or user is null, when no agreement matches, or when filtering leaves
        /// nothing.
        /// </summary>
        public IEnumerable<PersonalizedProduct> GetTradeAgreementPricingsBasedOnVariationAndUser(Supplier supplier, WpVariation variation, WpProduct product, WpUser user, IList<ProductTradeAgreement> allproductTradeAgreements = null)
        {
            // A null supplier is not checked here; it is passed on to the repository when no
            // agreement list is supplied.
            if (variation == null || product == null || user == null)
            {
                return new List<PersonalizedProduct>();
            }
            // Tag ids count as agreement ids alongside the variation id, so an agreement keyed by
            // a product tag also applies to this product.
            IList<int> productTags = GetTagIdsForThisProduct(product);
            // Always contains an empty entry followed by the user's tags, all lowercased, so the
            // price tag checks below never see an empty list.
            IList<string> priceTags = GetPriceTagsForThisUser(user);
            var result = new List<PersonalizedProduct>();
            // Keeps agreements whose Id is the variation id or one of the product's tag ids and
            // that have at least one effective item matched explicitly to this user. The result is
            // a deep clone, so the annotation below cannot alter the passed-in or repository data.
            var productTradeAgreementsForGivenProduct = GetProductTradeAgreementPricings(supplier, variation.Id, productTags, user.Id, priceTags, allproductTradeAgreements);
            if (!productTradeAgreementsForGivenProduct.IsNullOrEmpty())
            {
                // Only the base variation of a non-bundle, non-composite product can use
                // mixed-group items; other variations fall back to individual item and tag rules.
                var isGivenVariationBaseVariation = IsVariationBaseVariation(product, variation.Id);
                // Mixed-group items, when chosen, get their ProductId overwritten with this
                // variation id inside FilterTradeAgreementsPrices.
                result = FilterTradeAgreementsPrices(productTradeAgreementsForGivenProduct, user.Id, priceTags, variation.Id, isGivenVariationBaseVariation).ToList();
                if (!result.IsNullOrEmpty())
                {
                    foreach (var personalizedProduct in result)
                    {
                        // ToList copies only the list, so the tier objects annotated below are the
                        // same ones referenced by the returned items; a null or empty tier list
                        // becomes an empty list and nothing is annotated.
                        var tradeAgreementPrices = personalizedProduct.TradeAgreementPrices.IsNullOrEmpty() ? new List<WpTradeAgreementPrice>() : personalizedProduct.TradeAgreementPrices.ToList();
                        // The base price is the regular price before discount if present,
                        // otherwise the regular price, otherwise 0. For example, null
                        // before-discount and 20 regular gives 20, which percentage tiers then
                        // work from.
                        AnnotateTradeAgreementPricings(tradeAgreementPrices, variation.RegularPriceBeforeDiscount ?? variation.RegularPrice.GetValueOrDefault(), variation.Id);
                        // Runs after annotation, so the tax service sees the unit and sale prices
                        // just computed rather than the raw tier values.
                        _taxService.ExcludeTax(product, variation, tradeAgreementPrices);
                    }
                }
            }         
            return result;
        }

        /// <summary>
        /// Prices every tier in place against the same original price, then fills in a missing
        /// ProductId with the variation id so each tier can be traced back to a variation; tiers
        /// that already carry a ProductId keep it.
        /// </summary>
        public void AnnotateTradeAgreementPricings(List<WpTradeAgreementPrice> tradeAgreementPrices, decimal originalPrice, int variationId)
        {
            foreach (var tradeAgreementPrice in tradeAgreementPrices)
            {
                AnnotateTradeAgreementPrice(originalPrice, tradeAgreementPrice);
                // The check runs after annotation, so a tier whose custom expression makes
                // AnnotateTradeAgreementPrice return early still gets its ProductId filled.
                if (!tradeAgreementPrice.ProductId.HasValue)
                {
                    tradeAgreementPrice.ProductId = variationId;
                }
            }
        }

        /// <summary>
        /// Picks the single tier with the lowest EffectivePrice whose quantity, volume, weight or
        /// subtotal condition the given quantity meets. For example, with a base price of 10,
        /// quantity 12 and quantity tiers of 10 at 8 and 20 at 7, only the first qualifies and 8
        /// wins. Returns null for a null product or variation, or when there are no pricings.
        /// </summary>
        public WpTradeAgreementPrice GetDynamicTradeAgreementPrice(WpProduct product, WpVariation variation, decimal quantity, IList<PersonalizedProduct> tradeAgreementPricings = null, TradeAgreementValidationModel tradeAgreementValidationModel = null, bool isTradeAgreementValidationBypassed = false)
        {
            if (product == null || variation == null)
                return null;

            // A null argument falls back to the pricings already stored on the product; an empty
            // list that is passed in is kept and leads to null below.
            if (tradeAgreementPricings == null)
            {
                tradeAgreementPricings = product.TradeAgreementPricings?.ToList();
            }

            if (tradeAgreementPricings.IsNullOrEmpty())
            {
                return null;
            }

            // Tag ids are used to match both mixed-group items and individual tag rules.
            var productTags = GetTagIdsForThisProduct(product);
            var isGivenVariationBaseVariation = IsVariationBaseVariation(product, variation.Id);

            var validTradeAgreements = new List<PersonalizedProduct>();

            // Mixed-group items are tried first and only for the base variation; an item qualifies
            // when its GroupTagId is one of the product's tags.
            if (isGivenVariationBaseVariation)
            {
                validTradeAgreements = tradeAgreementPricings.Where(i =>
                {
                    if (i.IsMixedGroup)
                    {
                        if (i.GroupTagId != null)
                        {
                            return productTags.Contains(i.GroupTagId.Value);
                        }
                    }
                    return false;
                }).ToList();
            }

            // Falls back to individual items, matched either by a product tag or by ProductId
            // equal to this variation id, when the product is not on its base variation or no
            // mixed group matched.
            if (validTradeAgreements.IsNullOrEmpty() || !isGivenVariationBaseVariation)
            {
                validTradeAgreements = tradeAgreementPricings.Where(i =>
                {
                    if (!i.IsMixedGroup) //filter for individual products and product tags
                    {
                        if (i.GroupTagId != null && productTags.Contains(i.GroupTagId.Value))
                            return true;

                        if (i.ProductId != null && i.ProductId == variation.Id)
                            return true;

                        return false;
                    }
                    return false;
                }).ToList();
            }

            // Sorting by EffectivePrice descending means that, when two qualifying tiers share the
            // lowest price, the one visited last is the one kept, because the comparison below
            // uses less-than-or-equal.
            var tradeAgreementPrices = validTradeAgreements?.SelectMany(i => i.TradeAgreementPrices)?.OrderByDescending(o => o.EffectivePrice)?.ToList();

            // A tier with condition value 0 defines the base price; without one, the variation's
            // regular price is used. This value caps the result, because a tier priced above it is
            // never chosen.
            var originalPrice = GetBaseVariationPrice(variation, tradeAgreementPrices);

            var totalQuantity = quantity;
            // Each total scales the per-unit figure by quantity; for example, a volume of 0.5 and
            // quantity 4 give a total volume of 2. A missing weight counts as 0, so weight tiers
            // above 0 never qualify for it.
            var totalVolume = variation.Volume * quantity;
            var totalWeight = variation.Weight.GetValueOrDefault() * quantity;
            // The subtotal uses the base price from above and not the tier prices; for example, a
            // base of 10 and quantity 3 make a subtotal of 30.
            var sumOfTotalPricesBeforeDiscount = originalPrice * quantity;
            var saleUnitPrice = originalPrice;
            WpTradeAgreementPrice validTradeAgreementPrice = null;

            // Tiers with an unrecognised PriceConditionMode never satisfy the condition and are
            // skipped.
            foreach (var tradeAgreementPrice in tradeAgreementPrices)
            {
                if ((tradeAgreementPrice.PriceConditionMode == "quantity" && totalQuantity >= tradeAgreementPrice.PriceConditionValue) ||
                    (tradeAgreementPrice.PriceConditionMode == "volume" && totalVolume >= tradeAgreementPrice.PriceConditionValue) ||
                    (tradeAgreementPrice.PriceConditionMode == "weight" && totalWeight >= tradeAgreementPrice.PriceConditionValue) ||
                    (tradeAgreementPrice.PriceConditionMode == "subtotal" && sumOfTotalPricesBeforeDiscount >= tradeAgreementPrice.PriceConditionValue))
                {
                    // Validation is consulted only when incoterms are enabled and the model's
                    // document type is empty or a sales order; a tier whose incoterm does not
                    // match is then skipped even if it is cheaper.
                    if (IsTradeAgreementValidationEnabled(tradeAgreementValidationModel) && !IsTradeAgreementValidated(tradeAgreementPrice, tradeAgreementValidationModel, isTradeAgreementValidationBypassed))
                    {
                        continue;
                    }

                    // The running sale price starts at the base price, so the winner is the
                    // cheapest qualifying tier not above it.
                    if (tradeAgreementPrice.EffectivePrice <= saleUnitPrice)
                    {
                        saleUnitPrice = tradeAgreementPrice.EffectivePrice;
                        validTradeAgreementPrice = tradeAgreementPrice;
                    }
                }
            }
            // Tax is excluded from the chosen tier, which is also what gets returned; when no tier
            // qualified, null is passed and returned.
            _taxService.ExcludeTax(product, variation, validTradeAgreementPrice);
            return validTradeAgreementPrice;
        }

        /// <summary>
        /// Returns the EffectivePrice of the first tier whose condition value is exactly 0,
        /// otherwise the regular price before discount, the regular price, or 0 in that order. For
        /// example, tiers of 0 at 9 and 10 at 8 give 9.
        /// </summary>
        public decimal GetBaseVariationPrice(WpVariation variation, IList<WpTradeAgreementPrice> tradeAgreementPricings)
        {
            var originalPrice = variation.RegularPriceBeforeDiscount ?? variation.RegularPrice.GetValueOrDefault();
            if (tradeAgreementPricings.IsNullOrEmpty())
            {
                return originalPrice;
            }
            else
            {
                // Only the first zero-condition tier counts, so with several of them the input
                // order decides the result.
                var variationBasePrice = tradeAgreementPricings.FirstOrDefault(i => i.PriceConditionValue == decimal.Zero);
                if (variationBasePrice == null)
                {
                    return originalPrice;
                }
                else
                {
                    return variationBasePrice.EffectivePrice;
                }
            }
        }

        /// <summary>
        /// Walks mixed-group items in order and stops at the first item that produces either a met
        /// tier or the next unmet tier. When a next tier was found it is returned in preference to
        /// the met one, which lets callers show the threshold still to be reached. For example,
        /// quantity tiers at 5 and 10 with totalQuantity 7 return the tier at 10, and totalQuantity
        /// 12 returns the cheapest met tier.
        /// </summary>
        public WpTradeAgreementPrice GetDynamicMixedGroupTradeAgreementPrice(Supplier supplier, IList<PersonalizedProduct> givenTradeAgreementPricings,
            decimal totalQuantity, decimal totalVolume = 0, decimal totalWeight = 0, decimal sumOfTotalPricesBeforeDiscount = 0, decimal totalPricesBeforeDiscount = 0, bool getNextValidPriceIfNotFound = true, TradeAgreementValidationModel tradeAgreementValidationModel = null, bool isTradeAgreementValidationBypassed = false)
        {
            if (givenTradeAgreementPricings.IsNullOrEmpty())
            {
                return null;
            }

            // Annotation writes prices and discounts into the tiers, so it works on a deep clone;
            // the returned tier belongs to the clone and changing it does not affect the caller's
            // list.
            var tradeAgreementPricingsCloned = givenTradeAgreementPricings?.DeepClone();
            // Both the price cap and the annotation base are the total before discount, so a met
            // tier wins only if its SaleUnitPrice does not exceed that total.
            var saleUnitPrice = totalPricesBeforeDiscount;
            var originalPrice = totalPricesBeforeDiscount;
            WpTradeAgreementPrice validTradeAgreementPrice = null;
            WpTradeAgreementPrice nextValidTradeAgreementPrice = null;

            foreach (var tradeAgreementPrice in tradeAgreementPricingsCloned)
            {
                if (!tradeAgreementPrice.TradeAgreementPrices.IsNullOrEmpty())
                {
                    var isValidTradeAgreementSet = false;
                    var isValidDynamicPriceWithoutTradeAgreementValidationSet = false;

                    // Ascending condition order makes the first unmet tier the next threshold
                    // above everything already met.
                    foreach (var tradeAgreementPriceObject in tradeAgreementPrice.TradeAgreementPrices.OrderBy(i => i.PriceConditionValue).ToList())
                    {
                        // Each tier is priced against the total before discount just before its
                        // condition is checked, so SaleUnitPrice is set by the time it is
                        // compared.
                        AnnotateTradeAgreementPrice(originalPrice, tradeAgreementPriceObject);
                        if ((tradeAgreementPriceObject.PriceConditionMode == "quantity" && totalQuantity >= tradeAgreementPriceObject.PriceConditionValue) ||
                        (tradeAgreementPriceObject.PriceConditionMode == "volume" && totalVolume >= tradeAgreementPriceObject.PriceConditionValue) ||
                        (tradeAgreementPriceObject.PriceConditionMode == "weight" && totalWeight >= tradeAgreementPriceObject.PriceConditionValue) ||
                        (tradeAgreementPriceObject.PriceConditionMode == "subtotal" && sumOfTotalPricesBeforeDiscount >= tradeAgreementPriceObject.PriceConditionValue))
                        {
                            // Tiers whose annotation left SaleUnitPrice null, such as a custom
                            // expression with a leading sign, are never chosen even when their
                            // condition is met.
                            if (tradeAgreementPriceObject.SaleUnitPrice != null)
                            {
                                if (tradeAgreementPriceObject.SaleUnitPrice <= saleUnitPrice)
                                {
                                    saleUnitPrice = tradeAgreementPriceObject.SaleUnitPrice.GetValueOrDefault();
                                    validTradeAgreementPrice = tradeAgreementPriceObject;
                                    isValidTradeAgreementSet = true;
                                }
                            }
                        }
                        else
                        {
                            // With next-tier lookup turned off, the first unmet tier ends this
                            // item's scan without setting a flag, so the outer loop moves on to
                            // the next item unless a met tier was already found.
                            if (!getNextValidPriceIfNotFound) break;

                            // Because the scan stops here, only the lowest unmet threshold is
                            // reported.
                            nextValidTradeAgreementPrice = tradeAgreementPriceObject;
                            isValidDynamicPriceWithoutTradeAgreementValidationSet = true;
                            break;
                        }
                    }
                    // Later items are ignored once any tier of this item was met or reported as
                    // next.
                    if (isValidTradeAgreementSet ||
                       isValidDynamicPriceWithoutTradeAgreementValidationSet)
                        break;
                }
            }
            // The next tier has priority, so a met tier is returned only when nothing above it
            // remains.
            return nextValidTradeAgreementPrice ?? validTradeAgreementPrice;
        }

        /// <summary>
        /// Looks up one exact tier, the first pricing item with the given group tag and the tier
        /// with exactly the given mode and condition value, and returns it only if its condition is
        /// met and its EffectivePrice does not exceed originalPrice. For example, a quantity tier
        /// at 10 with totalQuantity 8 returns null.
        /// </summary>
        public WpTradeAgreementPrice GetDynamicPriceBasedOnGroupTagIdAndConditions(WpProduct product, int groupTagId, string conditionMode, decimal conditionValue, decimal totalQuantity, decimal totalVolume, decimal totalWeight, decimal sumOfTotalPricesBeforeDiscount, decimal originalPrice, TradeAgreementValidationModel tradeAgreementValidationModel = null, bool isTradeAgreementValidationBypassed = false)
        {
            if (product == null || conditionMode.IsNullOrEmpty())
            {
                return null;
            }

            // Only the first item with this group tag is searched; a matching tier under a later
            // item with the same tag is not found.
            var tradeAgreementPrice = product.TradeAgreementPricings?.FirstOrDefault(i => i.GroupTagId == groupTagId)?.TradeAgreementPrices.FirstOrDefault(c => c.PriceConditionMode == conditionMode && c.PriceConditionValue == conditionValue);

            if (tradeAgreementPrice == null)
            {
                return null;
            }

            // Sets the price cap that the tier's EffectivePrice must not exceed.
            var saleUnitPrice = originalPrice;

            WpTradeAgreementPrice validTradeAgreementPrice = null;

            // Since the tier was looked up by mode, only the total for that mode decides; the
            // other totals are ignored.
            if ((tradeAgreementPrice.PriceConditionMode == "quantity" && totalQuantity >= tradeAgreementPrice.PriceConditionValue) ||
                (tradeAgreementPrice.PriceConditionMode == "volume" && totalVolume >= tradeAgreementPrice.PriceConditionValue) ||
                (tradeAgreementPrice.PriceConditionMode == "weight" && totalWeight >= tradeAgreementPrice.PriceConditionValue) ||
                (tradeAgreementPrice.PriceConditionMode == "subtotal" && sumOfTotalPricesBeforeDiscount >= tradeAgreementPrice.PriceConditionValue))
            {
                if (tradeAgreementPrice.EffectivePrice <= saleUnitPrice)
                {
                    saleUnitPrice = tradeAgreementPrice.EffectivePrice;
                    validTradeAgreementPrice = tradeAgreementPrice;
                }
            }
            return validTradeAgreementPrice;
        }

        /// <summary>
        /// Returns the tiers of the given mode that have not been reached yet, in ascending order.
        /// For example, quantity 3 with quantity tiers at 1, 5 and 10 returns 5 and 10. Returns
        /// null, not an empty list, when the variation is null or there are no tiers.
        /// </summary>
        public IEnumerable<WpTradeAgreementPrice> FilterTradeAgreementPricingsBasedOnGivenConditions(IEnumerable<WpTradeAgreementPrice> tradeAgreementPricings, WpVariation variation, string conditionMode, decimal quantity, int? tagId = null)
        {
            if(variation == null || tradeAgreementPricings.IsNullOrEmpty()) return null;

            // An unrecognised mode leaves the current value at 0, so every tier of that mode above
            // 0 is returned.
            decimal conditionValue = default;

            switch (conditionMode)
            {
                case "quantity":
                    conditionValue = quantity;
                    break;
                case "volume":
                    conditionValue = variation.Volume * quantity;
                    break;
                case "weight":
                    conditionValue = variation.Weight.GetValueOrDefault() * quantity;
                    break;
                case "subtotal":
                    // The subtotal uses only the regular price before discount; when that is null
                    // the subtotal is 0.
                    conditionValue = variation.RegularPriceBeforeDiscount.GetValueOrDefault() * quantity;
                    break;
            }

            // With a tag id, tiers must also carry that GroupTagId, which restricts the result to
            // one mixed group.
            if (!tagId.HasValue)
            {
                return tradeAgreementPricings.Where(c => c.PriceConditionMode == conditionMode && c.PriceConditionValue > conditionValue).OrderBy(o => o.PriceConditionValue).ToList();
            }
            else
            {
                return tradeAgreementPricings.Where(c => c.PriceConditionMode == conditionMode && c.PriceConditionValue > conditionValue && c.GroupTagId == tagId).OrderBy(o => o.PriceConditionValue).ToList();
            }
        }

        /// <summary>
        /// Returns the highest-precedence set of items from agreements keyed by the given group tag
        /// ids that contain at least one mixed-group item. Every item of such an agreement is a
        /// candidate, not only the mixed-group ones. An empty tag list gives an empty list, and
        /// user must not be null because its Id is read.
        /// </summary>
        public IList<PersonalizedProduct> GetMixedGroupProductTradeAgreementPricings(Supplier supplier, IEnumerable<int> groupTagIds, WpUser user)
        {
            if (groupTagIds.IsNullOrEmpty())
            {
                return new List<PersonalizedProduct>();
            }
            var userId = user.Id;
            IList<string> priceTags = GetPriceTagsForThisUser(user);
            var givenProductTradeAgreements = GetProductTradeAgreementPricings(supplier, null, groupTagIds, user.Id, priceTags);
            // Items for another user, or with a price tag the user lacks, are dropped; items with
            // no user and no price tag stay. After grouping by GetPrecedence, only the group with
            // the smallest key is kept.
            var result = givenProductTradeAgreements?.Where(p => p.Items.Any(i => i.IsMixedGroup))?.SelectMany(i => i.Items)?
                .Where(p => (!p.UserId.HasValue || p.UserId.Value == user.Id) && (p.PriceTag == null || (p.PriceTag != null && !priceTags.IsNullOrEmpty() && priceTags.Contains(p.PriceTag.ToLower()))))?
                .GroupBy(g => g.GetPrecedence())? // group by highest precedence
                    .OrderBy(o => o.Key)? //lower the key value higher the precedence. so first on this list will have the highest precedence
                    .FirstOrDefault()?.ToList();
            // An empty filter result makes FirstOrDefault yield null, which becomes an empty list
            // here.
            return result ?? new List<PersonalizedProduct>();
        }

        /// <summary>
        /// Keeps agreements whose Id is the product id or one of the group tag ids and that have at
        /// least one item that is date-effective, has tiers, and is tied to this user by id or by
        /// lowercased price tag. An item with neither a user id nor a price tag does not qualify an
        /// agreement by itself. With no ids at all the result is empty.
        /// </summary>
        private IList<ProductTradeAgreement> GetProductTradeAgreementPricings(Supplier supplier, int? productId, IEnumerable<int> groupTagIds, int userId, IList<string> priceTags, IList<ProductTradeAgreement> allProductTradeAgreements = null)
        {
            
            // A caller-supplied list skips the repository call, which lets batch callers load
            // agreements once and reuse them.
            var tradeAgreements = allProductTradeAgreements ?? _personalizedCatalogRepository.GetProductTradeAgreements(supplier);

            var idsToFilter = new List<int>();
            if (productId != null)
            {
                idsToFilter.Add(productId.Value);
            }
            if (!groupTagIds.IsNullOrEmpty())
            {
                idsToFilter.AddRange(groupTagIds);
            }
            // Deep-cloning the result means later annotation and ProductId rewrites never reach
            // the source list.
            return (!idsToFilter.IsNullOrEmpty() ? tradeAgreements.Where(p => idsToFilter.Contains(p.Id) && (!p.Items.IsNullOrEmpty() && p.Items.Any(i => IsTradeAgreementDateEffective(i) && !i.TradeAgreementPrices.IsNullOrEmpty() && ((i.UserId != null && i.UserId.Value == userId) || (!priceTags.IsNullOrEmpty() && i.PriceTag != null && priceTags.Contains(i.PriceTag.ToLower())))))).ToList() : new List<ProductTradeAgreement>()).DeepClone();
        }

        /// <summary>
        /// Returns the group tag ids of mixed-group pricings tied to the product's base variation,
        /// or an empty list when there is no such variation or pricing. Unlike
        /// IsVariationBaseVariation, this does not exclude bundle or composite products. product
        /// must not be null.
        /// </summary>
        public IEnumerable<int> GetAllMixedGroupTagsForProduct(WpProduct product)
        {
            var result = new List<int>();
            // The base variation is the first visible variation with a conversion rate of exactly
            // 1.
            var baseVariationId = product.Variations?.FirstOrDefault(v => v.IsVisible && v.ConversionRate == decimal.One)?.Id;
            if (baseVariationId != null && !product.TradeAgreementPricings.IsNullOrEmpty())
            {
                // Only pricings whose ProductId is the base variation's id count, so mixed groups
                // attached to other variations are ignored.
                var groupTradeAgreementPennies = product.TradeAgreementPricings.Where(i => i.ProductId == baseVariationId && i.GroupTagId != null && i.IsMixedGroup);
                if (!groupTradeAgreementPennies.IsNullOrEmpty())
                {
                    result = groupTradeAgreementPennies.Select(i => i.GroupTagId.Value).ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the GroupTagId of every effective mixed-group item with tiers that is tied to
        /// the user by id or by lowercased price tag, ordered by Priority ascending. No
        /// de-duplication takes place, so a tag shared by several items appears once for each item.
        /// </summary>
        public IEnumerable<int> GetMixedGroupTagIds(Supplier supplier, WpUser user)
        {
            IList<string> priceTags = GetPriceTagsForThisUser(user);
            // The clone keeps the repository data unchanged while it is iterated.
            var tradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier).DeepClone();
            var allPersonalizedProducts = new List<PersonalizedProduct>();
            foreach (var tradeAgreement in tradeAgreements)
            {
                foreach (var item in tradeAgreement.Items)
                {
                    if (item.IsMixedGroup && IsTradeAgreementDateEffective(item))
                    {
                        if (item.GroupTagId != null && !item.TradeAgreementPrices.IsNullOrEmpty())
                        {
                            if (item.UserId != null && item.UserId.Value == user.Id)
                            {
                                allPersonalizedProducts.Add(item);
                            }
                            else if (item.PriceTag != null && priceTags.Contains(item.PriceTag.ToLower()))
                            {
                                allPersonalizedProducts.Add(item);
                            }
                        }
                    }
                }
            }

            // OrderBy is stable, so items with equal Priority keep their repository order.
            var result = allPersonalizedProducts.IsNullOrEmpty() ?
                            new List<int>() :
                            allPersonalizedProducts.OrderBy(o => o.Priority).Select(s => s.GroupTagId.Value).ToList();
            return result ?? new List<int>();
        }

        /// <summary>
        /// Sets UnitPrice, SaleUnitPrice and Discounts on one tier from its PriceType,
        /// PriceValueMode and PriceValue, then names the discounts. Discounts are appended and
        /// never cleared first, so annotating the same tier twice adds them again.
        /// </summary>
        private void AnnotateTradeAgreementPrice(decimal originalPrice, WpTradeAgreementPrice tradeAgreementPrice)
        {
            // With absolute type and amount mode the tier value is itself the price; for example,
            // "12.50" sets both unit and sale price to 12.50 and adds no discount.
            if (tradeAgreementPrice.PriceType == "absolute")
            {
                if (tradeAgreementPrice.PriceValueMode == "amount")
                {
                    tradeAgreementPrice.UnitPrice = DecimalUtil.Parse(tradeAgreementPrice.PriceValue);
                    tradeAgreementPrice.SaleUnitPrice = DecimalUtil.Parse(tradeAgreementPrice.PriceValue);
                }
                else //by percentage
                {
                    // Absolute type in any other mode subtracts the value from the original price;
                    // for example, original 20 and value "3" give a sale price of 17 with a unit
                    // discount of 3. An original price of 0 gives a sale price of 0.
                    tradeAgreementPrice.UnitPrice = originalPrice;
                    // The subtraction can go below zero when the value exceeds the original price;
                    // nothing here clamps it.
                    tradeAgreementPrice.SaleUnitPrice = originalPrice != decimal.Zero ? originalPrice - DecimalUtil.Parse(tradeAgreementPrice.PriceValue) : decimal.Zero;
                    if (!string.IsNullOrEmpty(tradeAgreementPrice.PriceValue))
                    {
                        // The discount is percentage-typed only when the value string contains
                        // "%"; otherwise it is a unit discount of the parsed value.
                        tradeAgreementPrice.Discounts.Add(GetDiscountFromTradeAgreementPriceString(tradeAgreementPrice.PriceValue));
                    }
                }
            }
            else if (tradeAgreementPrice.PriceType == "percentage")
            {
                // Percentage type in amount mode treats the value as the share of the original
                // price that is charged, not the share taken off.
                if (tradeAgreementPrice.PriceValueMode == "amount")
                {
                    tradeAgreementPrice.UnitPrice = originalPrice;
                    // For example, original 20 and value "80" give a sale price of 16.
                    tradeAgreementPrice.SaleUnitPrice = originalPrice * (DecimalUtil.Parse(tradeAgreementPrice.PriceValue) / 100);
                    // The recorded discount is the complement; value "80" produces a 20% discount.
                    var percentageSalePrice = 100 - DecimalUtil.Parse(tradeAgreementPrice.PriceValue);
                    if (!string.IsNullOrEmpty(tradeAgreementPrice.PriceValue))
                    {
                        tradeAgreementPrice.Discounts.Add(GetDiscountFromTradeAgreementPriceString($"{percentageSalePrice}%"));
                    }
                }
                else //by percentage
                {
                    // Percentage type in any other mode takes the value off the original price;
                    // for example, original 20 and value "25" give 15 with a 25% discount, and an
                    // original of 0 stays 0.
                    tradeAgreementPrice.UnitPrice = originalPrice;
                    tradeAgreementPrice.SaleUnitPrice = originalPrice != decimal.Zero ? originalPrice - (originalPrice * (DecimalUtil.Parse(tradeAgreementPrice.PriceValue) / 100)) : decimal.Zero;
                    if (!string.IsNullOrEmpty(tradeAgreementPrice.PriceValue))
                    {
                        tradeAgreementPrice.Discounts.Add(GetDiscountFromTradeAgreementPriceString($"{tradeAgreementPrice.PriceValue}%"));
                    }
                }
            }
            else //custom or dynamic pricing
            {
                // Custom or dynamic pricing is only evaluated in amount mode; other modes skip
                // straight to discount naming with no prices set.
                if (tradeAgreementPrice.PriceValueMode == "amount")
                {
                    char delimiter = char.Parse("+");
                    char secondDelimiter = char.Parse("-");
                    char[] delimiters = { delimiter, secondDelimiter };
                    string mathematicalOperatorRegex = @"[+]|[-]";
                    var mathematicalOperatorList = new List<string>();
                    // The value is an expression such as "100-10%+5": a starting price followed by
                    // plus or minus terms, each term either an amount or a percentage of the
                    // running total.
                    var dynamicPricingString = tradeAgreementPrice.PriceValue;
                    if (dynamicPricingString.IsNullOrEmpty())
                    {
                        return;
                    }
                    // Splitting on both signs yields the numbers; for "100-10%+5" that is "100",
                    // "10%" and "5".
                    var dynamicPricingOperatorNumberString = dynamicPricingString.Split(delimiters);
                    if (dynamicPricingOperatorNumberString.Length == 0)
                    {
                        return;
                    }

                    // The operators are collected separately, in order, so the number at index i
                    // is paired with operator i-1.
                    var matchList = Regex.Matches(dynamicPricingString, mathematicalOperatorRegex);
                    foreach (Match match in matchList)
                    {
                        // A leading sign such as "-5" would leave an empty starting number, so the
                        // tier is left unpriced and discount naming is skipped.
                        if (match.Index == 0)
                        {
                            return;
                        }
                        mathematicalOperatorList.Add(match.Value);
                    }

                    if (dynamicPricingOperatorNumberString.Any())
                    {
                        // The first number is the overwritten base price, and every following term
                        // is applied to the running value.
                        var tradeAgreementPriceObject = DecimalUtil.Parse(dynamicPricingOperatorNumberString[0]);
                        // Records the expression's own starting price, which is separate from the
                        // original price stored in UnitPrice below.
                        tradeAgreementPrice.OverwrittenBasePriceBeforeDiscount = tradeAgreementPriceObject;
                        if (dynamicPricingOperatorNumberString.Length > 1)
                        {
                            // Terms are applied left to right, each relative to the result so far.
                            // For "100-10%+5": 10% of 100 is 10, giving 90, then plus 5 gives 95,
                            // with a 10% discount and a unit discount of 5 recorded.
                            for (int i = 1; i < dynamicPricingOperatorNumberString.Length; i++)
                            {
                                // The two checks are independent ifs, but each operator is a
                                // single sign, so at most one of them applies per term.
                                if (mathematicalOperatorList[i - 1].Contains("+"))
                                {
                                    tradeAgreementPriceObject += GetAbsolutePrice(tradeAgreementPriceObject, dynamicPricingOperatorNumberString[i]);
                                    tradeAgreementPrice.Discounts.Add(GetDiscountFromTradeAgreementPriceString(dynamicPricingOperatorNumberString[i]));
                                }
                                if (mathematicalOperatorList[i - 1].Contains("-"))
                                {
                                    tradeAgreementPriceObject -= GetAbsolutePrice(tradeAgreementPriceObject, dynamicPricingOperatorNumberString[i]);
                                    tradeAgreementPrice.Discounts.Add(GetDiscountFromTradeAgreementPriceString(dynamicPricingOperatorNumberString[i]));
                                }
                            }
                            // UnitPrice stays at the caller's original price, not the expression's
                            // starting number, so the discount shown later is measured from the
                            // original price.
                            tradeAgreementPrice.UnitPrice = originalPrice;
                            tradeAgreementPrice.SaleUnitPrice = tradeAgreementPriceObject;
                        }
                        else
                        {
                            tradeAgreementPrice.UnitPrice = originalPrice;
                            tradeAgreementPrice.SaleUnitPrice = tradeAgreementPriceObject;
                        }                        
                    }
                }
                
            }
            // Reached for every type and mode except the early returns in custom pricing.
            AnnotateTradeAgreementCustomDiscountDetails(tradeAgreementPrice);
        }

        /// <summary>
        /// When custom discounts are enabled in settings, gives the tier's discounts the configured
        /// line-item discount names. A single unit or percentage discount takes the matching single
        /// name. Several discounts collapse into one unit discount equal to UnitPrice minus
        /// SaleUnitPrice, rounded for display. For example, a unit price of 100 with a sale price
        /// of 95 becomes one unit discount of 5.
        /// </summary>
        private void AnnotateTradeAgreementCustomDiscountDetails(WpTradeAgreementPrice tradeAgreementPrice)
        {
            var customDiscountSettings = _settings.CloudSettings.SettingsDocument?.CustomDiscount;

            // Disabled or missing custom discount settings leave the discounts exactly as
            // annotation produced them.
            if (customDiscountSettings?.IsCustomDiscountEnabled != true) return;

            var lineItemDiscountsList = customDiscountSettings.LineItemDiscounts;

            var discounts = tradeAgreementPrice.Discounts;

            var discountCount = discounts.Count();

            // Each name falls back to an empty string when the configured discount id matches no
            // line-item discount.
            var unitDiscountName = lineItemDiscountsList.FirstOrDefault(i => customDiscountSettings.ApplySingleAbsoluteDiscountToLineItemDiscountId == i.Id)?.Name ?? string.Empty;
            var percentageDiscountName = lineItemDiscountsList.FirstOrDefault(i => customDiscountSettings.ApplySinglePercentageDiscountToLineItemDiscountId == i.Id)?.Name ?? string.Empty;
            var multipleDiscountName = lineItemDiscountsList.FirstOrDefault(i => customDiscountSettings.ApplyMultipleDiscountToLineItemDiscountId == i.Id)?.Name ?? string.Empty;

            // A single discount of any type other than unit or percentage keeps its existing name.
            if (discountCount == 1)
            {
                var discount = discounts.FirstOrDefault();
                if (discount.Type == "unit")
                {
                    discount.Name = unitDiscountName;
                }
                else if (discount.Type == "percentage")
                {
                    discount.Name = percentageDiscountName;
                }
            }
            else if (discountCount > 1)
            {
                // The first discount object is reused and retyped as a unit discount, so its
                // category is kept while its value is replaced.
                var discount = tradeAgreementPrice.Discounts.FirstOrDefault();
                tradeAgreementPrice.Discounts.Clear();
                discount.Name = multipleDiscountName;
                discount.Type = "unit";
                // A null sale price counts as 0, which makes the combined discount the whole unit
                // price.
                var totalUnitPriceDiscount = tradeAgreementPrice.UnitPrice - (tradeAgreementPrice.SaleUnitPrice ?? decimal.Zero);
                totalUnitPriceDiscount = MathUtil.RoundForDisplay(totalUnitPriceDiscount, true);
                discount.Value = totalUnitPriceDiscount;
                tradeAgreementPrice.Discounts.Add(discount);
            }
        }

        /// <summary>
        /// Converts one expression term into an amount: a term containing "%" is that share of the
        /// running price, anything else is parsed as an amount. For example, "10%" against 90 gives
        /// 9, and "5" gives 5.
        /// </summary>
        private decimal GetAbsolutePrice(decimal originalAbsolutePrice, string calculationString)
        {
            // Trim removes only leading and trailing "%" characters, so a sign in the middle of
            // the term stays in the string handed to the parser.
            if (calculationString.Contains("%"))
            {
                var trimCalculationString = calculationString.Trim(char.Parse("%"));
                var parsedCalculationString = DecimalUtil.Parse(trimCalculationString);
                var calculatedAbsolutePrice = originalAbsolutePrice * (parsedCalculationString / 100);
                return calculatedAbsolutePrice;
            }
             // Parsing goes through DecimalUtil for both branches, so its handling of malformed
             // text applies here as well.
             return DecimalUtil.Parse(calculationString);
        }
        /// <summary>
        /// Builds a trade agreement discount from one term. A term containing "%" gives a
        /// percentage discount of the number, for example "25%" gives 25; any other term gives a
        /// unit discount of its parsed value.
        /// </summary>
        private Discount GetDiscountFromTradeAgreementPriceString(string discountString)
        {
            if (discountString.Contains("%"))
            {
                var trimDiscountString = discountString.Trim(char.Parse("%"));
                var parsedDiscountString = DecimalUtil.Parse(trimDiscountString);

                var discount = new Discount
                {
                    DiscountCategory = "Trade Agreement",
                    Type = "percentage",
                    Value = parsedDiscountString
                };
                return discount;
            }
            // The value is recorded exactly as written, with no reference to the price it reduces.
            var rawDiscountValue = DecimalUtil.Parse(discountString);
            var discountUnitPrice = new Discount
            {
                DiscountCategory = "Trade Agreement",
                Type = "unit",
                Value = rawDiscountValue,
            };
            return discountUnitPrice;
        }

        /// <summary>
        /// Chooses which items apply to one variation. Candidates must be date-effective, be
        /// unrestricted or tied to this user, carry no price tag or one the user has, and have
        /// non-null tiers. Returns an empty list when nothing qualifies.
        /// </summary>
        private IList<PersonalizedProduct> FilterTradeAgreementsPrices(IEnumerable<ProductTradeAgreement> tradeAgreements, int userId, IList<string> priceTags, int variationId, bool isGivenVariationBaseVariation = false)
        {
            var result = new List<PersonalizedProduct>();
            // The items come from the deep-cloned agreement list, so the ProductId rewrite below
            // stays local to this call's result.
            var allPersonalizedProducts = tradeAgreements.SelectMany(t => t.Items)?.Where(i =>
                                                                        IsTradeAgreementDateEffective(i) &&
                                                                        ((!i.UserId.HasValue || i.UserId.Value == userId) &&
                                                                        (i.PriceTag == null || (i.PriceTag != null && !priceTags.IsNullOrEmpty() && priceTags.Contains(i.PriceTag.ToLower())))) &&
                                                                        i.TradeAgreementPrices != null)?.ToList();
            // Only the base variation may use mixed groups, and when any mixed-group item
            // qualifies, individual rules are not considered at all.
            if (isGivenVariationBaseVariation)
            {
                // Within mixed groups only precedence decides; Priority is not consulted on this
                // path.
                if (allPersonalizedProducts.Any(u => u.IsMixedGroup))
                {
                    // The group with the smallest precedence key wins and all of its items are
                    // kept.
                    result = allPersonalizedProducts?.Where(u => u.IsMixedGroup)?.GroupBy(g => g.GetPrecedence())?
                        .OrderBy(o => o.Key).FirstOrDefault()?.ToList();
                    // The tiers were keyed by group tag, so their ProductId is pointed at this
                    // variation for the pricing steps that follow.
                    foreach (var tradeAgreementPriceItem in result)
                    {
                        tradeAgreementPriceItem.ProductId = variationId;
                    }
                }
                else
                {
                    // filter for individual products and product tags
                    result = allPersonalizedProducts?.Where(u => !u.IsMixedGroup)?.OrderBy(o => o.Priority).GroupBy(i => i.Priority)?.FirstOrDefault()?.GroupBy(g => g.GetPrecedence())?
                               .OrderBy(o => o.Key).FirstOrDefault()?.ToList();
                }
                
            }
            else
            {
                // Individual rules first keep the items with the smallest Priority value, then
                // within those the smallest precedence key. For example, priorities 1, 1 and 2
                // leave the two priority-1 items, and precedence then narrows them further.
                result = allPersonalizedProducts?.Where(u => !u.IsMixedGroup)?.OrderBy(o => o.Priority).GroupBy(i => i.Priority)?.FirstOrDefault()?.GroupBy(g => g.GetPrecedence())?
                         .OrderBy(o => o.Key).FirstOrDefault()?.ToList();
            }

            // A null from FirstOrDefault on an empty sequence becomes an empty list.
            return result ?? new List<PersonalizedProduct>();
        }

        /// <summary>
        /// Sets IsMustSell, Attachments, PurchaseLimits and MinimumStockHolding on the product from
        /// the agreements that apply to the product, its variations or its tags for this user. Each
        /// property is assigned on every call, replacing earlier values. product must not be null.
        /// </summary>
        public void AnnotateAdditionalProductInformation(Supplier supplier, WpProduct product, WpUser user)
        {
            var productId = product.Id;
            var productVariationIds = product.Variations?.Select(i => i.Id)?.ToList();
            // The product id and all variation ids share one filter, so rules at the product level
            // and at the variation level are both collected.
            var productVariationIdsToFilter = new List<int>() { productId };
            if (!productVariationIds.IsNullOrEmpty())
            {
                productVariationIdsToFilter.AddRange(productVariationIds);
            }
            var priceTags = GetPriceTagsForThisUser(user);

            var productTags = GetTagIdsForThisProduct(product);

            // Unlike the pricing paths, this filter does not require tiers, so rule-only items
            // such as must-sell or document entries qualify.
            var tradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier)
                                                          ?.Where(p => !p.Items.IsNullOrEmpty() && (productVariationIdsToFilter.Contains(p.Id) || productTags.Contains(p.Id)))
                                                          ?.SelectMany(i => i.Items)?.Where(w => IsTradeAgreementDateEffective(w) && ((!w.UserId.HasValue || w.UserId.Value == user.Id) && (w.PriceTag == null || (!priceTags.IsNullOrEmpty() && priceTags.Contains(w.PriceTag.ToLower())))))?.ToList();

            // Each rule kind is filtered separately and then reduced to its best priority group
            // and precedence group, so different kinds can come from different items.
            var mustSells = FilterTradeAgreementRulesByPriorityAndPrecedence(tradeAgreements, "must_sell");

            // The filter returns null when no item of the kind survives, which counts as not
            // must-sell.
            var isMustSell = mustSells == null ? false : !mustSells.IsNullOrEmpty();

            var attachmentsResult = FilterTradeAgreementRulesByPriorityAndPrecedence(tradeAgreements, "documents");
            // Only the first item of the winning group supplies documents, and it falls back to an
            // empty list.
            var attachments = attachmentsResult?.FirstOrDefault()?.Documents ?? new List<WpDocument>();

            var purchaseLimitsResult = FilterTradeAgreementRulesByPriorityAndPrecedence(tradeAgreements, "purchase_limit");

            // Minimum stock holdings keep the smallest Priority group, order it by precedence, and
            // keep one item per ProductId, the one with the highest precedence. This allows a
            // product-level and a variation-level rule to exist side by side.
            var minimumStockHoldingsResult = tradeAgreements?.Where(w => w.IsMinimumStockHolding)?
                .OrderBy(o => o.Priority).GroupBy(i => i.Priority)?.FirstOrDefault()?
                .OrderBy(o => o.GetPrecedence()).GroupBy(i => i.ProductId)?
                .Select(o => o.FirstOrDefault())?.ToList();

            // The purchase limits assigned here carry no purchased totals yet;
            // AnnotateProductsPurchasedLimits attaches them later.
            product.IsMustSell = isMustSell;
            product.Attachments = attachments;
            product.PurchaseLimits = purchaseLimitsResult;
            product.MinimumStockHolding = minimumStockHoldingsResult;
        }

        /// <summary>
        /// Keeps the items flagged for the given rule kind, then the smallest Priority group, then
        /// the smallest precedence key within it. An unrecognised keyType applies no flag filter.
        /// Returns null when nothing survives.
        /// </summary>
        IList<PersonalizedProduct> FilterTradeAgreementRulesByPriorityAndPrecedence(IEnumerable<PersonalizedProduct> validProductTradeAgreements, string keyType)
        {
            // The kind names here must match exactly; there is no case folding.
            switch (keyType)
            {
                case "must_sell":
                    validProductTradeAgreements = validProductTradeAgreements?.Where(w => w.IsMustSell);
                    break;
                case "documents":
                    validProductTradeAgreements = validProductTradeAgreements?.Where(w => !w.Documents.IsNullOrEmpty());
                    break;
                case "purchase_limit":
                    validProductTradeAgreements = validProductTradeAgreements?.Where(w => w.IsPurchaseLimit);
                    break;
                case "minimum_stock_holding":
                    validProductTradeAgreements = validProductTradeAgreements?.Where(w => w.IsMinimumStockHolding);
                    break;
            }
            // Grouping by Priority after ordering makes FirstOrDefault the lowest Priority value.
            return validProductTradeAgreements?.OrderBy(o => o.Priority)?.GroupBy(i => i.Priority)?.FirstOrDefault()?.GroupBy(g => g.GetPrecedence())?
                        .OrderBy(o => o.Key).FirstOrDefault()?.ToList();
        }

        /// <summary>
        /// Attaches each product's purchased-so-far values from the repository to its matching
        /// purchase limit rules. It does nothing when the site's trade agreement setting is
        /// enabled, when user is null, or when the repository returns no limits.
        /// </summary>
        public void AnnotateProductsPurchasedLimits(Supplier supplier, WpUser user, IEnumerable<WpProduct> products)
        {
            // This is an early exit taken when the setting is true.
            if(_settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true)
            {
                return;
            }

            // The user id is required by the repository query below.
            if (user == null)
            {
                return;
            }
            // Each product id is queried once, even if products repeat in the sequence.
            var productIds = products.Select(p => p.Id).Distinct().ToList();
            var rawPurchaseLimits = _personalizedCatalogRepository.GetProductPurchaseLimits(supplier, user.Id, productIds);
            if (!rawPurchaseLimits.IsNullOrEmpty())
            {
                foreach (var product in products)
                {
                    if (product.HasPurchaseLimits)
                    {
                        // ToList copies only the list. The rule objects are shared with
                        // product.PurchaseLimits, so setting CurrentPurchasedValues updates them
                        // in place, while the remove and add only reorder this local copy.
                        var existingProductPurchaseLimits = product.PurchaseLimits.ToList();
                        if (!existingProductPurchaseLimits.IsNullOrEmpty())
                        {
                            var variationIds = product.Variations?.Select(i => i.Id)?.ToList();

                            var idsToFilter = new List<int>() { product.Id };

                            if (!variationIds.IsNullOrEmpty())
                            {
                                idsToFilter.AddRange(variationIds);
                            }

                            // Takes the first repository record whose ProductId is the product or
                            // any of its variations, so one record serves the whole product.
                            var currentPurchasedValues = rawPurchaseLimits.FirstOrDefault(i => idsToFilter.Contains(i.ProductId));

                            // Check for variation purchase limit first
                            if (!currentPurchasedValues.PurchaseLimitVariations.IsNullOrEmpty())
                            {
                                // Each variation entry is attached to the rule whose ProductId
                                // equals that variation's id; entries without a matching rule are
                                // ignored.
                                foreach (var variationPurchaseLimit in currentPurchasedValues.PurchaseLimitVariations)
                                {
                                    var purchaseLimit = existingProductPurchaseLimits?.FirstOrDefault(v => v.ProductId == variationPurchaseLimit.ProductId);
                                    purchaseLimit = purchaseLimit ?? null;

                                    // When no rule matches, the record is dropped without error.
                                    if (purchaseLimit != null)
                                    {
                                        existingProductPurchaseLimits.Remove(purchaseLimit);
                                        purchaseLimit.CurrentPurchasedValues = variationPurchaseLimit;
                                        existingProductPurchaseLimits.Add(purchaseLimit);
                                    }
                                }
                            }
                            // If there are no variation limits, apply product limit
                            else if (currentPurchasedValues.PurchaseLimit != null)
                            {
                                // Without variation entries, the product-level totals go to the
                                // rule keyed by the record's own ProductId, which may be the
                                // product or one of its variations.
                                var purchaseLimit = existingProductPurchaseLimits?.FirstOrDefault(v => v.ProductId == currentPurchasedValues.ProductId);
                                purchaseLimit = purchaseLimit ?? null;

                                if (purchaseLimit != null)
                                {
                                    existingProductPurchaseLimits.Remove(purchaseLimit);
                                    purchaseLimit.CurrentPurchasedValues = currentPurchasedValues;
                                    existingProductPurchaseLimits.Add(purchaseLimit);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the distinct product ids of effective must-sell items that are unrestricted or
        /// tied to this user by id or price tag. It does not apply priority or precedence, so every
        /// matching item contributes. A null repository result gives an empty list.
        /// </summary>
        public IList<int> GetMustSellProductIds(Supplier supplier, WpUser user)
        {
            var tradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier);

            if (tradeAgreements == null)
            {
                return new List<int>();
            }

            IList<string> priceTags = GetPriceTagsForThisUser(user);
            // Items with no ProductId are skipped, so tag-level must-sell rules add nothing to
            // this list.
            return tradeAgreements
                .SelectMany(x => x.Items)
                .Where(item => 
                    IsTradeAgreementDateEffective(item) 
                    && item.IsMustSell
                    && ((item.UserId != null 
                    && item.UserId.Value == user.Id) || item.UserId == null)
                    && ((item.PriceTag != null 
                    && !priceTags.IsNullOrEmpty() 
                    && priceTags.Contains(item.PriceTag.ToLower())) || item.PriceTag == null)
                    && item.ProductId != null)
                .Select(x => x.ProductId.Value)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// True only when the variation is the product's base variation and the product has at
        /// least one mixed-group pricing; bundles and composites always return false.
        /// </summary>
        public bool IsVariationPartOfMixedGroup(WpProduct product, int variationId)
        {
            if (product == null) return false;

            var isVariationBaseVariation = IsVariationBaseVariation(product, variationId);
            var tradeAgreementPricings = product.TradeAgreementPricings;

            // The mixed-group check ignores which tag or variation the pricing belongs to; any
            // mixed-group pricing on the product is enough.
            return tradeAgreementPricings != null && tradeAgreementPricings.Any(i => i.IsMixedGroup) && isVariationBaseVariation;
        }

        /// <summary>
        /// Returns how much has already been bought under the applicable limit: the variation's
        /// rule first, then the product-level rule, then 0. Products without purchase limits return
        /// 0.
        /// </summary>
        public decimal GetCurrentPurchasedValue(WpProduct product, int variationId)
        {
            if (product != null && product.HasPurchaseLimits)
            {
                // A rule with no attached purchased values falls through to the product-level rule
                // before defaulting to 0.
                var purchasedValue = product.PurchaseLimits.FirstOrDefault(i => i.ProductId == variationId)?.CurrentPurchasedValues?.PurchaseLimit?.CurrentPurchasedValue ?? product.PurchaseLimits.FirstOrDefault(i => i.ProductId == product.Id)?.CurrentPurchasedValues?.PurchaseLimit?.CurrentPurchasedValue ?? 0;
                return purchasedValue;
            }
            return decimal.Zero;
        }

        /// <summary>
        /// Adds this line item's contribution, measured in the rule's mode, to the amount already
        /// purchased and reports whether the result strictly exceeds the limit. For example, a
        /// quantity limit of 100 with 95 purchased is exceeded by 6 more but not by 5, since 100 is
        /// not greater than 100. A null rule is never exceeded.
        /// </summary>
        public bool IsExceedPurchaseLimitRule(decimal currentPurchasedValue, PersonalizedProduct appliedPurchaseLimitRule, ILineItemViewModel itemViewModel, IList<ILineItemViewModel> allCompositeComponentItems = null)
        {
            if (appliedPurchaseLimitRule is null)
            {
                return false;
            }

            var selectedVariation = itemViewModel.Product;

            var purchasedValue = currentPurchasedValue;

            if (appliedPurchaseLimitRule == null) return false;

            // An unrecognised mode adds nothing, so only the amount already purchased is compared
            // with the limit.
            switch (appliedPurchaseLimitRule.PurchaseLimitValueMode)
            {
                case "quantity":
                    // The quantity mode adds the line quantity as it is, with no conversion
                    // between variations.
                    purchasedValue = purchasedValue + itemViewModel.Quantity;
                    break;
                case "volume":
                    // A bundle counts each component's volume times its minimum quantity, and that
                    // sum is multiplied by the line quantity. For example, two components of 0.5
                    // and 1.0 with minimums 2 and 1 give 2.0 per bundle, so a line quantity of 3
                    // adds 6.
                    if (selectedVariation.IsBundle)
                    {
                        // Get all volume sum. [volume x minimum quantity] X quantity of the line item
                        purchasedValue = purchasedValue + selectedVariation.BundleProductDetails.BundleProducts.Sum(i => (i.Product.AllowedVariation?.Volume ?? decimal.Zero) * (i.MinimumQuantity ?? 0)) * itemViewModel.Quantity;
                    }
                    else if (selectedVariation.IsComposite && !allCompositeComponentItems.IsNullOrEmpty())
                    {
                        // Get all volume sum. [volume x minimum quantity] X quantity of the line item
                        purchasedValue = purchasedValue + allCompositeComponentItems.Sum(s => (s.SelectedVariation?.Volume ?? decimal.Zero) * s.Quantity) * itemViewModel.Quantity;
                    }
                    else
                    {
                        // A composite whose components were not passed in falls back to the
                        // selected variation's own volume.
                        purchasedValue = purchasedValue + (itemViewModel.SelectedVariation.Volume * itemViewModel.Quantity);
                    }
                    break;
                case "weight":
                    if (selectedVariation.IsBundle)
                    {
                        // Get all weight sum. [weight x minimum quantity] X quantity of the line item
                        purchasedValue = purchasedValue + selectedVariation.BundleProductDetails.BundleProducts.Sum(i => (i.Product.AllowedVariation?.Weight.GetValueOrDefault() ?? decimal.Zero) * (i.MinimumQuantity ?? 0)) * itemViewModel.Quantity;
                    }
                    else if (selectedVariation.IsComposite && !allCompositeComponentItems.IsNullOrEmpty())
                    {
                        // Get all weight sum. [weight x quantity of component product] X quantity of the line item
                        purchasedValue = purchasedValue + allCompositeComponentItems.Sum(s => (s.SelectedVariation?.Weight ?? decimal.Zero) * s.Quantity) * itemViewModel.Quantity;
                    }
                    else
                    {
                        purchasedValue = purchasedValue + (itemViewModel.SelectedVariation.Weight.GetValueOrDefault() * itemViewModel.Quantity);
                    }
                    break;
                case "price":
                    // The price mode uses the line item's regular price, not any discounted or
                    // trade agreement price.
                    purchasedValue = purchasedValue + (itemViewModel.ProductRegularPrice * itemViewModel.Quantity);
                    break;
            }

            // The comparison is strict, so reaching the limit exactly is allowed.
            return purchasedValue > appliedPurchaseLimitRule.PurchaseLimitValue;
        }

        /// <summary>
        /// Returns Default when the product has no limits or the limit is not exceeded. When it is
        /// exceeded, the user is asked to request approval: accepting returns PendingApproval and
        /// sets IsPurchaseLimitApprovalNeeded, declining returns RequestRejected and clears that
        /// flag.
        /// </summary>
        public async Task<LineItemStatus> CheckAndHandleItemPurchaseStatusAsync(decimal currentPurchasedValue, ILineItemViewModel itemViewModel, IList<ILineItemViewModel> allCompositeComponentItems = null)
        {
            var product = itemViewModel.Product;
            if (product.HasPurchaseLimits)
            {
                // A missing selected variation resolves as id 0, which normally falls back to the
                // product-level rule.
                PersonalizedProduct appliedPurchaseLimitRule = GetAppliedPurchaseLimitRule(product, itemViewModel.SelectedVariation?.Id ?? 0);
                if (IsExceedPurchaseLimitRule(currentPurchasedValue, appliedPurchaseLimitRule, itemViewModel, allCompositeComponentItems))
                {
                    // The units and currency symbol only affect how the limit is shown in the
                    // prompt, not the check itself.
                    var dimensionUnit = _settings.SiteMeta.Store.Meta.DimensionUnit;
                    var weightUnit = _settings.SiteMeta.Store.Meta.WeightUnit;
                    var currencySymbol = _settings.CurrencySymbol;

                    // In quantity mode, the first attribute option of the selected variation
                    // serves as the unit label.
                    var purchaseLimitValue = GetConditionValueUnitString(
                        appliedPurchaseLimitRule.PurchaseLimitValue, appliedPurchaseLimitRule.PurchaseLimitValueMode, itemViewModel
                            .SelectedVariation.Attributes.FirstOrDefault()?.Option,
                        dimensionUnit, weightUnit, currencySymbol);


                    // The formatted limit fills the placeholder in the localized approval message.
                    var message = string.Format(AppResource.RequestPurchaseLimitApproval, purchaseLimitValue);

                    // The dialog title joins two resources with a space, and the confirm button
                    // reuses the request text.
                    var confirmed = await _dialog.ConfirmAsync(message, AppResource.PurchaseLimit + " " +
                                                                        AppResource.Request, AppResource.Request);

                    itemViewModel.IsPurchaseLimitApprovalNeeded = confirmed;
                    // The flag is written on both outcomes, so declining clears an earlier
                    // approval request.
                    return confirmed ? LineItemStatus.PendingApproval : LineItemStatus.RequestRejected;
                }
            }
            // Reached both when no limits exist and when the limit is not exceeded.
            return LineItemStatus.Default;
        }

        /// <summary>
        /// Since this purchase will be the most likely to be needing validations,
        /// and if the line item has been persisted already (since when this is called,
        /// typically when opening the document rather than adding the product) then
        /// we should honor the persisted line item status !
        /// </summary>
        /// <param name="currentPurchasedValue"></param>
        /// <param name="itemViewModel"></param>
        /// <param name="originalLineItemStatus"></param>
        /// <returns></returns>
        public LineItemStatus GetPurchaseStatusForLineItem(decimal currentPurchasedValue, ILineItemViewModel itemViewModel, LineItemStatus originalLineItemStatus)
            {
            var product = itemViewModel.Product;
            // This overload never prompts and never changes the view model; composite components
            // are not passed, so a composite is measured by the selected variation's own volume or
            // weight.
            var appliedPurchaseLimitRule = GetAppliedPurchaseLimitRule(product, itemViewModel.SelectedVariation?.Id ?? 0);

            // Without an applicable rule the persisted status is returned unchanged.
            if (appliedPurchaseLimitRule != null)
            {
                if (IsExceedPurchaseLimitRule(currentPurchasedValue, appliedPurchaseLimitRule, itemViewModel))
                {
                    // Exceeding the limit always yields PendingApproval, which replaces whatever
                    // status was persisted.
                    return LineItemStatus.PendingApproval;
                }
            }

            return originalLineItemStatus;
        }

        /// <summary>
        /// Since this purchase will be the most likely to be needing validations,
        /// and if the line item has been persisted already (since when this is called,
        /// typically when opening the document rather than adding the product) then
        /// we should honor the persisted line item status !
        /// </summary>
        /// <param name="currentPurchasedValue"></param>
        /// <param name="quantity"></param>
        /// <param name="weight"></param>
        /// <param name="volume"></param>
        /// <param name="productRegularPriceBeforeDiscount"></param>
        /// <param name="purchaseLimitRule"></param>
        /// <param name="originalLineItemStatus"></param>
        /// <returns></returns>
        public LineItemStatus GetPurchaseStatusForLineItem(decimal currentPurchasedValue, decimal quantity, decimal weight, decimal volume, decimal productRegularPriceBeforeDiscount, PersonalizedProduct purchaseLimitRule, LineItemStatus originalLineItemStatus)
        {
            // Works from raw figures instead of a view model: weight and volume are per unit and
            // are multiplied by quantity. For example, 2.5 per unit times 4 adds 10. A null rule
            // returns the original status.
            if (purchaseLimitRule != null)
            {
                var purchasedValue = currentPurchasedValue;

                // Only quantity, volume, weight and price modes add anything; any other mode
                // compares the purchased value alone.
                switch (purchaseLimitRule.PurchaseLimitValueMode)
                {
                    case "quantity":
                        purchasedValue = purchasedValue + quantity;
                        break;
                    case "volume":
                        purchasedValue = purchasedValue + (volume * quantity);
                        break;
                    case "weight":
                        purchasedValue = purchasedValue + (weight * quantity);
                        break;
                    case "price":
                        purchasedValue = purchasedValue + (productRegularPriceBeforeDiscount * quantity);
                        break;
                }

                // The comparison is strict here as well, so a total equal to the limit keeps the
                // original status.
                if (purchasedValue > purchaseLimitRule.PurchaseLimitValue)
                {
                    return LineItemStatus.PendingApproval;
                }

            }
            return originalLineItemStatus;
        }

        /// <summary>
        /// Formats a condition or limit value with its unit for display. For example, quantity 1500
        /// with option "Box" gives "1,500 Box" under a culture that uses comma grouping. Volume
        /// appends the dimension unit and a cube sign, weight appends the weight unit, subtotal and
        /// price put the currency symbol first, and unknown modes give an empty string.
        /// </summary>
        public string GetConditionValueUnitString(decimal minimumConditionValue, string conditionMode,
                                                    string attributeOption, string dimensionUnit, string weightUnit, string currencySymbol)
        {
            // The N0 format uses the current culture's grouping and shows no decimals, so
            // fractional values are rounded for display.
            var value = minimumConditionValue.ToString("N0");
            switch (conditionMode)
            {
                case "quantity":
                    {
                        // Without an attribute option only the number is shown.
                        return string.IsNullOrEmpty(attributeOption) ?
                            value ?? string.Empty :
                            value + " " + attributeOption;
                    }
                case "volume":
                    {
                        // The unit and value are joined with no space, for example "12m³" when the
                        // dimension unit is "m".
                        return value + dimensionUnit + "³";
                    }
                case "weight":
                    {
                        return value + weightUnit;
                    }
                case "subtotal":
                    {
                        return currencySymbol + value;
                    }
                case "price":
                    {
                        return currencySymbol + value;
                    }
                default:
                    {
                        return string.Empty;
                    }
            }
        }

        /// <summary>
        /// Prefers the rule whose ProductId is the variation and falls back to the product-level
        /// rule; returns null when the product has no purchase limits. product must not be null.
        /// </summary>
        public PersonalizedProduct GetAppliedPurchaseLimitRule(WpProduct product, int variationId)
        {
            return product.HasPurchaseLimits
                    ? product.PurchaseLimits?.FirstOrDefault(i => i.ProductId == variationId) ??
                      product.PurchaseLimits?.FirstOrDefault(i => i.ProductId == product.Id)
                    : null;
        }

        /// <summary>
        /// Returns how many more units are needed to reach the minimum stock holding, using the
        /// variation's rule first and then the product-level rule. For example, a minimum of 10
        /// with 4 entered returns 6, and 12 entered returns 0. Returns 0 when no rule applies.
        /// </summary>
        public decimal GetMinimumStockHoldingQuantity(WpProduct product, int variationId, decimal enteredStockQuantity)
        {
            var purchaseLimitRule = product.HasMinimumStockHolding
                ? product.MinimumStockHolding?.FirstOrDefault(i => i.ProductId == variationId) ??
                  product.MinimumStockHolding?.FirstOrDefault(i => i.ProductId == product.Id)
                : null;

            if (purchaseLimitRule != null)
            {
                // The difference is floored at zero, so overstock never yields a negative
                // quantity.
                var quantity = purchaseLimitRule.MinimumStockHoldingValue - enteredStockQuantity;
                return quantity >= decimal.Zero ? quantity : decimal.Zero;
            }
            return decimal.Zero;
        }

        /// <summary>
        /// An item is effective from its start date inclusive to its end date exclusive, both
        /// compared with the device's current local time; a missing bound is open-ended. For
        /// example, an item ending at midnight stops applying exactly at midnight.
        /// </summary>
        private bool IsTradeAgreementDateEffective(PersonalizedProduct tradeAgreementPriceItem)
        {
            var now = DateTime.Now;
            // Because this reads the device clock, the same item can switch between effective and
            // not effective from one call to the next.
            if (tradeAgreementPriceItem.StartDate != null)
            {
                var start = tradeAgreementPriceItem.StartDate.Value.ToLocalTime();
                if (now < start) return false;
            }

            if (tradeAgreementPriceItem.EndDate != null)
            {
                var end = tradeAgreementPriceItem.EndDate.Value.ToLocalTime();
                // The end bound is exclusive, so an item is no longer effective at the exact end
                // instant.
                if (now >= end) return false;
            }

            return true;
        }

        /// <summary>
        /// A non-null agreement user id must equal the current user's id; a null one matches only
        /// when isNullTradeAgeementUserIdRequired is true.
        /// </summary>
        private bool IsUserIdMatched(int? tradeAgreementUserId, int currentUserId, bool isNullTradeAgeementUserIdRequired = false)
        {
            if (tradeAgreementUserId == null)
            {
                if (isNullTradeAgeementUserIdRequired) return true;
                return false;
            }
            var userId = tradeAgreementUserId.Value;
            return IsBothIntegerMatched(userId, currentUserId);
        }

        /// <summary>
        /// Matches the agreement tag against the user's tags after lowercasing it. A null tag
        /// matches only when isNullPriceTagRequired is true, and an empty tag or empty tag list
        /// otherwise never matches.
        /// </summary>
        private bool IsPriceTagMatched(IList<string> priceTags, string priceTag, bool isNullPriceTagRequired = false)
        {
            if (priceTags.IsNullOrEmpty() || string.IsNullOrEmpty(priceTag))
            {
                // An empty but non-null tag fails here even when the flag is set, because only
                // null counts.
                if (isNullPriceTagRequired && priceTag == null) return true;
                return false;
            }

            var lowerCasePriceTag = priceTag.ToLower();
            return IsOneOfTheStringMatched(priceTags, lowerCasePriceTag);
        }

        private bool IsBothIntegerMatched(int value1, int value2)
        {
            return value1 == value2;
        }

        private bool IsOneOfTheStringMatched(IList<string> string1, string string2)
        {
            return string1.Contains(string2);
        }

        /// <summary>
        /// A variation is the base variation when it is the first visible variation with a
        /// conversion rate of exactly 1.
        /// </summary>
        private bool IsVariationBaseVariation(WpProduct product, int variationId)
        {
            // Bundles and composites are never treated as having a base variation, which keeps
            // them out of mixed-group pricing.
            if (product.IsBundleOrComposite)
            {
                return false;
            }
            // When no variation qualifies, the id falls back to 0, and the given id is compared
            // against that.
            var baseVariationId = product.Variations?.FirstOrDefault(v => v.IsVisible && v.ConversionRate == decimal.One)?.Id;
            return baseVariationId.GetValueOrDefault() == variationId;
        }

        /// <summary>
        /// Builds the user's price tags for matching, starting with an empty entry and then adding
        /// the user's tags, all lowercased. A null user or a user without tags gives just that
        /// first entry.
        /// </summary>
        private IList<string> GetPriceTagsForThisUser(WpUser user)
        {
            // Seeding the list means it is never empty, so the non-empty checks on price tags
            // elsewhere always pass.
            var priceTags = new List<string>() { string.Empty };
            if (user?.PriceTags?.Any() == true)
            {
                priceTags.AddRange(user.PriceTags);
            }
            // Lowercasing here pairs with the ToLower calls on agreement tags, which makes
            // matching case-insensitive; null entries stay null.
            return priceTags.Select(priceTag => priceTag?.ToLower()).ToList();
        }

        /// <summary>
        /// Returns the ids of the product's tags, or an empty list for a null product or one
        /// without tags.
        /// </summary>
        private IList<int> GetTagIdsForThisProduct(WpProduct product)
        {
            var productTags = new List<int>();
            if (product?.Tags?.Any() == true)
            {
                productTags.AddRange(product.Tags.Select(t => t.Id));
            }
            return productTags.ToList();
        }

        /// <summary>
        /// Builds a validation model from the catalog's incoterm selection bar and cart name and
        /// type, and stores it in the session. When incoterms are disabled it returns null and
        /// leaves the session unchanged.
        /// </summary>
        public TradeAgreementValidationModel GetTradeAgreementValidationModel(PellaDexCatalogViewModel pellaDexCatalogViewModel)
        {
            var tradeAgreementValidationModel = new TradeAgreementValidationModel();

            // Both the incoterm capture and the returned value depend on this flag.
            var isIncotermEnabled = _settings.CloudSettings.Site?.Incoterm?.IsEnabled == true;

            if (isIncotermEnabled)
            {
                var selectedIncotermType = pellaDexCatalogViewModel.IncotermSelectionBarViewModel.SelectedIncotermType;
                var selectedIncotermFrom = pellaDexCatalogViewModel.IncotermSelectionBarViewModel.SelectedIncotermFrom;
                var selectedIncotermTo = pellaDexCatalogViewModel.IncotermSelectionBarViewModel.SelectedIncotermTo;

                var incotermModel = new IncotermModel() { IncotermType = selectedIncotermType, IncotermFrom = selectedIncotermFrom, IncotermTo = selectedIncotermTo };

                tradeAgreementValidationModel.SelectedIncoterm = incotermModel;
            }

            // The cart fields are filled either way, but the model is discarded when incoterms are
            // disabled.
            tradeAgreementValidationModel.CartName = pellaDexCatalogViewModel.CartName;
            tradeAgreementValidationModel.CartDocumentType = pellaDexCatalogViewModel.CartDocumentType;

            // SetTradeAgreementValidationModel checks the same flag, so storing happens only when
            // a model is actually returned.
            var result = isIncotermEnabled ? tradeAgreementValidationModel : null;
            SetTradeAgreementValidationModel(result);
            return result;
        }

        /// <summary>
        /// Replaces the document-level incoterm on the session's validation model, creating one
        /// when the session has none, and writes it back. It does nothing when incoterms are
        /// disabled.
        /// </summary>
        public void UpsertTradeAgreementIncotermValidation(
            string selectedIncotermType,
            string selectedIncotermFrom,
            string selectedIncotermTo)
        {
            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled != true)
            {
                return;
            }

            // An existing session model is modified in place, so its cart fields survive while
            // only the incoterm changes.
            var tradeAgreementValidationModel = _session.TradeAgreementValidationModel ?? new TradeAgreementValidationModel();

            var incotermModel = new IncotermModel() { IncotermType = selectedIncotermType, IncotermFrom = selectedIncotermFrom, IncotermTo = selectedIncotermTo };

            tradeAgreementValidationModel.SelectedIncoterm = incotermModel;

            SetTradeAgreementValidationModel(tradeAgreementValidationModel);
        }

        /// <summary>
        /// Writes the line item's own incoterm selection and the cart's name and type into its
        /// validation model. The document-level incoterm is always refreshed from the session.
        /// </summary>
        public void UpsertTradeAgreementIncotermValidationForLineItem(
            CartLineItem cartLineItem,
            string cartName,
            string cartDocumentType,
            string selectedIncotermType,
            string selectedIncotermFrom,
            string selectedIncotermTo)
        {
            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled != true)
            {
                return;
            }

            // Incoterm details go first, so a missing model is created there and the cart name
            // step then updates it rather than building a second one.
            cartLineItem.TradeAgreementValidationModel = AnnotateTradeAgreementIncotermValidationDetail(cartLineItem.TradeAgreementValidationModel, selectedIncotermType, selectedIncotermFrom, selectedIncotermTo, true);
            cartLineItem.TradeAgreementValidationModel = AnnotateTradeAgreementCartNameValidationDetail(cartLineItem.TradeAgreementValidationModel, cartName, cartDocumentType);
        }

        /// <summary>
        /// Reads the incoterm names from the line item's own selections; a missing selection
        /// becomes an empty string, which counts as no incoterm.
        /// </summary>
        public void UpsertTradeAgreementIncotermValidationForLineItem(
            CartLineItem cartLineItem,
            string cartName,
            string cartDocumentType)
        {
            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled != true)
            {
                return;
            }
            // When all three names are empty, the line item is marked as having no incoterm of its
            // own.
            var selectedIncotermType = cartLineItem.SelectedIncotermType?.Name ?? string.Empty;
            var selectedIncotermFrom = cartLineItem.SelectedIncotermFrom?.Name ?? string.Empty;
            var selectedIncotermTo = cartLineItem.SelectedIncotermTo?.Name ?? string.Empty;

            cartLineItem.TradeAgreementValidationModel = AnnotateTradeAgreementIncotermValidationDetail(cartLineItem.TradeAgreementValidationModel, selectedIncotermType, selectedIncotermFrom, selectedIncotermTo, true);
            cartLineItem.TradeAgreementValidationModel = AnnotateTradeAgreementCartNameValidationDetail(cartLineItem.TradeAgreementValidationModel, cartName, cartDocumentType);
        }

        /// <summary>
        /// Same steps as the CartLineItem overload, applied to a cart item view model.
        /// </summary>
        public void UpsertTradeAgreementIncotermValidationForLineItem(
            CartItemViewModel cartItemViewModel,
            string cartName,
            string cartDocumentType)
        {
            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled != true)
            {
                return;
            }
            var selectedIncotermType = cartItemViewModel.SelectedIncotermType?.Name ?? string.Empty;
            var selectedIncotermFrom = cartItemViewModel.SelectedIncotermFrom?.Name ?? string.Empty;
            var selectedIncotermTo = cartItemViewModel.SelectedIncotermTo?.Name ?? string.Empty;

            cartItemViewModel.TradeAgreementValidationModel = AnnotateTradeAgreementIncotermValidationDetail(cartItemViewModel.TradeAgreementValidationModel, selectedIncotermType, selectedIncotermFrom, selectedIncotermTo, true);
            cartItemViewModel.TradeAgreementValidationModel = AnnotateTradeAgreementCartNameValidationDetail(cartItemViewModel.TradeAgreementValidationModel, cartName, cartDocumentType);
        }

        /// <summary>
        /// Updates or creates a validation model with incoterm details. For a line item it records
        /// whether the item has its own incoterm and which one, while SelectedIncoterm is always
        /// copied from the session. Otherwise SelectedIncoterm takes the given incoterm, or the
        /// session's when none is given.
        /// </summary>
        private TradeAgreementValidationModel AnnotateTradeAgreementIncotermValidationDetail(
            TradeAgreementValidationModel tradeAgreementValidationModel,
            string selectedIncotermType,
            string selectedIncotermFrom,
            string selectedIncotermTo,
            bool isForLineItem = false)
        {
            var sessionTradeModel = _session.TradeAgreementValidationModel;
            // Any one non-empty part is enough to count as an incoterm; for example, only a type
            // of "FOB" builds a model whose from and to are empty.
            var hasIncoterm = !string.IsNullOrEmpty(selectedIncotermType) || !string.IsNullOrEmpty(selectedIncotermFrom) || !string.IsNullOrEmpty(selectedIncotermTo);
            var incotermModel = hasIncoterm ? new IncotermModel()
            {
                IncotermType = selectedIncotermType,
                IncotermFrom = selectedIncotermFrom,
                IncotermTo = selectedIncotermTo
            } : null;

            // A null model is replaced by a new one filled by the same rules, and that new one is
            // returned instead.
            if (tradeAgreementValidationModel == null)
            {
                var tam = new TradeAgreementValidationModel();
                if (isForLineItem)
                {
                    tam.IsFromLineItem = hasIncoterm;
                    tam.SelectedIncotermFromLineItem = incotermModel;
                }
                // The conditional binds looser than the null-coalescing, so for line items the
                // session incoterm is used even when a line item incoterm was given.
                tam.SelectedIncoterm = isForLineItem ? sessionTradeModel?.SelectedIncoterm : incotermModel ?? sessionTradeModel?.SelectedIncoterm;
                return tam;
            }

            // A line item without its own incoterm gets IsFromLineItem false and a null line item
            // incoterm, which clears any earlier one.
            if (isForLineItem)
            {
                tradeAgreementValidationModel.IsFromLineItem = hasIncoterm;
                tradeAgreementValidationModel.SelectedIncotermFromLineItem = incotermModel;
            }

            tradeAgreementValidationModel.SelectedIncoterm = isForLineItem ? sessionTradeModel?.SelectedIncoterm : incotermModel ?? sessionTradeModel?.SelectedIncoterm;

            return tradeAgreementValidationModel;
        }

        /// <summary>
        /// Sets the cart name and document type on the model, creating one if needed. When the
        /// document type is empty the model is returned untouched, which can be null.
        /// </summary>
        private TradeAgreementValidationModel AnnotateTradeAgreementCartNameValidationDetail(
            TradeAgreementValidationModel tradeAgreementValidationModel,
            string cartName,
            string cartDocumentType)
        {
            // The cart name alone is not enough; without a document type neither field is written.
            if (string.IsNullOrEmpty(cartDocumentType)) return tradeAgreementValidationModel;
            if (tradeAgreementValidationModel == null)
            {
                var tvm = new TradeAgreementValidationModel
                {
                    CartName = cartName,
                    CartDocumentType = cartDocumentType
                };
                return tvm;
            }

            tradeAgreementValidationModel.CartName = cartName;
            tradeAgreementValidationModel.CartDocumentType = cartDocumentType;

            return tradeAgreementValidationModel;
        }

        /// <summary>
        /// Copies the address's default incoterm type, origin and destination into the selection
        /// bar, replacing the current selection even when the defaults are null.
        /// </summary>
        public void AnnotateIncotermSelectionBarFromAddress(
            IncotermSelectionBarViewModel incotermSelectionBar,
            WpAddress address)
        {
            incotermSelectionBar.SelectedIncotermType = address.DefaultIncotermType;
            incotermSelectionBar.SelectedIncotermFrom = address.DefaultIncotermFrom;
            incotermSelectionBar.SelectedIncotermTo = address.DefaultIncotermTo;
        }

        /// <summary>
        /// Produces the validation model for a line item from the document-level incoterm, or the
        /// cart session's incoterm when none is given, plus the cart name and type. Returns null
        /// when incoterms are disabled.
        /// </summary>
        public TradeAgreementValidationModel GetDefaultTradeAgreementValidationIncoterm(
            CartViewModel cartViewModel,
            CartLineItem cartLineItem,
            IncotermModel documentLevelIncoterm = null)
        {
            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled != true)
            {
                return null;
            }

            // This reads the session exposed by the cart view model rather than the injected
            // session service.
            var incotermModel = documentLevelIncoterm ?? cartViewModel.Session.TradeAgreementValidationModel?.SelectedIncoterm;

            var tradeAgreementValidationModel = cartLineItem.TradeAgreementValidationModel;

            // A new model is returned but not assigned to the line item, so callers must store it
            // themselves.
            if (tradeAgreementValidationModel == null)
            {
                return new TradeAgreementValidationModel
                {
                    SelectedIncoterm = incotermModel,
                    CartName = cartViewModel.CartName,
                    CartDocumentType = cartViewModel.CartDocumentType
                };
            }

            // The existing model is overwritten in place, including setting SelectedIncoterm to
            // null when neither source has one.
            tradeAgreementValidationModel.SelectedIncoterm = incotermModel;
            tradeAgreementValidationModel.CartName = cartViewModel.CartName;
            tradeAgreementValidationModel.CartDocumentType = cartViewModel.CartDocumentType;

            return tradeAgreementValidationModel;
        }

        /// <summary>
        /// Stores the model in the session only while incoterms are enabled; otherwise the session
        /// is left as it is.
        /// </summary>
        public void SetTradeAgreementValidationModel(
            TradeAgreementValidationModel tradeAgreementValidationModel)
        {
            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled != true)
            {
                return;
            }

            _session.SetTradeAgreementValidationModel(tradeAgreementValidationModel);
        }

        /// <summary>
        /// Reports only the site incoterm setting, with no document type check.
        /// </summary>
        public bool IsTradeAgreementValidationEnabled()
        {
            return _settings.CloudSettings.Site?.Incoterm?.IsEnabled == true;
        }

        /// <summary>
        /// A null model or document type falls back to the site setting alone.
        /// </summary>
        public bool IsTradeAgreementValidationEnabled(TradeAgreementValidationModel tradeAgreementValidationModel)
        {
            return IsIncotermEnabled(tradeAgreementValidationModel?.CartDocumentType);
        }

        /// <summary>
        /// A non-empty document type also has to be a sales order for validation to apply.
        /// </summary>
        public bool IsTradeAgreementValidationEnabled(string cartDocumentType)
        {
            return IsIncotermEnabled(cartDocumentType);
        }

        /// <summary>
        /// With no document type the site setting decides. With one, validation applies only when
        /// incoterms are enabled and the type contains "Sales Order", for example "Quote" gives
        /// false.
        /// </summary>
        private bool IsIncotermEnabled(string cartDocumentType = null)
        {
            var isIncotermEnabled = _settings.CloudSettings.Site?.Incoterm?.IsEnabled == true;

            if (string.IsNullOrEmpty(cartDocumentType))
            {
                return isIncotermEnabled;
            }

            // Contains is case-sensitive, so a type written in a different case does not count as
            // a sales order.
            var isSalesDocument = cartDocumentType != null && cartDocumentType.Contains("Sales Order");

            return isIncotermEnabled && isSalesDocument;
        }

        /// <summary>
        /// Decides whether a tier is allowed under the selected incoterm. Bypass always allows it.
        /// A tier passes when no incoterm is selected, and otherwise only when its IncotermType
        /// equals the selected type. For example, "FOB" selected allows an "FOB" tier but not one
        /// with no incoterm type.
        /// </summary>
        public bool IsTradeAgreementValidated(WpTradeAgreementPrice tradeAgreementPrice, TradeAgreementValidationModel tradeAgreementValidationModel, bool isTradeAgreementBypassed = false)
        {
            if (isTradeAgreementBypassed)
            {
                return true;
            }

            // With no model, validation depends on the site setting alone: tiers are allowed only
            // while incoterms are disabled.
            if (tradeAgreementValidationModel == null)
            {
                return !IsTradeAgreementValidationEnabled(tradeAgreementValidationModel);
            }

            if (_settings.CloudSettings.Site?.Incoterm?.IsEnabled == true)
            {
                // A line item's own incoterm overrides the document-level one.
                var incoterm = tradeAgreementValidationModel.SelectedIncotermFromLineItem ?? tradeAgreementValidationModel.SelectedIncoterm;

                if (incoterm == null)
                {
                    return true;
                }

                // An empty selected type is turned into null first, so it matches only tiers whose
                // IncotermType is null.
                if ((string.IsNullOrEmpty(incoterm.IncotermType) ? null : incoterm.IncotermType) != tradeAgreementPrice.IncotermType)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// When incoterm validation applies to the document type, keeps only the cart items that
        /// share the selected item's incoterm type. An item without its own type takes the selected
        /// item's validation model type. Otherwise the list is returned unchanged.
        /// </summary>
        public List<CartItemViewModel> GetCartItemViewModelFilteredByIncoterm(List<CartItemViewModel> cartItemViewModels, CartItemViewModel selectedCartItem, string cartDocumentType)
        {
            if (!IsTradeAgreementValidationEnabled(cartDocumentType))
            {
                return cartItemViewModels;
            }

            if (cartItemViewModels.IsNullOrEmpty()) 
            {
                return cartItemViewModels;
            }

            // This fallback type is shared by every comparison in the loop, so items without a
            // type of their own are treated as matching the selected item's document-level
            // incoterm.
            var incoterm = selectedCartItem.TradeAgreementValidationModel?.SelectedIncoterm?.IncotermType ?? null;

            var filteredItems = new List<CartItemViewModel>();

            foreach (var cartItem in cartItemViewModels)
            {
                // For example, with a fallback of "FOB", an item with no type counts as "FOB" and
                // is kept when the selected item is "FOB" or also has no type.
                var cartItemIncoterm = string.IsNullOrEmpty(cartItem.IncotermType) ? incoterm : cartItem.IncotermType;
                var selectedItemIncoterm = string.IsNullOrEmpty(selectedCartItem.IncotermType) ? incoterm : selectedCartItem.IncotermType;

                // The selected item is kept too when it appears in the list, since it always
                // matches itself.
                if (cartItemIncoterm == selectedItemIncoterm)
                {
                    filteredItems.Add(cartItem);
                }
            }

            return filteredItems;
        }

        
    }
}
