using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// The stock jobs (4-6, 8, 9, 12) as a user does them, through the launcher's input lines against the backend
    /// stand-in: signed in as the seeded manager, inside Northwind Traders (branches Northwind HQ 101 and East Depot 102).
    /// </summary>
    public class StockJobTests
    {
        const string Pages = "[page] Alvevo.Arclight.Base.UI.Pages.";
        const string Site = "northwind.shop.example";

        static AppRun EnterNorthwind()
        {
            var run = AppRun.Start();
            run.WaitFor(Pages + "SignInPage");
            run.SignIn("manager@alvevo.example");
            run.EnterCompany(1);
            return run;
        }

        /// <summary>The stock a variation holds at a branch (all its batches) in the server's products.</summary>
        static decimal Stock(JArray products, int variationId, int branch) => products.SelectMany(p => p["variations"] ?? new JArray())
            .Single(v => (int)v["id"] == variationId)["inventory"].Where(i => (int)i["branch_id"] == branch).Sum(i => (decimal)i["stock_quantity"]);

        /// <summary>
        /// Jobs 4, 6, 8, 12: a stock in from a supplier chosen on the destinations page, two products added from the
        /// catalog with their quantities; a first Confirm declined posts nothing; confirmed, the server stores the
        /// order (lines, quantities, supplier, branch), the branch's stock rises, and the created document opens with
        /// the number the server gave.
        /// </summary>
        [Fact]
        public void StockInFromASupplierThroughTheCatalogIsStoredAndOpensAsTheCreatedDocument()
        {
            using var run = EnterNorthwind();
            run.Send("tap tabIn", "Stock In");
            run.Send("tap Please select", Pages + "DestinationsPage");
            run.Send("tap Suppliers", "Northwind Farms");
            run.Send("tap LIST 0", Pages + "RootPage");
            run.Send("tap Products", Pages + "Catalogs.ProductSelectionCatalogPage");
            run.Send("tap Dairy", "Fresh Milk 1L");
            var before = run.State(Site, "products");
            foreach (var (row, quantity) in new[] { (0, 3), (1, 4) })
            {
                run.Send($"tap btnSelectProduct {row}", "[Popup]");
                run.Send("type txtQuantity " + quantity);
                run.Send("tap btnConfirmSelectedProduct", "[dialogs] toast Added");
            }
            run.Send("back", "title: Catalog");
            run.Send("back", Pages + "RootPage");
            var cart = run.Show();
            Assert.Contains("Northwind Farms", cart);
            Assert.Contains("list [listView]: 2 rows", cart);

            var seeded = run.State(Site, "orders").Count;
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Cancel", "[dialog] answered");
            Assert.Equal(seeded, run.State(Site, "orders").Count);

            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");
            var order = (JObject)run.State(Site, "orders").Skip(seeded).Single();
            Assert.Equal("goods-received", (string)order["status"]);
            Assert.Equal("101", (string)order["custom_fields"]["To Branch"]);
            Assert.Equal("Northwind Farms", (string)order["customer"]["billing_address"]["company"]);
            Assert.Equal(new[] { 3m, 4m }, order["line_items"].Select(l => (decimal)l["quantity"]));
            var after = run.State(Site, "products");
            Assert.All(order["line_items"], l => Assert.Equal(Stock(before, (int)l["product_id"], 101) + (decimal)l["quantity"], Stock(after, (int)l["product_id"], 101)));

            run.Send("tap View Details", Pages + "InventoryOrderDetailsPage");
            Assert.Contains((string)order["document_number"], run.Show());
        }

        /// <summary>
        /// Jobs 5, 9: a stock out from one branch to the other; an unknown barcode gets the app's message, a seeded
        /// barcode adds its product to the cart, and a quantity above the source branch's stock is flagged.
        /// </summary>
        [Fact]
        public void AScannedProductJoinsTheStockOutAndAQuantityAboveTheStockIsFlagged()
        {
            using var run = EnterNorthwind();
            run.Send("tap tabOut", "Stock Out");
            run.Send("tap Northwind HQ", Pages + "DestinationsPage");
            run.Send("tap LIST 1", Pages + "RootPage"); // [0] Northwind East Depot, [1] Northwind HQ
            run.Send("tap Please select", Pages + "DestinationsPage");
            run.Send("tap Resources", "Northwind East Depot");
            run.Send("tap LIST 0", Pages + "RootPage");
            run.Send("tap Scan", Pages + "NewProductScanningPage");
            run.Send("scan 9550000099999", "[dialog] alert | title: Product doesnt exist");
            run.Send("Close");
            run.Send("scan 9550000022119", "[Popup");
            run.Send("tap btnIncreaseQuantity");
            run.Send("tap btnConfirm", Pages + "RootPage");
            Assert.Contains("Canned Tuna", run.Show());
            run.Send("tap lblQuantity", "txtQuantity");
            run.Send("type txtQuantity 61");
            run.Send("tap btnConfirmQuantity");
            Assert.Contains("Not enough stocks", run.Show());
        }
    }
}
