using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// The stock jobs (4-6, 8-12) as a user does them, through the launcher's input lines against the backend
    /// stand-in: signed in as the seeded manager or storekeeper, inside Northwind Traders (branches Northwind HQ 101 and
    /// East Depot 102; batches on) or Harbour Supplies (serial numbers on).
    /// </summary>
    public class StockJobTests
    {
        const string Pages = "[page] Alvevo.Arclight.Base.UI.Pages.";
        const string Site = "northwind.shop.example";
        const string Harbour = "harbour.shop.example";

        /// <summary>The stock a variation holds at a branch (all its batches) in the server's products.</summary>
        static decimal Stock(JArray products, int variationId, int branch) => products.SelectMany(p => p["variations"] ?? new JArray())
            .Single(v => (int)v["id"] == variationId)["inventory"].Where(i => (int)i["branch_id"] == branch).Sum(i => (decimal)i["stock_quantity"]);

        /// <summary>Fresh Milk's (variation 2411) stock of one batch at Northwind HQ.</summary>
        static decimal BatchStock(JArray products, string batch) => products.SelectMany(p => p["variations"] ?? new JArray())
            .Single(v => (int)v["id"] == 2411)["inventory"].Single(i => (int)i["branch_id"] == 101 && (string)i["batch_id"] == batch).Value<decimal>("stock_quantity");

        static string BatchOf(JToken line) => (string)line["meta"].Single(m => (string)m["key"] == "batch_id")["value"];

        /// <summary>
        /// Jobs 4, 6, 8, 12: a stock in from a supplier found by a search on the destinations page; the catalog's search
        /// finds a product; two products added from a category with their quantities; a first Confirm declined posts
        /// nothing; confirmed, the server stores the order (lines, quantities, supplier, branch), the branch's stock
        /// rises, and the created document opens with the number the server gave; back returns to the success page.
        /// </summary>
        [Fact]
        public void StockInFromASupplierThroughTheCatalogIsStoredAndOpensAsTheCreatedDocument()
        {
            using var run = AppRun.SignedInto();
            run.Send("tap tabIn", "Stock In");
            run.Send("tap Please select", Pages + "DestinationsPage");
            run.Send("tap Suppliers", "Northwind Packaging");
            run.Send("type txtSearchLocation farms", "list (unnamed): 1 rows");
            run.Send("tap LIST 0", Pages + "RootPage");
            run.Send("tap Products", Pages + "Catalogs.ProductSelectionCatalogPage");
            run.Send("type txtSearchProduct x", Pages + "CatalogSearchPage");
            run.Send("type txtCatalogSearch milk", "[searchResultsListView]: 1 rows");
            run.Send("back", "title: Catalog");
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
            run.Send("back", Pages + "SuccessfulStockOperationPage");
            run.Send("tap Done", Pages + "RootPage");
        }

        /// <summary>
        /// Job 5, signed in as the seeded manager (who reads physical stocks; the storekeeper's check is the other case
        /// of the rule test): a stock out from Northwind HQ (60 Canned Tuna pieces, 58 Paper Cups) to East Depot; Canned
        /// Tuna at 61 is flagged and blocks Confirm, at 5 beside one Paper Cup it is confirmed, stored as a transfer note
        /// from branch 101 and both lines are taken off its stock.
        /// </summary>
        [Fact]
        public void AStockOutAboveTheStockOnHandIsBlockedAndAValidOneLowersTheSourceStock()
        {
            using var run = AppRun.SignedInto();
            run.Send("tap tabOut", "Stock Out");
            run.Send("tap Please select", Pages + "DestinationsPage");
            run.Send("tap Resources", "Northwind East Depot");
            run.Send("tap LIST 0", Pages + "RootPage");
            run.Send("scan 9550000022119", "Canned Tuna | TUNA | Piece | 1  {");
            run.Send("scan 9550000022317", "Paper Cups | CUP | Piece | 1  {");
            foreach (var quantity in new[] { 61, 5 })
            {
                run.Send("tap lblQuantity 0", "txtQuantity");
                run.Send("type txtQuantity " + quantity);
                run.Send("tap btnConfirmQuantity", quantity == 61 ? "Not enough stocks" : "Canned Tuna | TUNA | Piece | 5  {");
                Assert.Equal(quantity == 61, run.Show().Contains("[btnConfirm] (disabled)"));
            }

            var before = run.State(Site, "products");
            var seeded = run.State(Site, "orders").Count;
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock out");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");
            var order = (JObject)run.State(Site, "orders").Skip(seeded).Single();
            Assert.Equal("transfer-note", (string)order["status"]);
            Assert.Equal(("101", "102"), ((string)order["custom_fields"]["From Branch"], (string)order["custom_fields"]["To Branch"]));
            var lines = new[] { (2211, 5m), (2231, 1m) };
            Assert.Equal(lines, order["line_items"].Select(l => ((int)l["product_id"], (decimal)l["quantity"])));
            var after = run.State(Site, "products");
            Assert.All(lines, l => Assert.Equal(Stock(before, l.Item1, 101) - l.Item2, Stock(after, l.Item1, 101)));
        }

        /// <summary>
        /// Job 5 with transfers to branch 1102 received directly: a transfer from Northwind HQ to East Depot (102), which
        /// is not in that list, is still stored as a transfer note.
        /// </summary>
        [Fact]
        public void ATransferToABranchNotListedForDirectTransfersStaysATransferNote()
        {
            using var run = AppRun.SignedInto(serverArgs: "--data \"" + AppRun.Seed("90-direct.json",
                "{ \"sites\": { \"" + Site + "\": { \"cloudSettings\": [ { \"id\": \"cloud\", \"settings-stock\": { \"transfer_stock_directly_branch_ids\": [1102] } } ] } } }") + "\"");
            run.Send("tap tabOut", "Stock Out");
            run.Send("tap Please select", Pages + "DestinationsPage");
            run.Send("tap Resources", "Northwind East Depot");
            run.Send("tap LIST 0", Pages + "RootPage");
            run.Send("scan 9550000022317", "Paper Cups | CUP | Piece | 1  {");

            var seeded = run.State(Site, "orders").Count;
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock out");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");
            var order = (JObject)run.State(Site, "orders").Skip(seeded).Single();
            Assert.Equal(("transfer-note", "102"), ((string)order["status"], (string)order["custom_fields"]["To Branch"]));
        }

        /// <summary>
        /// Job 9 on the stock-in cart from Northwind Farms: the hardware scanner adds a seeded barcode and a second scan
        /// raises its quantity; on the scanning page an unknown barcode gets the app's message, and the same barcode opens
        /// its line at the cart's quantity, raised by one on Confirm; after the catalog search page and a scan whose lookup
        /// fails (the hamper's variation has no barcode) the hardware scanner still adds a simple product (Kitchen Towels),
        /// and the camera a product not yet in the cart (Paper Cups); the stored order holds what the rows show.
        /// </summary>
        [Fact]
        public void ScansAddAProductAndRepeatedScansRaiseItsQuantity()
        {
            using var run = AppRun.SignedInto();
            run.Send("tap tabIn", "Stock In");
            run.Send("tap Please select", Pages + "DestinationsPage");
            run.Send("tap Suppliers", "Northwind Farms");
            run.Send("tap LIST 0", Pages + "RootPage");
            run.Send("scan 9550000022119", "Canned Tuna | TUNA | Piece | 1  {");
            run.Send("scan 9550000022119", "Canned Tuna | TUNA | Piece | 2.0  {");
            run.Send("tap Scan", Pages + "NewProductScanningPage");
            run.Send("scan 9550000099999", "[dialog] alert | title: Product doesnt exist");
            run.Send("Close");
            run.Send("scan 9550000022119", "\"Canned Tuna TUNA 2\" [Popup");
            run.Send("tap btnIncreaseQuantity");
            run.Send("tap btnConfirm", Pages + "RootPage");
            run.WaitFor("Canned Tuna | TUNA | Piece | 3  {");
            Assert.Contains("list [listView]: 1 rows", run.Show());
            run.Send("tap Products", Pages + "Catalogs.ProductSelectionCatalogPage");
            run.Send("type txtSearchProduct x", Pages + "CatalogSearchPage");
            run.Send("type txtCatalogSearch milk", "[searchResultsListView]: 1 rows");
            run.Send("back", Pages + "Catalogs.ProductSelectionCatalogPage");
            run.Send("back", Pages + "RootPage");
            run.Send("scan HAMPER-PC", "[show] RootPage");
            run.Send("scan 9550000002081", "Kitchen Towels (2 rolls) | TOWEL-2 | Piece | 1  {");
            run.Send("tap Scan", Pages + "NewProductScanningPage");
            run.Send("scan 9550000022317", "\"Paper Cups CUP 0\" [Popup");
            run.Send("tap btnIncreaseQuantity");
            run.Send("tap btnConfirm", Pages + "RootPage");
            run.WaitFor("Paper Cups | CUP | Piece | 1  {");

            var seeded = run.State(Site, "orders").Count;
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");
            var order = (JObject)run.State(Site, "orders").Skip(seeded).Single();
            Assert.Equal(new[] { (2081, 1m), (2211, 3m), (2231, 1m) },
                order["line_items"].Select(l => ((int)l["product_id"], (decimal)l["quantity"])).OrderBy(l => l.Item1));
        }

        /// <summary>
        /// Job 10, a batch-tracked product (Northwind's Fresh Milk) out of Northwind HQ: batch B2611-01 typed on the batch
        /// page and B2612-01 (1) scanned through the batch page's Scan, B2612-01 (1 more) scanned while the line's popup
        /// is open; the stored order has a line per batch and each batch's stock at HQ falls.
        /// </summary>
        [Fact]
        public void TypedAndScannedBatchesReachTheStoredStockOut()
        {
            using var run = AppRun.SignedInto(address: "storekeeper@alvevo.example");
            run.Send("tap tabOut", "Stock Out");
            run.Send("tap Please select", Pages + "DestinationsPage");
            run.Send("tap Resources", "Northwind East Depot");
            run.Send("tap LIST 0", Pages + "RootPage");
            run.Send("tap Scan", Pages + "NewProductScanningPage");
            run.Send("scan 9550000024113", "[Popup");
            run.Send("tap btnConfirm", "Fresh Milk 1L | MILK | Piece | 0  {");
            run.Send("tap btnBatches 0", Pages + "NewBatchPage");
            run.Send("type txtBatchNumber B2611-01");
            run.Send("type txtBatchQuantity 2");
            run.Send("tap btnAddBatch", "B2611-01 | 2");
            run.Send("tap btnScanBarcode", "scanner [scannerView] scanning: True");
            run.Send("type txtScannedQuantity 1");
            run.Send("scan B2612-01", "B2612-01 1 Piece");
            run.Send("tap CONFIRM", "B2612-01 | 1");
            run.Send("tap btnConfirm", "Fresh Milk 1L | MILK | Piece | 3  {");
            run.Send("tap lblQuantity", "txtBatchNumber");
            run.Send("scan B2612-01", "text: \"B2612-01\"");
            run.Send("type txtBatchQuantity 1");
            run.Send("tap btnAddBatch");
            run.Send("tap btnConfirmQuantity", "Fresh Milk 1L | MILK | Piece | 4  {");

            var before = run.State(Site, "products");
            var seeded = run.State(Site, "orders").Count;
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock out");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");
            var order = (JObject)run.State(Site, "orders").Skip(seeded).Single();
            var batches = new[] { ("B2611-01", 2m), ("B2612-01", 2m) };
            Assert.Equal(batches, order["line_items"].Select(l => (BatchOf(l), (decimal)l["quantity"])));
            var after = run.State(Site, "products");
            Assert.All(batches, b => Assert.Equal(BatchStock(before, b.Item1) - b.Item2, BatchStock(after, b.Item1)));
        }

        /// <summary>
        /// Job 11 in Harbour Supplies (serial numbers on): a stock in of a serial-tracked radio from Harbour Farms, serial
        /// RAD-001 typed and RAD-002 scanned on the serial scanner page, RAD-001 scanned again is not listed twice; the
        /// stored order's line holds both serials and a quantity of 2.
        /// </summary>
        [Fact]
        public void TypedAndScannedSerialsReachTheStoredStockIn()
        {
            using var run = AppRun.SignedInto("Harbour Supplies");
            run.Send("tap tabIn", "Stock In");
            run.Send("tap Please select", Pages + "DestinationsPage");
            run.Send("tap Suppliers", "Harbour Farms");
            run.Send("tap LIST 0", Pages + "RootPage");
            run.Send("scan 8880000034111", "Handheld Radio VHF | RADIO | Unit | 1  {");
            run.Send("tap btnSerialNumbers 0", Pages + "NewSerialNumberPage");
            run.Send("tap btnScanBarcode", "scanner [scannerView] scanning: True");
            run.Send("type txtSerialNumber RAD-001");
            run.Send("tap btnAdd", "\"RAD-001\" [textSerialNumber]");
            run.Send("scan RAD-002", "\"RAD-002\" [textSerialNumber]");
            run.Send("scan RAD-001");
            run.Send("tap btnConfirm", Pages + "NewSerialNumberPage");
            run.WaitFor("2 / 1 Unit");
            run.Send("tap btnConfirm", "Handheld Radio VHF | RADIO | Unit | 2  {");

            var seeded = run.State(Harbour, "orders").Count;
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");
            var line = run.State(Harbour, "orders").Skip(seeded).Single()["line_items"].Single();
            Assert.Equal(2m, (decimal)line["quantity"]);
            Assert.Equal("RAD-001,RAD-002", (string)line["meta"].Single(m => (string)m["key"] == "serial_numbers")["value"]);
        }
    }
}
