/*
 * Declares per-user catalog rules: adjusting a product's price from a price book, deciding whether
 * products and categories are visible to a user, and reading the price tags of a user and the tag
 * ids of a product.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPersonalizedCatalogService
    {
        void UpdateProductPriceFromPriceBook(Models.Alvevo.Supplier supplier, WpProduct product, WpUser user, TradeAgreementValidationModel tradeAgreementValidationModel = null, IList<ProductTradeAgreement> allProductTradeAgreements = null);

        bool IsProductVisibleToUser(Models.Alvevo.Supplier supplier, WpProduct product, WpUser user);

        /// <summary>
        /// Unlike the supplier-and-product overload, this one takes the visibility entries and a
        /// default flag directly, so it needs no supplier or product.
        /// </summary>
        bool IsProductVisibleToUser(WpUser user, IList<WpProductVisibility> visibilities, bool defaultVisibility);

        IList<WpCategory> FilterCategoryByVisibility(Models.Alvevo.Supplier supplier, WpUser user, IList<WpCategory> categories);

        /// <summary>
        /// Callers can feed it the list returned by GetPriceTagsForThisUser as priceTagsForUser,
        /// since both are IList&lt;string&gt;.
        /// </summary>
        bool IsCategoryVisible(IList<WpCategoryVisibility> categoryVisibilities, IList<ProductTradeAgreement> productTradeAgreements, IList<string> priceTagsForUser, int categoryId, int currentUserId, IList<string> priceTags, WpUser currentUser = null);
        IList<string> GetPriceTagsForThisUser(WpUser user);

        IList<int> GetTagIdsForThisProduct(WpProduct product);
    }
}
