/*
 * These tests cover how the inventory cart service stores carts. Each test builds an
 * InventoryCartService over one DatabaseService and a session for a supplier subdomain, writes
 * lines under a cart name, and then reads them back. Most tests read through a second service
 * built the same way, so the assertions see what the database holds and not what one instance
 * keeps. The cases cover when a second add merges quantities, how carts are kept apart by supplier
 * and cart name, how lines are updated and removed by id, and how a cart name sets the branch
 * flags and the initial status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// The inventory cart (jobs 4, 5, 6, 8): carts kept per supplier and cart name in the project's LiteDB.
    /// Only the database and session take part in these rules; the other services are left null.
    /// </summary>
    public class InventoryCartTests
    {
        /// <summary>
        /// Every service a test builds gets this same database object, which is how a reopened
        /// service sees what the first one wrote.
        /// </summary>
        readonly DatabaseService database = new DatabaseService();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random subdomain
        /// and starts with empty carts.
        /// </summary>
        readonly string supplier = "cart-" + Guid.NewGuid().ToString("N");

        InventoryCartService NewCartService(string subdomain)
        {
            // Registers the container's settings and dialog services before the service is built,
            // because the Core models it handles resolve them from the container. Later calls
            // register nothing new.
            CoreContainer.EnsureRegistered();
            // Only the database and the session are real. The positional nulls must keep the
            // constructor's argument order.
            return new InventoryCartService(database, null, CoreContainer.NewSession(subdomain), null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// With a null batch, Batches is an empty list; with a batch it is a one-item list holding
        /// that batch. Serials become a list, which is empty when none are given.
        /// </summary>
        static CartLineItem Line(int productId, decimal quantity, string option = null, string batch = null, params string[] serials) => new CartLineItem
        {
            ProductId = productId, Quantity = quantity, ProductSelectedAttributeOption = option, BatchNumber = batch,
            Batches = batch == null ? new List<BatchItem>() : new List<BatchItem> { new BatchItem { BatchNumber = batch } },
            SerialNumbers = serials.ToList(),
        };

        /// <summary>
        /// Each branch adds product 7 twice, with quantities 2 and 3. An expected [5] means the
        /// lines were merged, and [2, 3] means both lines were kept in the order they were added.
        /// </summary>
        [Theory]
        [InlineData("same product", new[] { 5.0 })]
        [InlineData("other option", new[] { 2.0, 3.0 })]
        [InlineData("same batch", new[] { 5.0 })]
        [InlineData("other batch", new[] { 2.0, 3.0 })]
        [InlineData("shared serial", new[] { 5.0 })]
        [InlineData("other serials", new[] { 2.0, 3.0 })]
        [InlineData("package parent", new[] { 2.0, 3.0 })]
        public void AddingAProductAlreadyInTheCartMergesTheQuantityOnlyWhenOptionBatchAndSerialsAgree(string branch, double[] expected)
        {
            // "shared serial" merges even though only S2 is common to the two lines. "package
            // parent" keeps the lines apart because the second line is a bundle parent.
            var (first, second) = branch switch
            {
                "other option" => (Line(7, 2, "red"), Line(7, 3, "blue")),
                "same batch" => (Line(7, 2, batch: "B1"), Line(7, 3, batch: "B1")),
                "other batch" => (Line(7, 2, batch: "B1"), Line(7, 3, batch: "B2")),
                "shared serial" => (Line(7, 2, null, null, "S1", "S2"), Line(7, 3, null, null, "S2")),
                "other serials" => (Line(7, 2, null, null, "S1"), Line(7, 3, null, null, "S3")),
                "package parent" => (Line(7, 2), new CartLineItem { ProductId = 7, Quantity = 3, IsBundleParent = true }),
                _ => (Line(7, 2), Line(7, 3)),
            };
            var cart = NewCartService(supplier);

            cart.AddOrMergeToCart(first, "StockIn");
            cart.AddOrMergeToCart(second, "StockIn");

            // The InlineData values are doubles because attribute arguments cannot be decimal
            // constants. They are converted before the ordered comparison.
            Assert.Equal(expected.Select(q => (decimal)q), cart.GetCartItems("StockIn").Select(i => i.Quantity));
        }

        [Fact]
        public void CartsAreKeptApartPerSupplierAndNameAndAreReadBackFromTheDatabase()
        {
            var cart = NewCartService(supplier);
            cart.AddToCart(Line(1, 4), "StockIn");
            cart.AddToCart(Line(2, 1), "StockOut");
            // Only the StockOut cart gets a from-branch; StockIn is read back later to show it
            // stays at 0.
            cart.UpdateCartFromBranchId(11, "StockOut");

            var reopened = NewCartService(supplier);
            Assert.Equal(new[] { 1 }, reopened.GetCartItems("StockIn").Select(i => i.ProductId));
            Assert.Equal(new[] { 2 }, reopened.GetCartItems("StockOut").Select(i => i.ProductId));
            Assert.Equal(11, reopened.GetCartFromBranchId("StockOut"));
            Assert.Equal(0, reopened.GetCartFromBranchId("StockIn"));
            // A supplier that has never written a cart reads back an empty StockIn cart.
            Assert.Empty(NewCartService("cart-" + Guid.NewGuid().ToString("N")).GetCartItems("StockIn"));
        }

        [Fact]
        public void LinesAreUpdatedAndRemovedByTheirIdAndUnknownIdsChangeNothing()
        {
            var cart = NewCartService(supplier);
            var kept = Line(1, 1);
            var gone = Line(2, 1);
            cart.AddToCart(new List<CartLineItem> { kept, gone }, "StockOut");

            var edited = cart.GetCartItemById(kept.Id, "StockOut");
            edited.Quantity = 9;
            Assert.True(cart.UpdateCartItem(edited, "StockOut"));
            // This line was never added, so its id matches no stored line and the update reports
            // false.
            Assert.False(cart.UpdateCartItem(Line(3, 1), "StockOut"));
            cart.RemoveFromCart(gone, "StockOut");
            // Removing a random id changes nothing and does not throw.
            cart.RemoveFromCart(Guid.NewGuid().ToString(), "StockOut");

            // Single requires exactly one line to be left, and it is read back through a fresh
            // service.
            var left = NewCartService(supplier).GetCartItems("StockOut").Single();
            Assert.Equal((kept.Id, 9m), (left.Id, left.Quantity));
        }

        [Theory]
        [InlineData("StockIn", false, true, "processing")]
        [InlineData("StockOut", true, false, "processing")]
        [InlineData("VanStockIn", false, false, "transfer-received")]
        [InlineData("VanStockOut", true, false, "transfer-note")]
        [InlineData("StockCount.42", true, false, "processing")]
        public void TheCartNameDecidesTheBranchesAskedForAndTheInitialStatus(string cartName, bool hasFrom, bool hasTo, string status)
        {
            var cart = NewCartService(supplier);

            Assert.Equal(hasFrom, cart.HasFromBranch(cartName));
            Assert.Equal(hasTo, cart.HasToBranch(cartName));
            // The cart is never written here, yet the read still returns a cart whose status slug
            // depends on the name alone.
            Assert.Equal(status, cart.GetCartFromLocalDatabase(cartName).StatusSlug);
        }
    }
}
