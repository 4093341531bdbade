/*
 * Sets personalized prices on a catalog product for one consumer and supplier, then does the same
 * for every child product of a composite product. Product-level prices come only from price book
 * items. Each variation is priced from price book items first and then from trade agreement
 * prices, and the trade agreement price replaces the price book price when one is found. Every
 * pass shares one TradeAgreementDependentVariableModel: its Product, Variation and Quantity are
 * overwritten along the way, and lookups read them after they are set. Matching price book and
 * trade agreement items are also appended to product.TradeAgreementItems.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Repositories;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Alvevo.Arclight.Base.Core.Services
{
    public class PersonalizedCatalogV2Service : IPersonalizedCatalogV2Service
    {
        // Injected services
        private readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
        private readonly ITradeAgreementV2Service _tradeAgreementV2Service;
        private readonly ISessionService _session;

        public PersonalizedCatalogV2Service(
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            ITradeAgreementV2Service tradeAgreementV2Service,
            ISessionService sessionService)
        {
            _personalizedCatalogRepository = personalizedCatalogRepository;
            _tradeAgreementV2Service = tradeAgreementV2Service;
            _session = sessionService;
        }

        public void UpdateProductPrice(
            Supplier supplier,
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            IList<ProductTradeAgreement> allProductTradeAgreements = null,
            IList<WpProductTradeAgreementItem> allProductTradeAgreementItems = null)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            var consumer = tradeAgreementDependentVariableModel.User;

            // If the supplier, product or consumer is missing, nothing is priced, including any
            // composite children.
            if (supplier == null || product == null || consumer == null) return;

            // The product-level prices are set before the variations, so the variation passes can
            // read the product's pricing state.
            UpdateProductLevelPrice(supplier, tradeAgreementDependentVariableModel);
            UpdateVariationLevelPrice(supplier, tradeAgreementDependentVariableModel, allProductTradeAgreements, allProductTradeAgreementItems);

            // Deal with CP
            if (product.CompositeProductDetails?.CompositeComponents != null)
            {
                foreach (var component in product.CompositeProductDetails.CompositeComponents)
                {
                    if (component?.Products != null)
                    {
                        foreach (var childProduct in component.Products)
                        {
                            // Children are priced by recursing with the same supplier. The
                            // preloaded agreement lists are not passed on, so child lookups get
                            // their null defaults.
                            var newTradeAgreementDependentVariableModel = tradeAgreementDependentVariableModel;
                            newTradeAgreementDependentVariableModel.Product = childProduct;

                            UpdateProductPrice(supplier, newTradeAgreementDependentVariableModel);
                        }
                    }
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Variation pricing runs only for variable products that have at least one variation;
        /// simple products keep just their product-level price.
        /// </summary>
        private void UpdateVariationLevelPrice(
            Supplier supplier,
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            IList<ProductTradeAgreement> allProductTradeAgreements = null,
            IList<WpProductTradeAgreementItem> allProductTradeAgreementItems = null)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            var variations = product.Variations;

            if (!product.IsVariable || variations.IsNullOrEmpty()) return;

            foreach (var variation in variations)
            {
                // Order matters: the price book pass runs first and the trade agreement pass runs
                // second. When the second pass finds a price, it overwrites RegularPrice,
                // SalePrice and the sale dates.
                UpdateVariationLevelPriceBasedOnPriceBook(supplier, variation, tradeAgreementDependentVariableModel);
                UpdateVariationLevelPriceBasedOnTradeAgreementPrice(supplier, variation, tradeAgreementDependentVariableModel, allProductTradeAgreements, allProductTradeAgreementItems);

                // RegularPriceBeforeDiscount is filled only when it is still null, using the
                // regular price left after both passes, so an existing value is never replaced.
                if (variation.RegularPriceBeforeDiscount == null)
                {
                    variation.RegularPriceBeforeDiscount = variation.RegularPrice;
                }
            }
        }

        /// <summary>
        /// Uses Trade Agreement to determine Price 
        /// </summary>
        private void UpdateVariationLevelPriceBasedOnTradeAgreementPrice(
            Supplier supplier,
            WpVariation variation,
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            IList<ProductTradeAgreement> allProductTradeAgreements = null,
            IList<WpProductTradeAgreementItem> allProductTradeAgreementItems = null)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            // Variation is stored on the shared model so the trade agreement service looks up
            // items for this variation.
            tradeAgreementDependentVariableModel.Variation = variation;

            var tradeAgreementItems = _tradeAgreementV2Service.GetTradeAgreementItems(
                supplier,
                tradeAgreementDependentVariableModel,
                allProductTradeAgreements,
                allProductTradeAgreementItems);

            // Found items are appended to the product's list. Each variation adds its own items,
            // so the list builds up across variations.
            if (!tradeAgreementItems.IsNullOrEmpty())
            {
                product.TradeAgreementItems.AddRange(tradeAgreementItems);
            }

            // Hard-code quantity for organizing catalog usage
            tradeAgreementDependentVariableModel.Quantity = 1;

            // Because Quantity is forced to 1 on the shared model, the price returned is the
            // single-unit price.
            var priceBookItem = _tradeAgreementV2Service.GetTradeAgreementPrice(tradeAgreementDependentVariableModel, tradeAgreementItems);
            // When no trade agreement price applies, the variation keeps whatever the price book
            // pass set.
            if (priceBookItem == null) return;

            variation.TradeAgreementItemId = priceBookItem.TradeAgreementItemId;
            variation.RegularPrice = priceBookItem.UnitPrice;
            variation.SalePrice = priceBookItem.SaleUnitPrice;
            variation.DateOnSaleFrom = priceBookItem.StartDate;
            variation.DateOnSaleTo = priceBookItem.EndDate;
            variation.Discounts = priceBookItem.Discounts;
        }

        private void UpdateVariationLevelPriceBasedOnPriceBook(Supplier supplier, WpVariation variation, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            // This must be set before GetPriceBooks runs, because the variation-based lookup reads
            // Variation.Id.
            tradeAgreementDependentVariableModel.Variation = variation;

            var priceBookItems = GetPriceBooks(supplier, tradeAgreementDependentVariableModel, true);

            // The fallback order is sale item, then regular item, then derived item. Each case
            // adds exactly one trade agreement item to the product and stops there.
            var salePriceBookItem = GetSalePriceBook(priceBookItems);
            if (salePriceBookItem != null)
            {
                variation.RegularPrice = salePriceBookItem.UnitPrice;
                variation.SalePrice = salePriceBookItem.SaleUnitPrice;
                variation.DateOnSaleFrom = salePriceBookItem.StartDate;
                variation.DateOnSaleTo = salePriceBookItem.EndDate;

                var tradeAgreementItem = _tradeAgreementV2Service.ToProductTradeAgreementItem(salePriceBookItem);
                product.TradeAgreementItems.Add(tradeAgreementItem);
                return;
            }

            var regularPriceBookItem = GetRegularPriceBook(priceBookItems);
            if (regularPriceBookItem != null)
            {
                variation.RegularPrice = regularPriceBookItem.UnitPrice;
                // Choosing a regular item clears any earlier sale price and sale window, so an old
                // sale cannot outlive the price book that set it.
                variation.SalePrice = null;
                variation.DateOnSaleFrom = null;
                variation.DateOnSaleTo = null;

                var tradeAgreementItem = _tradeAgreementV2Service.ToProductTradeAgreementItem(regularPriceBookItem);
                product.TradeAgreementItems.Add(tradeAgreementItem);
                return;
            }


            // Derived
            var derivedPriceBookItem = _tradeAgreementV2Service.ToPriceBookItem(product, variation, true);
            var derivedTradeAgreementItem = _tradeAgreementV2Service.ToProductTradeAgreementItem(derivedPriceBookItem);

            product.TradeAgreementItems.Add(derivedTradeAgreementItem);
        }

        /// <summary>
        /// Unlike variations, this has no derived fallback. If neither a sale item nor a regular
        /// item exists, the product's price fields are left as they were.
        /// </summary>
        private void UpdateProductLevelPrice(Supplier supplier, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            var product = tradeAgreementDependentVariableModel.Product;
            var priceBookItems = GetPriceBooks(supplier, tradeAgreementDependentVariableModel);

            var salePriceBookItem = GetSalePriceBook(priceBookItems);
            if (salePriceBookItem != null)
            {
                product.RegularPrice = salePriceBookItem.UnitPrice;
                product.SalePrice = salePriceBookItem.SaleUnitPrice;
                product.DateOnSaleFrom = salePriceBookItem.StartDate;
                product.DateOnSaleTo = salePriceBookItem.EndDate;
                return;
            }

            var regularPriceBookItem = GetRegularPriceBook(priceBookItems);
            if (regularPriceBookItem != null)
            {
                product.RegularPrice = regularPriceBookItem.UnitPrice;
                product.SalePrice = null;
                product.DateOnSaleFrom = null;
                product.DateOnSaleTo = null;
            }
        }

        /// <summary>
        /// - Get Price Books
        /// - Filter applicable: user, date.
        /// - Keep only the items of the highest precedence
        /// </summary>
        private IList<WpPriceBookItem> GetPriceBooks(Supplier supplier, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool isBasedOnVariation = false)
        {
            var consumer = tradeAgreementDependentVariableModel.User;
            var product = tradeAgreementDependentVariableModel.Product;
            var variation = tradeAgreementDependentVariableModel.Variation;
            // Price book items are keyed by the variation id when pricing a variation, and by the
            // product id otherwise.
            var id = isBasedOnVariation ? variation.Id : product.Id;

            var priceTags = GetPriceTagsForThisUser(consumer);
            // An item passes when its tag, lower-cased, is among the user's tags, or it has no
            // tag; and when it belongs to this user or to no user. Items outside their date window
            // are then removed. Items are grouped by GetPrecedence and only the group with the
            // lowest key is kept. For example, if items with precedence 1 and 3 remain, only those
            // with precedence 1 go on.
            var priceBookItems = _personalizedCatalogRepository.GetPriceBookItems(supplier, id)
                ?.Where(i => (i.PriceTag == null || priceTags.Contains(i.PriceTag.ToLower())) && (i.UserId == null || i.UserId == consumer.Id))?.ToList()
                ?.Where(IsValidNow)?.ToList()
                ?.GroupBy(i => i.GetPrecedence())?.OrderBy(g => g.Key)?.FirstOrDefault()?.ToList();

            // A missing repository result or no surviving items gives an empty list, so callers
            // can run LINQ on it without null checks.
            return priceBookItems ?? new List<WpPriceBookItem>();
        }

        private WpPriceBookItem GetSalePriceBook(IList<WpPriceBookItem> priceBookItems)
        {
            // Only single-quantity items that have a sale price are considered, and the cheapest
            // sale price wins. For example, sale prices of 12 and 9 give the item priced 9. An
            // empty input returns null.
            return priceBookItems
                .Where(i => i.Quantity == 1 && (i.SaleUnitPrice != null))
                .OrderBy(i => i.GetPrecedence())
                .ThenBy(i => i.SaleUnitPrice)
                .FirstOrDefault();
        }

        private WpPriceBookItem GetRegularPriceBook(IList<WpPriceBookItem> priceBookItems)
        {
            // Any single-quantity item qualifies here, and the lowest UnitPrice wins. Tiered items
            // with Quantity above 1 are never chosen.
            return priceBookItems
                .Where(i => i.Quantity == 1)
                .OrderBy(i => i.GetPrecedence())
                .ThenBy(i => i.UnitPrice)
                .FirstOrDefault();
        }

        /// <summary>
        /// Get price tags applicable to this user
        /// </summary>
        public IList<string> GetPriceTagsForThisUser(WpUser user)
        {
            // Ensure lower case comparison
            var priceTags = new List<string> { string.Empty };
            // The list starts with one empty entry, so an item whose tag lower-cases to empty
            // matches every user, even one with no tags.
            if (user?.PriceTags?.Any() == true)
            {
                priceTags.AddRange(user.PriceTags);
            }

            // Entries are lower-cased so they can be compared with the lower-cased item tags in
            // GetPriceBooks. Null entries stay null.
            return priceTags.Select(priceTag => priceTag?.ToLower()).ToList();
        }

        private bool IsValidNow(WpPriceBookItem priceBookItem)
        {
            // The window uses local time. It includes StartDate but excludes EndDate, so an item
            // whose EndDate is exactly now is already invalid. A missing bound leaves that side
            // open.
            var now = DateTime.Now;
            if (priceBookItem.StartDate != null)
            {
                if (now < priceBookItem.StartDate) return false;
            }

            if (priceBookItem.EndDate != null)
            {
                if (now >= priceBookItem.EndDate) return false;
            }

            return true;
        }
        #endregion
    }
}
