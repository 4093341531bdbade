using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.SharedLibrary.Services;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// The product queries of the catalog and its search (job 8) over the project's LiteDB, opened with the
    /// indexes of the app's models: array fields (categories, variation SKUs) are matched through their
    /// expressions. Only the database takes part; the other services are left null.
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
    }
}
