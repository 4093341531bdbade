using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// Jobs 7, 13-16 and 18 as a user does them, through the launcher's input lines against the backend
    /// stand-in: signed in as the seeded manager inside Northwind Traders, over the documents and stock counts
    /// of Data/40-documents.json.
    /// </summary>
    public class DocumentJobTests
    {
        const string Pages = "[page] Alvevo.Arclight.Base.UI.Pages.";
        const string Site = "northwind.shop.example";

        /// <summary>Waits (the app's background loads printing nothing) until the page shown has the text.</summary>
        static string Shown(AppRun run, string text, int tries = 20)
        {
            for (var i = 0; ; i++)
            {
                run.Send("show");
                try
                {
                    return run.WaitFor(text, TimeSpan.FromSeconds(4));
                }
                catch (TimeoutException) when (i < tries)
                {
                }
            }
        }

        /// <summary>
        /// Waits for a History group's list after its load more. The list's first scroll to its end can come while its
        /// first page is still being fetched, and that load more asks for the first page again; as a user would, the
        /// test then opens another group and comes back.
        /// </summary>
        static void ShownAfterLoadMore(AppRun run, string group, string other, string text)
        {
            for (var i = 0; ; i++)
            {
                try
                {
                    Shown(run, text, 6);
                    return;
                }
                catch (TimeoutException) when (i < 3)
                {
                    run.Send("tap " + other);
                    run.Send("tap " + group);
                }
            }
        }

        static JObject Find(JArray records, int id) => records.OfType<JObject>().Single(r => (int)r["id"] == id);

        /// <summary>
        /// Job 7: the purchase order PO-4012 is picked on the stock in's documents page (a Confirm with none picked
        /// first keeps the page) and its lines fill the cart;
        /// 3 of its 7 Soy Sauce are received and nothing of the cans: the server keeps the received quantities on
        /// that document (no new order), now goods received, and the branch's stock rises by 3; History's Stock In
        /// lists it so (job 15: a document of this run).
        /// </summary>
        [Fact]
        public void APurchaseOrderIsPartlyReceivedIntoItsOwnDocument()
        {
            using var run = AppRun.SignedInto(serverArgs: "--log");
            run.Send("tap tabIn", "Stock In");
            run.Send("tap Document");
            run.Send("tap documentField", Pages + "History.HistoryPage");
            Shown(run, "#4012 / PO-4012");
            run.Send("tap btnConfirmDocuments"); // nothing picked yet: the page stays
            run.Send("tap LIST 0");
            Shown(run, "[chkSelectDocument] on");
            run.Send("tap btnConfirmDocuments", Pages + "RootPage");
            Shown(run, "Soft Drink Cans | SODA | Piece | 0");
            var before = run.State(Site, "products");
            var orders = run.State(Site, "orders").Count;

            run.Send("tap lblQuantity 0", "txtQuantity");
            run.Send("type txtQuantity 3");
            run.Send("tap btnConfirmQuantity");
            Shown(run, "Soy Sauce | SOY | Piece | 3");
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");

            var document = Find(run.State(Site, "orders"), 4012);
            Assert.Equal("goods-received", (string)document["status"]);
            Assert.Equal(new[] { 3m, 0m }, document["line_items"].Select(l => (decimal)l["partial_order_details"].Single()["received_quantity"]));
            Assert.Equal(orders, run.State(Site, "orders").Count);
            Assert.Equal(Stock(before, 2221) + 3, Stock(run.State(Site, "products"), 2221));

            run.Send("tap Done", Pages + "RootPage");
            run.Send("tap tabHistory");
            run.Send("tap Stock In");
            Shown(run, "4012 | goods-received");
        }

        /// <summary>
        /// Job 7 with stock-in overfulfilment and document transfers on: 9 Soy Sauce received against PO-4012's 7 keep 7
        /// on the document's line and put the 2 more on a line of their own; confirmed, the goods received document the
        /// server stores holds both lines.
        /// </summary>
        [Fact]
        public void AQuantityAboveThePurchaseOrdersGoesOnALineOfItsOwnAndIsReceived()
        {
            using var run = AppRun.SignedInto(serverArgs: "--data \"" + AppRun.Seed("90-overfulfil.json", "{ \"sites\": { \"" + Site + "\": { \"cloudSettings\": [ { \"id\": \"cloud\", "
                + "\"settings-stock\": { \"enable_stock_in_overfulfillment\": true }, \"ordering\": { \"enable_document_transfers\": true } } ] } } }") + "\"");
            run.Send("tap tabIn", "Stock In");
            run.Send("tap Document");
            run.Send("tap documentField", Pages + "History.HistoryPage");
            Shown(run, "#4012 / PO-4012");
            run.Send("tap LIST 0");
            Shown(run, "[chkSelectDocument] on");
            run.Send("tap btnConfirmDocuments", Pages + "RootPage");
            Shown(run, "Soft Drink Cans | SODA | Piece | 0");

            run.Send("tap lblQuantity 0", "txtQuantity");
            run.Send("type txtQuantity 9");
            run.Send("tap btnConfirmQuantity");
            Shown(run, "Soy Sauce | SOY | Piece | 2  {");
            Assert.Contains("Soy Sauce | SOY | Piece | 7  {", run.Show());
            var seeded = run.State(Site, "orders").Count;
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");

            var received = run.State(Site, "orders").Skip(seeded).Single();
            Assert.Equal("goods-received", (string)received["status"]);
            Assert.Equal(new[] { (2221, 7m), (2221, 2m) }, received["line_items"].Select(l => ((int)l["product_id"], (decimal)l["quantity"])));
        }

        /// <summary>
        /// Jobs 7 and 9 with scanning forced during pickup: PO-4012 picked on the stock in's documents page, its Soy Sauce
        /// scanned three times on the scanning page counts up to 3 in the popup, and Confirm puts 3 on its row.
        /// </summary>
        [Fact]
        public void RepeatedScansOfADocumentsProductAddUpWhenScanningIsForced()
        {
            using var run = AppRun.SignedInto(serverArgs: "--data \"" + AppRun.Seed("90-force-scanning.json", "{ \"sites\": { \"" + Site + "\": { \"cloudSettings\": [ { \"id\": \"cloud\", "
                + "\"settings-stock\": { \"force_scanning_during_pickup\": true } } ] } } }") + "\"");
            run.Send("tap tabIn", "Stock In");
            run.Send("tap Document");
            run.Send("tap documentField", Pages + "History.HistoryPage");
            Shown(run, "#4012 / PO-4012");
            run.Send("tap LIST 0");
            Shown(run, "[chkSelectDocument] on");
            run.Send("tap btnConfirmDocuments", Pages + "RootPage");
            Shown(run, "Soy Sauce | SOY | Piece | 0");

            run.Send("tap Scan", Pages + "NewProductScanningPage");
            foreach (var count in new[] { 1, 2, 3 })
                run.Send("scan 9550000022218", $"\"Soy Sauce SOY {count}\" [Popup");
            run.Send("tap btnConfirm", Pages + "RootPage");
            Shown(run, "Soy Sauce | SOY | Piece | 3");
        }

        /// <summary>
        /// Job 7 from and to a location: the transfer requests TR-4001 and TR-4002 picked together on the stock out's
        /// page fill the cart (their Soy Sauce in one row) and are shipped in full: the server keeps both picked by the
        /// manager and stores the pick list with the shipped quantities. Then the transfer note TN-4011 picked on the
        /// stock in's documents page fills the cart from the East Depot and is received in full: it is transfer received
        /// on the server and HQ's stock rises by its lines. History (job 15) still lists the server's documents: the
        /// pick list stored without a customer does not break the site's document list.
        /// </summary>
        [Fact]
        public void ATransferNoteIsReceivedAndTransferRequestsAreShippedTogether()
        {
            using var run = AppRun.SignedInto(serverArgs: "--log");
            run.Send("tap tabOut", "Stock Out");
            run.Send("tap Document");
            run.Send("tap documentField", Pages + "History.HistoryPage");
            run.Send("tap To Location");
            Shown(run, "#4002 / TR-4002");
            run.Send("tap LIST 0");
            run.Send("tap LIST 1");
            Shown(run, "TR-4002  {checkbox \"\" [chkSelectDocument] on}");
            run.Send("tap btnConfirmDocuments", Pages + "RootPage");
            Shown(run, "Paper Cups | CUP | Piece | 0");
            foreach (var (row, line, quantity) in new[] { (0, "Canned Tuna | TUNA", 10), (1, "Soy Sauce | SOY", 10), (2, "Paper Cups | CUP", 8) })
            {
                run.Send($"tap lblQuantity {row}", "txtQuantity");
                run.Send("type txtQuantity " + quantity);
                run.Send("tap btnConfirmQuantity", $"{line} | Piece | {quantity}  {{");
            }
            var seeded = run.State(Site, "orders").Count;
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock out");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");

            var orders = run.State(Site, "orders");
            Assert.All(new[] { 4001, 4002 }, id => Assert.Equal(("True", "101"),
                ((string)Find(orders, id)["custom_fields"]["Is Picking Completed"], (string)Find(orders, id)["custom_fields"]["Picked Up By ID"])));
            var pickList = orders.Skip(seeded).Single();
            Assert.Equal("pick-list", (string)pickList["status"]);
            Assert.Equal(new[] { (2211, 10m), (2221, 10m), (2231, 8m) },
                pickList["line_items"].Select(l => ((int)l["product_id"], (decimal)l["partial_order_details"].Single()["shipped_quantity"])));

            run.Send("tap Done", Pages + "RootPage");
            run.Send("tap tabIn", "Stock In");
            run.Send("tap Document");
            run.Send("tap documentField", Pages + "History.HistoryPage");
            run.Send("tap From Location");
            Shown(run, "[0] Order id text 4011");
            run.Send("tap LIST 0");
            Shown(run, "TN-4011  {checkbox \"\" [chkSelectDocument] on}");
            run.Send("tap btnConfirmDocuments", Pages + "RootPage");
            Shown(run, "Paper Cups | CUP | Piece | 0");
            var cart = run.Show();
            Assert.Contains("\"Northwind East Depot\"", cart);
            Assert.Contains("\"4011\" [documentField]", cart);
            foreach (var (row, line, quantity) in new[] { (0, "Canned Tuna | TUNA", 5), (1, "Paper Cups | CUP", 3) })
            {
                run.Send($"tap lblQuantity {row}", "txtQuantity");
                run.Send("type txtQuantity " + quantity);
                run.Send("tap btnConfirmQuantity", $"{line} | Piece | {quantity}  {{");
            }
            var before = run.State(Site, "products");
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");

            var note = Find(run.State(Site, "orders"), 4011);
            Assert.Equal("transfer-received", (string)note["status"]);
            Assert.Equal(new[] { 5m, 3m }, note["line_items"].Select(l => (decimal)l["partial_order_details"].Single()["received_quantity"]));
            var after = run.State(Site, "products");
            Assert.Equal((Stock(before, 2211) + 5, Stock(before, 2231) + 3), (Stock(after, 2211), Stock(after, 2231)));

            run.Send("tap Done", Pages + "RootPage");
            run.Send("tap tabHistory");
            Shown(run, "#5001 / SO-05001");
            Assert.Matches(@"bo/orders\?to_compress=true&rep_id=101&\S*status=stock-issue\S* -> 200", run.ServerOutput);
        }

        /// <summary>The stock a variation holds at Northwind HQ in the server's products.</summary>
        static decimal Stock(JArray products, int variationId) => products.SelectMany(p => p["variations"] ?? new JArray())
            .Single(v => (int)v["id"] == variationId)["inventory"].Where(i => (int)i["branch_id"] == 101).Sum(i => (decimal)i["stock_quantity"]);

        /// <summary>
        /// Job 15: the History tab lists the manager's stock out documents from the server, the second page of
        /// them too (55 seeded, 50 a page); a search by document number asks the server for that number; the
        /// Stock In and Stock Count groups list theirs; the filters open and Cancel closes them.
        /// </summary>
        [Fact]
        public void HistoryListsEachTypeFromTheServerWithSearchAndLoadMore()
        {
            using var run = AppRun.SignedInto(serverArgs: "--log");
            run.Send("tap tabHistory");
            ShownAfterLoadMore(run, "Stock Out", "Stock Count", "list [orderListView]: 56 rows");
            Assert.Contains("created_at_max=2026-11-27T09%3A00%3A00Z&limit=50", run.ServerOutput);

            run.Send("tap Stock In");
            ShownAfterLoadMore(run, "Stock In", "Stock Count", "list [orderListView]: 55 rows");
            run.Send("tap Filter");
            Shown(run, "btnSelectgoods-received");
            run.Send("tap Cancel");
            for (var i = 0; run.Show().Contains("btnSelectgoods-received"); i++) // the pages printed before it first
                Assert.True(i < 5, "Cancel left the filters open");
            run.Send("tap Stock Count");
            Shown(run, "#301 | Started | Northwind HQ");

            run.Send("tap Stock Out");
            run.Send("type txtSearchHistory SO-05003");
            Shown(run, "list [orderListView]: 1 rows");
            run.WaitFor("#5003 / SO-05003");
            Assert.Contains("to_compress=false&rep_id=101&number=SO-05003", run.ServerOutput);
        }

        /// <summary>
        /// Job 13: the Count tab lists each branch with its count; starting one at the East Depot creates it on
        /// the server, cancelling the HQ one cancels it there, and a start the user declines sends nothing.
        /// </summary>
        [Fact]
        public void StockCountsStartAndCancelOnTheServer()
        {
            using var run = AppRun.SignedInto(serverArgs: "--log");
            run.Send("tap tabCount");
            Shown(run, "NW-HQ | Northwind HQ | started");

            run.Send("tap btnStartStockCount 0", "[dialog] alert | title: Count");
            run.Send("Cancel");
            run.Send("tap btnCancelStockCount 1", "[dialog] alert | title: Count");
            run.Send("OK");
            Shown(run, "NW-HQ | Northwind HQ | cancelled");
            Assert.Equal(4, run.State(Site, "stock_take_events").Count);

            run.Send("tap btnStartStockCount 0", "[dialog] alert | title: Count");
            run.Send("OK");
            Shown(run, "NW-EAST | Northwind East Depot | started");

            var events = run.State(Site, "stock_take_events");
            Assert.Equal("cancelled", (string)Find(events, 301)["status"]);
            var started = events.OfType<JObject>().Single(e => (int)e["id"] > 301);
            Assert.Equal((102, 101, "started"), ((int)started["branch_id"], (int)started["supervisor_id"], (string)started["status"]));
            Assert.Equal(new[] { "301 cancelled", started["id"] + " started" },
                run.State(Site, "stock_take_event_updates").Select(u => u["event_id"] + " " + u["status"]).OrderBy(s => s));
        }

        /// <summary>
        /// Job 14: the HQ count in progress is opened, two products counted from the catalog (7, one damaged, then 4:
        /// Save closes the popup, which then shows the second product), another scanned twice by the hardware scanner
        /// (2), one of them marked damaged with a photo from the gallery, which opens in the image view; the count
        /// approved: the server keeps the counted lines, the uploaded photo on its line and the approval.
        /// </summary>
        [Fact]
        public void CountedLinesAreSubmittedAndTheCountApproved()
        {
            var photo = Path.Combine(TestEnvironment.Root, "damaged.jpg");
            using (var bitmap = new SkiaSharp.SKBitmap(4, 4))
            using (var data = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80))
                File.WriteAllBytes(photo, data.ToArray());
            Environment.SetEnvironmentVariable("ALVEVO_PICK_PHOTO", photo);
            using var run = AppRun.SignedInto(serverArgs: "--log");
            run.Send("tap tabCount");
            Shown(run, "NW-HQ | Northwind HQ | started");
            run.Send("tap LIST 1", Pages + "StockCountDetailsPage");
            run.Send("tap btnAddProducts", Pages + "Catalogs.ProductStockCountCatalogPage");
            run.Send("tap Groceries");
            Shown(run, "BREAD | Bread Loaf");
            run.Send("tap btnSelectProduct 0");
            Shown(run, "txtStockCountQuantity");
            run.Send("type txtStockCountQuantity 7");
            run.Send("type txtStockCountDamagedQuantity 1");
            run.Send("tap btnSave");
            for (var i = 0; run.Show().Contains("txtStockCountQuantity"); i++) // the pages printed before it first
                Assert.True(i < 5, "Save left the popup open");
            run.Send("tap btnSelectProduct 1");
            Shown(run, "label \"Canned Beans\"");
            run.Send("type txtStockCountQuantity 4");
            run.Send("tap btnSave");
            run.Send("tap btnGoToStockCountCart", Pages + "StockCountDetailsPage");
            Shown(run, "Bread Loaf | BREAD | Piece | 7");
            Shown(run, "Canned Beans | BEANS | Piece | 4");

            run.Send("scan 9550000022119");
            Shown(run, "Canned Tuna | TUNA | Piece | 1");
            run.Send("scan 9550000022119");
            Shown(run, "Canned Tuna | TUNA | Piece | 2");
            run.Send("tap btnEditItem 0", "txtStockCountDamagedQuantity");
            run.Send("type txtStockCountDamagedQuantity 1");
            run.Send("tap Additional information", "btnAttachments");
            run.Send("tap btnAttachments", "btnSelectPhoto");
            run.Send("tap btnSelectPhoto", "imgDamagedItemPhoto");
            run.Send("tap imgDamagedItemPhoto", Pages + "ViewImageAttachmentPage");
            run.Send("back", Pages + "StockCountDetailsPage");
            run.Send("tap btnSave");
            run.Send("tap btnApprove", "[dialog] alert | message: Confirm approve stock count message");
            run.Send("OK");
            run.WaitFor("[dialogs] toast Stock Count Approved");

            var counted = run.State(Site, "stock_take_event_items").OfType<JObject>().Where(i => (int)i["id"] > 7003).ToList();
            Assert.All(counted, i => Assert.Equal(301, (int)i["event_id"]));
            Assert.Equal(new[] { (2211, 2m, 1m), (2291, 4m, 0m), (2461, 7m, 1m) }, counted.Select(i => ((int)i["product_id"], (decimal)i["quantity"], (decimal)i["damaged_quantity"])).OrderBy(i => i));
            var image = counted.Single(i => (int)i["product_id"] == 2211)["damaged_item_images"].Single();
            Assert.Equal((string)run.State(Site, "media").Last()["source_url"], (string)image["src"]);
            Assert.Equal("approved", (string)Find(run.State(Site, "stock_take_events"), 301)["status"]);
            Assert.Contains(run.State(Site, "stock_take_event_updates"), u => (int)u["event_id"] == 301 && (string)u["status"] == "approved");
        }

        /// <summary>
        /// Job 16: a history document opens with its notes from the server and its lines; its PDF is built
        /// (a real file, shared from the viewer) and it prints to the BLE printer, whose bytes are ESC/POS; back
        /// returns to History, which opens the next document.
        /// </summary>
        [Fact]
        public void DocumentShowsNotesBuildsAPdfAndPrints()
        {
            Environment.SetEnvironmentVariable("ALVEVO_BLE_DEVICES", "RPP300-Docs");
            using var run = AppRun.SignedInto(serverArgs: "--log");
            run.Send("tap tabHistory");
            Shown(run, "#5000 / SO-05000");
            run.Send("tap LIST 1", Pages + "InventoryOrderDetailsPage");
            Shown(run, "Collected at the back door by the East Depot van.");
            run.WaitFor("Canned Tuna | 1");
            Assert.Contains("GET northwind.shop.example/wc-api/v3/orders/5000/notes -> 200", run.ServerOutput);

            run.Send("tap PDF", Pages + "PdfViewerPage");
            Shown(run, "PDF, 1 page(s)");
            run.Send("tap btnOverflowMenu");
            var shared = run.Send("tap SHARE", "[device] Share.File [pdfFile] ");
            var pdf = shared.Substring(shared.LastIndexOf(' ') + 1).Trim();
            Assert.Equal("%PDF", File.ReadAllText(pdf).Substring(0, 4));

            run.Send("back", Pages + "InventoryOrderDetailsPage");
            run.Send("tap Print");
            run.WaitFor("[dialogs] toast Printing complete");
            var bytes = File.ReadAllBytes(Path.Combine(run.DataDir, "ble", "RPP300-Docs.bin"));
            Assert.Equal(new byte[] { 0x1B, 0x21 }, bytes.Take(2));
            Assert.Contains("Order #5000", System.Text.Encoding.ASCII.GetString(bytes));

            run.Send("back", Pages + "RootPage");
            Shown(run, "[tabHistory] (selected)");
            run.Send("tap LIST 2", Pages + "InventoryOrderDetailsPage");
            Shown(run, "SO-05001");
        }

        /// <summary>
        /// Job 16: a user who refuses the Bluetooth permission still gets an answer from Print: the refused request
        /// ends the wait for it, and the print goes on by the other path.
        /// </summary>
        [Fact]
        public void PrintEndsWhenBluetoothPermissionIsRefused()
        {
            Environment.SetEnvironmentVariable("ALVEVO_BLE_DEVICES", "RPP300-Docs");
            Environment.SetEnvironmentVariable("ALVEVO_DENIED_PERMISSIONS", "android.permission.BLUETOOTH_CONNECT");
            AppRun run;
            try
            {
                run = AppRun.SignedInto();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ALVEVO_DENIED_PERMISSIONS", null);
            }
            using (run)
            {
                run.Send("tap tabHistory");
                Shown(run, "#5000 / SO-05000");
                run.Send("tap LIST 1", Pages + "InventoryOrderDetailsPage");
                run.Send("tap Print");
                run.WaitFor("[dialogs] toast Printing complete");
            }
        }

        /// <summary>
        /// Job 18: a pushed order lands in the inbox with its count; tapping it opens that order, read from the
        /// server.
        /// </summary>
        [Fact]
        public void PushedOrderOpensFromTheInbox()
        {
            using var run = AppRun.SignedInto(serverArgs: "--log");
            run.Send("tap tabIn", "Stock In");
            run.Send("push {\"message\":\"[NW] Order 5003 is ready\",\"target_subdomain\":\"northwind\",\"target_view\":\"order\",\"target_order_id\":\"5003\"}");
            Shown(run, "sfbadgeview \"Notifications 1\"");
            run.Send("tap Notifications", Pages + "PushNotificationsPage");
            Shown(run, "[NW] Order 5003 is ready");
            run.Send("tap order 0", Pages + "OrderPage | title: #5003 / SO-05003");
            Assert.Contains("GET northwind.shop.example/wc-api/v3/orders/5003 -> 200", run.ServerOutput);
        }
    }
}
