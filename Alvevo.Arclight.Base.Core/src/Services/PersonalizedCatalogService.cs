/*
 * Rewrites a product's prices for one supplier and signed-in user, and decides which products and
 * categories that user may see. UpdateProductPriceFromPriceBook first sets quantity-one prices on
 * the product itself. It then prices each variation from trade agreement pricing, or, when none
 * applies, from price books. Last, it recurses into bundle and composite child products. Price
 * book items and visibility rules go through the same filtering: they must match the user's price
 * tags or user id, and only the group with the lowest precedence value is kept. Category filtering
 * hides categories with matching hidden rules, and it decides category -1 through must-sell trade
 * agreement items.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Repositories;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Holds no per-call state; every pricing method mutates the passed product and its variations
    /// in place, so calling it again on an already priced product starts from the prices the last
    /// call left.
    /// </summary>
    public class PersonalizedCatalogService : IPersonalizedCatalogService
    {

        private readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
        private readonly ITradeAgreementService _tradeAgreementService;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITradeAgreementV2Service _tradeAgreementV2Service;
        public PersonalizedCatalogService(
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            ITradeAgreementService tradeAgreementService,
            ISettingsService settings, ITradeAgreementV2Service tradeAgreementV2Service)
        {
            _personalizedCatalogRepository = personalizedCatalogRepository;
            _tradeAgreementService = tradeAgreementService;
            // The session is taken from the MvvmCross IoC container rather than the constructor,
            // so ISessionService must be registered before this service is built.
            _session = MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>();
            _settings = settings;
            _tradeAgreementV2Service = tradeAgreementV2Service;
        }

        public void UpdateProductPriceFromPriceBook(Supplier supplier, WpProduct product, WpUser user, TradeAgreementValidationModel tradeAgreementValidationModel = null, IList<ProductTradeAgreement> allProductTradeAgreements = null)
        {
            // A null child product from a bundle or composite also ends here, which is what lets
            // the recursive calls below pass bundleProduct?.Product unchecked.
            if (supplier == null || product == null || user == null)
            {
                return;
            }

            // Product-level prices come only from price books keyed by the product id; trade
            // agreements are applied per variation in the next call.
            UpdateProductLevelPrice(supplier, product, user);
            UpdateVariationLevelPrice(supplier, product, user, tradeAgreementValidationModel,
                allProductTradeAgreements);

            if (product.BundleProductDetails?.BundleProducts != null)
            {
                foreach (var bundleProduct in product.BundleProductDetails.BundleProducts)
                {
                    UpdateProductPriceFromPriceBook(supplier, bundleProduct?.Product, user, tradeAgreementValidationModel);
                    UpdateProductPriceFromPriceBook(supplier, bundleProduct?.Product, user, tradeAgreementValidationModel,
                        allProductTradeAgreements);
                }
            }

            if (product.CompositeProductDetails?.CompositeComponents != null)
            {
                foreach (var compositeComponent in product.CompositeProductDetails.CompositeComponents)
                {
                    // Components without a product list are skipped rather than ending the whole
                    // composite walk.
                    if (compositeComponent?.Products == null) continue;
                    
                    foreach (var wpProduct in compositeComponent.Products)
                    {
                        UpdateProductPriceFromPriceBook(supplier, wpProduct, user, tradeAgreementValidationModel);
                        UpdateProductPriceFromPriceBook(supplier, wpProduct, user, tradeAgreementValidationModel,
                            allProductTradeAgreements);
                    }
                }
            }
        }

        private void UpdateVariationLevelPrice(Supplier supplier, WpProduct product, WpUser user,
            TradeAgreementValidationModel tradeAgreementValidationModel, IList<ProductTradeAgreement> allProductTradeAgreements = null)
        {
            // Simple products skip this method, so their trade agreement pricings and PriceBooks
            // are left as they were.
            if (product.IsVariable && product.Variations != null)
            {
                // Both lists gather results across all variations and are only written back to the
                // product after the loop.
                List<WpProductPriceBook> productPriceBook = new List<WpProductPriceBook>();
                List<PersonalizedProduct> productTradeAgreements = new List<PersonalizedProduct>();

                foreach (var variation in product.Variations)
                {
                    // allProductTradeAgreements may be null here; the lookup is left to the trade
                    // agreement service.
                    var tradeAgreementPricingList = _tradeAgreementService.GetTradeAgreementPricingsBasedOnVariationAndUser(
                        supplier, variation, product, user, allProductTradeAgreements);
                    
                    if (tradeAgreementPricingList.Any())
                    {
                        productTradeAgreements.AddRange(tradeAgreementPricingList);
                    }

                    // The agreement price is asked for at quantity 1; a null result means no
                    // agreement price applies and the variation falls back to price books.
                    var tradeAgreementPriceBookItem =
                        _tradeAgreementService.GetDynamicTradeAgreementPrice(product, variation, 1,
                            tradeAgreementPricingList.ToList(), tradeAgreementValidationModel);

                    if (tradeAgreementPriceBookItem != null)
                    {
                        // The regular price before the first agreement price is kept as the
                        // pre-discount reference, and later runs never overwrite it.
                        if (variation.RegularPriceBeforeDiscount == null)
                        {
                            variation.RegularPriceBeforeDiscount = variation.RegularPrice;
                        }
                        variation.RegularPrice = tradeAgreementPriceBookItem.UnitPrice;
                        variation.SalePrice = tradeAgreementPriceBookItem.SaleUnitPrice;
                        variation.DateOnSaleFrom = tradeAgreementPriceBookItem.StartDate;
                        variation.DateOnSaleTo = tradeAgreementPriceBookItem.EndDate;
                    }
                    else
                    {
                        if (variation.RegularPriceBeforeDiscount == null)
                        {
                            variation.RegularPriceBeforeDiscount = variation.RegularPrice;
                        }
                        // Price book items are looked up by the variation id, so only items
                        // defined for this variation are considered, not those of the parent
                        // product.
                        var priceBookItems = GetPriceBooks(supplier, variation.Id, user);
                        var salePriceBook = GetSalePriceBook(priceBookItems);

                        if (!priceBookItems.IsNullOrEmpty())
                        {
                            // 2 is the threshold used for volume tiers when no quantity-1 price
                            // book exists; if one does, its own precedence replaces it.
                            int precedence = 2;

                            if (salePriceBook != null)
                            {
                                variation.RegularPrice = salePriceBook.UnitPrice;
                                variation.SalePrice = salePriceBook.SaleUnitPrice;
                                variation.DateOnSaleFrom = salePriceBook.StartDate;
                                variation.DateOnSaleTo = salePriceBook.EndDate;

                                precedence = salePriceBook.GetPrecedence();
                            }
                            else
                            {
                                var regularPriceBook = GetRegularPriceBook(priceBookItems);

                                if (regularPriceBook != null)
                                {
                                    variation.RegularPrice = regularPriceBook.UnitPrice;
                                    variation.SalePrice = null;

                                    precedence = regularPriceBook.GetPrecedence();
                                }
                            }

                            // The tier filter compares against the variation's effective price as
                            // just set above, so tiers must undercut the new base price, not the
                            // catalogue price.
                            var volumePriceBooks = GetVolumePriceBooks(priceBookItems, variation.EffectivePrice, precedence);

                            if (volumePriceBooks.Any())
                            {
                                // One table-rate price book is built per variation; its dates come
                                // from the lowest-quantity kept tier, because the filtered list is
                                // in ascending quantity order.
                                var pb = new WpProductPriceBook();
                                pb.VariationId = variation.Id;
                                pb.StartDate = volumePriceBooks.First().StartDate;
                                pb.EndDate = volumePriceBooks.First().EndDate;
                                // Tiers are stored from highest to lowest minimum quantity, with
                                // the quantity written as a string; for example kept tiers 5 and
                                // 20 become rows "20" then "5".
                                pb.TableRatePricings = volumePriceBooks
                                    .OrderByDescending(i => i.Quantity)
                                    .Select(i => new WpProductTableRatePricingItem
                                    {
                                        MinimumQuantityString = i.Quantity.ToString(),
                                        UnitPrice = i.UnitPrice,
                                        SaleUnitPrice = i.SaleUnitPrice
                                    }).ToList();

                                productPriceBook.Add(pb);
                            }
                        }
                    }
                }

                // Trade agreement pricing wins for the whole product: if any variation had
                // agreement pricings, PriceBooks is emptied even when other variations produced
                // volume tiers. If neither list has entries, PriceBooks is left untouched.
                if (productTradeAgreements.Any())
                {
                    product.TradeAgreementPricings = productTradeAgreements;
                    product.MixedGroupTags = _tradeAgreementService.GetAllMixedGroupTagsForProduct(product);
                    product.PriceBooks = new List<WpProductPriceBook>();
                }
                else if (productPriceBook.Any())
                {
                    product.PriceBooks = productPriceBook;
                }
            }
        }

        /// <summary>
        /// A quantity-1 sale book takes priority; failing that, a regular book sets the price and
        /// clears sale price and sale dates. With no matching book, the product keeps its current
        /// prices.
        /// </summary>
        private void UpdateProductLevelPrice(Supplier supplier, WpProduct product, WpUser user)
        {
            var priceBookItems = GetPriceBooks(supplier, product.Id, user);
            var salePriceBook = GetSalePriceBook(priceBookItems);

            if (salePriceBook != null)
            {
                product.RegularPrice = salePriceBook.UnitPrice;
                product.SalePrice = salePriceBook.SaleUnitPrice;
                product.DateOnSaleFrom = salePriceBook.StartDate;
                product.DateOnSaleTo = salePriceBook.EndDate;
            }
            else
            {
                var regularPriceBook = GetRegularPriceBook(priceBookItems);

                if (regularPriceBook != null)
                {
                    product.RegularPrice = regularPriceBook.UnitPrice;
                    product.SalePrice = null;
                    product.DateOnSaleFrom = null;
                    product.DateOnSaleTo = null;
                }
            }
        }

        /// <summary>
        /// Keeps only quantities above 1 and the cheapest effective price for each quantity. It
        /// then walks them in ascending quantity, and each tier is compared with the running price
        /// left by the last kept tier. Example with base 10 and threshold 2, all tiers at
        /// precedence 2: qty 5 at 9 is kept and the running price becomes 9; qty 10 at 9.5 is
        /// skipped; qty 20 at 8 is kept.
        /// </summary>
        private IList<WpPriceBookItem> GetVolumePriceBooks(IEnumerable<WpPriceBookItem> priceBookItems,
            decimal baseUnitPrice, int originalBaseUnitPricePrecedence)
        {
            var volumePriceBooks = priceBookItems
                .Where(i => i.Quantity > 1)
                .GroupBy(i => i.Quantity)
                .Select(g => g.OrderBy(i => i.EffectiveUnitPrice).First());

            // tier pricing can only decrease prices, unless the tier has a higher precedence
            List<WpPriceBookItem> result = new List<WpPriceBookItem>();
            var currentEffectivePrice = baseUnitPrice;

            foreach (var item in volumePriceBooks.OrderBy(i => i.Quantity))
            {
                int precedence = item.GetPrecedence();
                // A tier is dropped only when it is both not cheaper and not lower in precedence
                // value; a tier with a precedence value below the threshold is kept even at a
                // higher price, and it then raises the running price.
                if (item.EffectiveUnitPrice >= currentEffectivePrice
                    && (precedence >= originalBaseUnitPricePrecedence))
                    continue;

                result.Add(item);
                currentEffectivePrice = item.EffectiveUnitPrice;
            }

            return result;
        }

        /// <summary>
        /// Picks among quantity-1 items with a sale price: lowest precedence value first, then
        /// lowest sale price.
        /// </summary>
        private WpPriceBookItem GetSalePriceBook(IEnumerable<WpPriceBookItem> priceBookItems)
        {
            return priceBookItems
                .Where(i => i.Quantity == 1 && i.SaleUnitPrice != null)
                .OrderBy(i => i.GetPrecedence())
                .ThenBy(i => i.SaleUnitPrice)
                .FirstOrDefault();
        }

        /// <summary>
        /// Only reached when GetSalePriceBook found nothing, so every quantity-1 item here has no
        /// sale price; ties on precedence go to the lowest unit price.
        /// </summary>
        private WpPriceBookItem GetRegularPriceBook(IEnumerable<WpPriceBookItem> priceBookItems)
        {
            return priceBookItems
                .Where(i => i.Quantity == 1)
                .OrderBy(i => i.GetPrecedence())
                .ThenBy(i => i.UnitPrice)
                .FirstOrDefault();
        }

        /// <summary>
        /// Callers guard user against null before this runs, since user.Id is read inside the
        /// filter.
        /// </summary>
        private IEnumerable<WpPriceBookItem> GetPriceBooks(Supplier supplier, int productId, WpUser user)
        {
            var priceTags = GetPriceTagsForThisUser(user);
            // An item applies when its tag is null or in the user's lowercased tags, and its user
            // id is null or the user's. A null repository result leads to an empty list.
            var priceBookItems = _personalizedCatalogRepository
                .GetPriceBookItems(supplier, productId)?
                .Where(i => (i.PriceTag == null || priceTags.Contains(i.PriceTag.ToLower()))
                            && (i.UserId == null || i.UserId == user.Id))
                .ToList();

            priceBookItems = priceBookItems?.Where(IsValidNow).ToList();

            // Only the group with the lowest precedence value survives; for items with precedence
            // 1 and 3, only the precedence-1 items are returned, and all later selection works
            // within that group.
            return priceBookItems?.GroupBy(i => i.GetPrecedence())?.OrderBy(g => g.Key)?.FirstOrDefault()?.ToList()
                    ?? new List<WpPriceBookItem>();
        }

        public IList<string> GetPriceTagsForThisUser(WpUser user)
        {
            // The empty string is always in the list, so items or rules tagged with an empty
            // string match every user, including one with no tags.
            var result = new List<string> { string.Empty };
            if (user?.PriceTags?.Any() == true)
            {
                result.AddRange(user.PriceTags);
            }

            // Tags are lowercased to match the ToLower calls on item tags; a null tag in the
            // user's list stays null.
            return result.Select(priceTag => priceTag?.ToLower()).ToList();
        }

        public IList<int> GetTagIdsForThisProduct(WpProduct product)
        {
            var result = new List<int>();

            if (product != null && product.Tags != null)
            {
                result = product.Tags.Select(x => x.Id).ToList();
            }

            return result;
        }


        /// <summary>
        /// Uses the local clock with the stored dates as they are: the start is inclusive, the end
        /// exclusive, and a null bound is open.
        /// </summary>
        private bool IsValidNow(WpPriceBookItem priceBookItem)
        {
            var now = DateTime.Now;

            if (priceBookItem.StartDate != null && now < priceBookItem.StartDate)
                return false;

            if (priceBookItem.EndDate != null && now >= priceBookItem.EndDate)
                return false;

            return true;
        }

        /// <summary>
        /// Null supplier or product hides the product and a null user shows it. With no matching
        /// rules it is shown; otherwise one hidden rule in the winning precedence group hides it.
        /// </summary>
        public bool IsProductVisibleToUser(Supplier supplier, WpProduct product, WpUser user)
        {
            if (supplier == null || product == null)
            {
                return false;
            }

            if (user == null)
            {
                return true;
            }

            var productVisibilities = GetProductVisibilities(supplier, product, user);
            if (productVisibilities.IsNullOrEmpty())
            {
                return true;
            }

            return productVisibilities.All(productVisibility => productVisibility.IsVisible);
        }

        /// <summary>
        /// Works on caller-supplied rules and ignores group tags; a null or non-matching rule list
        /// falls back to defaultVisibility.
        /// </summary>
        public bool IsProductVisibleToUser(WpUser user, IList<WpProductVisibility> visibilities,
            bool defaultVisibility)
        {
            if (user == null)
            {
                return defaultVisibility;
            }

            var filteredVisibilities = FilterVisibilitiesBasedOnPriceTags(user, visibilities);
            if (filteredVisibilities.Any() == false)
            {
                return defaultVisibility;
            }

            return filteredVisibilities.All(productVisibility => productVisibility.IsVisible);
        }

        private IList<WpProductVisibility> FilterVisibilitiesBasedOnPriceTags(WpUser user, IList<WpProductVisibility> productVisibilities)
        {
            var priceTags = GetPriceTagsForThisUser(user);

            productVisibilities = productVisibilities?
                .Where(i => (i.PriceTag == null || priceTags.Contains(i.PriceTag.ToLower()))
                    && (i.UserId == null || i.UserId == user.Id))
                .ToList();

            // Keeps only the rules with the lowest precedence value, so a more specific group
            // overrides a more general one instead of being combined with it.
            return productVisibilities?.GroupBy(i => i.GetPrecedence())
                .OrderBy(g => g.Key)?.FirstOrDefault()?.ToList()
                    ?? new List<WpProductVisibility>();
        }

        private IList<WpProductVisibility> GetProductVisibilities(Supplier supplier, WpProduct product, WpUser user)
        {
            var priceTags = GetPriceTagsForThisUser(user);
            var productTags = GetTagIdsForThisProduct(product);

            var productVisibilities = _personalizedCatalogRepository
                .GetProductVisibilities(supplier, product.Id);

            // Beyond the tag and user match, a rule with a group tag applies only when the product
            // carries a tag with that id.
            productVisibilities = (productVisibilities ?? new List<WpProductVisibility>())
                .Where(i => (i.PriceTag == null || priceTags.Contains(i.PriceTag.ToLower()))
                    && ((i.UserId == null || i.UserId == user.Id)
                    && (i.GroupTagId == null || productTags.Contains(i.GroupTagId ?? 0)))
                ).ToList();

            return productVisibilities?.GroupBy(i => i.GetPrecedence())
                .OrderBy(g => g.Key)?.FirstOrDefault()?.ToList()
                    ?? new List<WpProductVisibility>();
        }

        /// <summary>
        /// Repository data is fetched once and reused for every category; a null user gets the
        /// input list back unchanged.
        /// </summary>
        public IList<WpCategory> FilterCategoryByVisibility(Supplier supplier, WpUser user,
            IList<WpCategory> categories)
        {
            if (user == null)
            {
                return categories;
            }

            var priceTags = GetPriceTagsForThisUser(user);
            var currentUserId = user.Id;

            var categoryVisibilities =
                _personalizedCatalogRepository.GetCategoryVisibilities(supplier);
            var productTradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier);

            return categories.Where(ctg => IsCategoryVisible(categoryVisibilities, productTradeAgreements, priceTags, ctg.Id, currentUserId, priceTags, user)).ToList();
        }
        /// <summary>
        /// Only hidden rules for this category count, without precedence grouping. A rule hides the
        /// category when it names this user id or a tag the user holds, compared
        /// case-insensitively. A hidden rule tagged with an empty string matches the always-present
        /// empty tag, so it hides the category from every signed-in user.
        /// </summary>
        public bool IsCategoryVisible(IList<WpCategoryVisibility> categoryVisibilities, IList<ProductTradeAgreement> productTradeAgreements, IList<string> priceTagsForUser, int categoryId,
            int currentUserId, IList<string> priceTags, WpUser currentUser = null)
        {
            var filteredVisibilities =
                categoryVisibilities.Where(x => x.CategoryId == categoryId && x.IsVisible == false);

            if (filteredVisibilities != null && filteredVisibilities.Any())
            {
                if (filteredVisibilities.Any(x => x.UserId == currentUserId))
                {
                    return false;
                }

                if (filteredVisibilities.Any(x =>
                    priceTagsForUser.Any(y => y.Equals(x.PriceTag, StringComparison.OrdinalIgnoreCase))))
                {
                    return false;
                }
            }

            // Category id -1 is shown only when must-sell trade agreements allow it. A missing
            // trade agreement setting counts as disabled and uses the local check below.
            if (categoryId == -1)
            {
                var isTradeAgreementOn = _settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false;
                if (!isTradeAgreementOn)
                {
                    return IsMustSellCategoryVisible(productTradeAgreements, currentUserId, priceTags);
                }

                return _tradeAgreementV2Service.IsMustSellCategoryVisibility(productTradeAgreements, currentUser);
            }

            return true;
        }

        /// <summary>
        /// Returns true at the first must-sell item that is valid now and is either assigned to
        /// this user id or carries a tag the user holds. Items with a null or empty tag never match
        /// by tag, so the always-present empty user tag does not count here.
        /// </summary>
        private bool IsMustSellCategoryVisible(IList<ProductTradeAgreement> productTradeAgreements, int currentUserId, IList<string> priceTags)
        {
            foreach (var productTradeAgreement in productTradeAgreements)
            {
                var tradeAgreementItems = productTradeAgreement?.Items;
                if (tradeAgreementItems == null)
                    continue;

                foreach (var item in tradeAgreementItems)
                {
                    if (item.IsMustSell == false || !IsValidNow(item))
                        continue;

                    if (item.UserId == currentUserId)
                    {
                        return true;
                    }

                    if (!(priceTags.IsNullOrEmpty() || item.PriceTag.IsNullOrEmpty() || !priceTags.Contains(item.PriceTag.ToLower())))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the price book overload, stored dates are taken as UTC and converted to local
        /// time before comparing; the start is inclusive and the end exclusive.
        /// </summary>
        private bool IsValidNow(PersonalizedProduct tradeAgreementPriceItem)
        {
            var now = DateTime.Now;
            
            if (tradeAgreementPriceItem.StartDate != null)
            {
                var startDateInDateTime = DateTime.SpecifyKind(tradeAgreementPriceItem.StartDate.Value, DateTimeKind.Utc)
                    .ToLocalTime();
                
                if (now < startDateInDateTime)
                    return false;
            }

            if (tradeAgreementPriceItem.EndDate != null)
            {
                var EndDateInDateTime = DateTime.SpecifyKind(tradeAgreementPriceItem.EndDate.Value, DateTimeKind.Utc)
                    .ToLocalTime();
                
                if (now >= EndDateInDateTime)
                    return false;
            }

            return true;
        }
    }
}
