using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// The product queries of the catalog and its search (job 8) over the project's LiteDB, opened with the
    /// indexes of the app's models: array fields (categories, variation SKUs) are matched through their
    /// expressions; also the catalog's category cache and its search rows. Services a test does not touch are
    /// left null.
    /// </summary>
    public class ProductQueryTests
    {
        [Theory]
        [InlineData("category", new[] { 1, 2 })]
        [InlineData("variation sku", new[] { 2 })]
        [InlineData("product sku", new[] { 3 })]
        public void ProductsAreFoundByCategoryAndBySearchTextInVariationSkus(string branch, int[] expected)
        {
            CoreContainer.EnsureRegistered();
            var database = new DatabaseService();
            database.Initialize(new[] { typeof(WpProduct).Assembly });
            var supplier = new Supplier { Subdomain = "products-" + Guid.NewGuid().ToString("N") };
            WpProduct Product(int id, string sku, int category, params string[] variationSkus) => new WpProduct
            {
                Id = id, Name = "Item " + id, Sku = sku,
                Categories = new List<WpCategory> { new WpCategory { Id = category } },
                Variations = variationSkus.Select((s, i) => new WpVariation { Id = id * 10 + i, Sku = s }).ToList(),
            };
            database.Upsert(supplier.Subdomain, new[] { Product(1, "TOWEL", 7, "TOWEL-PIE"), Product(2, "WRAP", 7, "WRAP-PIE", "WRAP-BOX"), Product(3, "CUPS", 8) });
            var repository = new ProductRepository(database, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

            var found = branch == "category"
                ? repository.GetProducts(supplier, 7)
                : repository.GetRawProductsBySearchText(supplier, branch == "variation sku" ? "WRAP-P" : "cups");

            Assert.Equal(expected, found.Select(p => p.Id).OrderBy(i => i));
        }

        /// <summary>
        /// Job 8: a product without a SKU, found by its name with the Name and SKU filters on (the search page's
        /// defaults), is listed under its highlighted name instead of failing the search.
        /// </summary>
        [Fact]
        public void AProductWithoutASkuIsListedBySearch()
        {
            var filters = new List<FilterOptionItemViewModel>
            {
                new FilterOptionItemViewModel(SearchFilterOption.Name.ToString(), SearchFilterOption.Name, true),
                new FilterOptionItemViewModel(SearchFilterOption.Sku.ToString(), SearchFilterOption.Sku, true),
            };

            var item = new CatalogSearchFromDbItemViewModel(7, "7", "Paper Cups", null, new List<string>(), null, "cups", filters);

            Assert.Equal(new CatalogSearchFromDbItemViewModel(7, "Paper Cups", "cups").Title, item.Title);
        }

        /// <summary>
        /// Job 8: the categories read for a search text are not kept as the category list, so the list shown
        /// after the search (text cleared) has every category again.
        /// </summary>
        [Fact]
        public void ACategorySearchDoesNotNarrowTheCategoriesShownAfterIt()
        {
            var database = new DatabaseService();
            database.Initialize(new[] { typeof(WpProduct).Assembly });
            var supplier = new Supplier { Subdomain = "categories-" + Guid.NewGuid().ToString("N") };
            database.Upsert(supplier.Subdomain, new[] { new WpCategory { Id = 7, Name = "Towels" }, new WpCategory { Id = 8, Name = "Cups" } });
            // With no user the visibility filter reads none of its fields; its constructor would need a session in the container.
            var visibility = (PersonalizedCatalogService)RuntimeHelpers.GetUninitializedObject(typeof(PersonalizedCatalogService));
            var repository = new ProductRepository(database, null, null, visibility, null, null, null, null, null, new MemoryCacheService(), null, null, null, null, null);

            var searched = repository.GetVisibleCategories(supplier, null, 0, "tow");
            var all = repository.GetVisibleCategories(supplier, null, 0);

            Assert.Equal(new[] { 7 }, searched.Select(c => c.Id));
            Assert.Equal(new[] { 7, 8 }, all.Select(c => c.Id).OrderBy(i => i));
        }

        /// <summary>
        /// Jobs 8 and 14: a product refreshed after a search or scan is replaced in the categories already opened,
        /// and its other categories stay uncached, so opening one later loads its products instead of showing none.
        /// </summary>
        [Fact]
        public void RefreshingAProductLeavesItsNotYetOpenedCategoriesUncached()
        {
            var catalog = new CatalogService();
            catalog.UpdateCategoryCache(7, new List<WpProduct> { new WpProduct { Id = 1, Categories = new List<WpCategory> { new WpCategory { Id = 7 } } } });
            var refreshed = new WpProduct { Id = 1, Categories = new List<WpCategory> { new WpCategory { Id = 7 }, new WpCategory { Id = 8 } } };

            catalog.UpdateProductInCache(refreshed);

            Assert.False(catalog.TryGetCategoryProducts(8, out _));
            Assert.True(catalog.TryGetCategoryProducts(7, out var cached));
            Assert.Same(refreshed, cached.Single());
        }
    }
}
