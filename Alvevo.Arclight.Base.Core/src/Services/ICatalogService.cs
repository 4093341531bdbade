/*
 * Declares a per-category product cache keyed by int category id. Calls read, replace or clear it,
 * and update or delete single products or lists of products.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ICatalogService
    {
        /// <summary>
        /// Returns a List directly, while TryGetCategoryProducts follows the Try pattern and hands
        /// back an IList through its out parameter.
        /// </summary>
        List<WpProduct> GetCategoryRawProductsFromCache(int categoryId);

        void UpdateCategoryCache(int categoryId, List<WpProduct> products);

        bool TryGetCategoryProducts(int categoryId, out IList<WpProduct> products);

        void ClearCatalogCache();

        void DeleteProductFromCache(WpProduct product);

        void UpdateProductInCache(WpProduct product);

        void UpdateProductsInCache(IList<WpProduct> products);

        /// <summary>
        /// Takes two lists, replaceProducts and existingProducts, rather than one.
        /// </summary>
        void InvalidateAndDeleteProductsFromCache(IList<WpProduct> replaceProducts, IList<WpProduct> existingProducts);
    }
}
