/*
 * Declares the personalized-catalog contract: Task-returning fetch-and-cache members for price
 * books, product and category visibilities, trade agreements and purchase limits, paired with
 * synchronous getters that return lists, all scoped by a Supplier. Each fetch member takes an
 * isForced flag that defaults to false.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface IPersonalizedCatalogRepository
    {
        Task FetchAndCachePriceBookAsync(Supplier supplier, bool isForced = false);

        Task FetchAndCacheProductVisibilitiesAsync(Supplier supplier, bool isForced = false);

        Task FetchAndCacheProductTradeAgreementsAsync(Supplier supplier, bool isForced = false, bool isFromSyncManager = false);

        Task FetchAndCacheCategoryVisibilitiesAsync(Supplier supplier, bool isForced = false);

        /// <summary>
        /// The fetch takes a WpUser and a key string, while GetProductPurchaseLimits takes a
        /// nullable int userId, so callers identify the user differently for each.
        /// </summary>
        Task FetchAndCacheProductPurchaseLimitsAsync(Supplier supplier, WpUser user, string key, IEnumerable<int> productIds, bool isForced = false);

        IList<WpPriceBookItem> GetPriceBookItems(Supplier supplier, int productId);

        IList<ProductPriceBook> GetPriceBooks(Supplier supplier);

        IList<WpProductVisibility> GetProductVisibilities(Supplier supplier, int productId);

        /// <summary>
        /// Without a productId this overload returns ProductVisibilities items, a different element
        /// type from the WpProductVisibility returned by the per-product form.
        /// </summary>
        IList<ProductVisibilities> GetProductVisibilities(Supplier supplier);

        IList<ProductTradeAgreement> GetProductTradeAgreements(Supplier supplier);

        IList<WpProductPurchaseLimit> GetProductPurchaseLimits(Supplier supplier, int? userId, IEnumerable<int> productIds);

        IList<WpCategoryVisibility> GetCategoryVisibilities(Supplier supplier);

        Task UpdateMinimumStockHoldingsAsync(Supplier supplier, int userId, IList<WpMinimumStockHoldingItem> items);
    }
}
