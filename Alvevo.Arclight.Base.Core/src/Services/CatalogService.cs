/*
 * Keeps an in-memory cache of raw products per category id, with lookups, replacement and clearing
 * of whole category lists. Per-product updates and deletions go through each category the product
 * lists. They build a new list and store it back instead of changing the cached list in place.
 * Categories that have no cached entry are left uncached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class CatalogService : ICatalogService
    {
        /// <summary>
        /// Category id to that category's product list, as last stored by UpdateCategoryCache.
        /// </summary>
        public Dictionary<int, IList<WpProduct>> CategoryRawProductsCache { get; set; } = new Dictionary<int, IList<WpProduct>>();

        /// <summary>
        /// Returns a copy of the cached list, so callers can change it without touching the cache.
        /// A missing category gives an empty list.
        /// </summary>
        public List<WpProduct> GetCategoryRawProductsFromCache(int categoryId)
        {
            if (CategoryRawProductsCache.TryGetValue(categoryId, out var wpProducts))
            {
                return wpProducts.ToList();
            }

            return new List<WpProduct>();
        }

        /// <summary>
        /// Replaces the whole list for the category, adding the key if it is new.
        /// </summary>
        public void UpdateCategoryCache(int categoryId, List<WpProduct> newItems)
        {
            CategoryRawProductsCache[categoryId] = newItems;
        }

        public bool TryGetCategoryProducts(int categoryId, out IList<WpProduct> items)
        {
            return CategoryRawProductsCache.TryGetValue(categoryId, out items);
        }

        public void ClearCatalogCache()
        {
            CategoryRawProductsCache.Clear();
        }

        // Get all category lists pertaining to product
        // Update the lists per category
        public void DeleteProductFromCache(WpProduct product)
        {
            var productCategoryIds = product.CategoryIds;

            // The product is removed from every category it lists. A category with no cached entry
            // is skipped.
            foreach (var categoryId in productCategoryIds)
            {
                if (!TryGetCategoryProducts(categoryId, out var cachedItems))
                {
                    continue;
                }

                // Removal works on a copy and stores the copy back. If the product is not found,
                // the unchanged copy is still written.
                var existingItems = cachedItems.ToList();
                var productToBeRemoved = existingItems.FirstOrDefault(x => x.Id == product.Id);

                if (productToBeRemoved != null)
                {
                    existingItems.Remove(productToBeRemoved);
                }

                UpdateCategoryCache(categoryId, existingItems);
            }
        }

        public void UpdateProductInCache(WpProduct product)
        {
            var productCategoryIds = product.CategoryIds;

            foreach (var categoryId in productCategoryIds)
            {
                if (!TryGetCategoryProducts(categoryId, out var cachedItems))
                {
                    continue;
                }

                var existingItems = cachedItems.ToList();
                var productToBeReplaced = existingItems.FirstOrDefault(x => x.Id == product.Id);

                // Only products already in the cache are replaced; new ones are not added. As with
                // deletion, a missing category is skipped.
                if (productToBeReplaced != null)
                {
                    // The product keeps its position in the list, so category ordering is
                    // preserved.
                    var replaceIndex = existingItems.IndexOf(productToBeReplaced);
                    existingItems[replaceIndex] = product;
                }

                UpdateCategoryCache(categoryId, existingItems);
            }
        }

        public void UpdateProductsInCache(IList<WpProduct> items)
        {
            foreach (var item in items)
            {
                UpdateProductInCache(item);
            }
        }

        /// <summary>
        /// Compares a category page's old products with their replacements. Any old product missing
        /// from the new set is removed from every category it lists, not only this page's category.
        /// </summary>
        public void InvalidateAndDeleteProductsFromCache(IList<WpProduct> replaceProducts, IList<WpProduct> existingProducts)
        {
            // If either list is null or empty, nothing is deleted.
            if (replaceProducts == null ||
                !replaceProducts.Any() ||
                (existingProducts == null || !existingProducts.Any())
            )
            {
                return;
            }

            // Remove products from previous category page that are no longer relevant
            var toBeDeletedProducts = existingProducts.Where(ed => !replaceProducts.Any(rd => rd.Id == ed.Id));

            if (toBeDeletedProducts == null || !toBeDeletedProducts.Any())
            {
                return;
            }

            foreach (var product in toBeDeletedProducts)
            {
                DeleteProductFromCache(product);
            }
        }
    }
}
