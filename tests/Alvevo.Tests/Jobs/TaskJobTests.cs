using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// Jobs 17, 19, 21-25 and 31 as a user does them, through the launcher's input lines against the backend
    /// stand-in: signed in as the seeded manager (every inventory permission) and inside Northwind Traders.
    /// </summary>
    public class TaskJobTests
    {
        const string Pages = "[page] Alvevo.Arclight.Base.UI.Pages.";
        const string Site = "northwind.shop.example";

        /// <summary>
        /// Job 17: the seeded clerk (no assembly permission) has no Tasks tab; the manager opens Manufacture from it,
        /// picks the destination branch and the finished good (two hampers), whose bill of materials brings its
        /// components; Confirm is disabled with no finished good and at a quantity of 0, and with the components
        /// left at 0 it answers the code's message; filled (2 baskets, 4 tins) and confirmed, the site keeps the
        /// assembly and moves the stock at the destination.
        /// </summary>
        [Fact]
        public void AssemblyIsPostedAndMovesTheStockAtTheDestination()
        {
            using (var clerk = AppRun.SignedInto(address: "clerk@alvevo.example"))
            {
                clerk.Send("show", "[show] RootPage");
                Assert.DoesNotContain("[tabTasks]", clerk.Output);
            }

            using var run = AppRun.SignedInto();
            run.Send("tap Manufacture", Pages + "ManufacturePage");
            run.Send("tap btnConfirm", "[input] 'Confirm' is disabled");
            run.Send("tap Please select", Pages + "DestinationsPage");
            run.WaitFor("[1] Northwind HQ | NW-HQ");
            run.Send("tap Northwind HQ", Pages + "ManufacturePage");
            run.WaitFor("stacklayout \"Northwind HQ\"");
            run.Send("tap Add", Pages + "Catalogs.ProductSelectionCatalogPage");
            run.WaitFor("Gift Sets  {categorylistitemtemplate");
            run.Send("tap Gift Sets", "HAMPER | Piece | In Stock | Festive Gift Hamper");
            run.Send("tap btnSelectProduct 1", "[Popup]");
            run.Send("tap btnConfirmSelectedProduct", "[input] 'Confirm' is disabled");
            run.Send("type txtQuantity 2", "text: \"2\"");
            run.Send("tap btnConfirmSelectedProduct", Pages + "ManufacturePage");
            run.WaitFor("label \"Butter Cookies Tin\"");
            run.Send("tap btnSaveRawMaterials", "[dialogs] toast Raw materials are saved");
            run.Send("tap Confirm", "[dialog] alert | title: Error | message: Resolve error(s) before proceeding.");
            run.Send("OK");
            run.Send("tap btnEditFinishGood", "label \"2.00\" [lblFinishGoodQuantity]");
            run.Send("tap btnFillRemaining", "[dialog] alert | message: Do you want to transfer the balance");
            run.Send("OK", "text: \"4\"");
            run.Send("tap btnSaveRawMaterials", "[dialogs] toast Raw materials are saved");
            run.Send("tap Confirm", "[dialog] alert | title: Confirm stock item assembly");
            run.Send("Confirm", Pages + "InventoryOrderDetailsPage");
            run.Send("tap btnConfirmManufacture", "[dialog] alert | title: Confirm stock item assembly");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");

            var order = run.State(Site, "orders").OfType<JObject>().Single(o => (string)o["status"] == "temporary-stock-item-assembly");
            Assert.Equal("101", (string)order["custom_fields"]["To Branch"]);
            Assert.Equal(new[] { "HAMPER-PC 2", "BASKET-PC 2", "COOKIE-TIN 4" },
                order["line_items"].Select(l => $"{l["sku"]} {(decimal)l["quantity"]:0}"));
            var variations = run.State(Site, "products").SelectMany(p => p["variations"] ?? new JArray()).ToList();
            Assert.Equal(new[] { 4m, 8m, 26m }, new[] { "HAMPER-PC", "BASKET-PC", "COOKIE-TIN" }.Select(sku =>
                (decimal)variations.Single(v => (string)v["sku"] == sku)["inventory"].Single(i => (int)i["branch_id"] == 101)["stock_quantity"]));
        }

        /// <summary>
        /// Job 19: the sync manager measures the connection against the site's speed-test file (again on
        /// request), retries with nothing pending ("everything is uploaded") and downloads the catalog anew.
        /// </summary>
        [Fact]
        public void SyncManagerTestsTheSpeedRetriesAndDownloadsAgain()
        {
            const string speedTest = "GET shop.example/wp-content/speedtest.txt -> 200";
            using var run = AppRun.SignedInto(serverArgs: "--log");
            run.Send("tap tabSettings", "Sync Manager");
            run.Send("tap Sync Manager", Pages + "SyncManagerPage");
            run.WaitFor("label \"Good internet connection\"");
            Assert.Equal(1, Count(run.ServerOutput, speedTest));
            run.Send("tap btnSyncActions", "[btnRetryAllPending]");
            run.Send("tap btnRetryAllPending", "[dialogs] toast Everything is uploaded");
            run.Send("tap btnSyncActions", "[btnSpeedTest]");
            run.Send("tap btnSpeedTest", "label \"Good internet connection\"");
            Assert.True(SpinWait.SpinUntil(() => Count(run.ServerOutput, speedTest) == 2, 10_000), run.ServerOutput);
            var productFetches = Count(run.ServerOutput, "GET northwind.shop.example/wp-json/wc/v1/bo/products?");
            run.Send("tap Download", "[btnStartDownload]");
            run.Send("tap btnStartDownload", "label \"Downloading from cloud...\"");
            Assert.True(SpinWait.SpinUntil(() => Count(run.ServerOutput, "GET northwind.shop.example/wp-json/wc/v1/bo/products?") > productFetches, 10_000), run.ServerOutput);
        }

        /// <summary>
        /// Job 21: the scanner delays are checked (0 and a non-number are refused), the test scan reads what the camera sees, and
        /// the saved delays are still there after the app is started again.
        /// </summary>
        [Fact]
        public void ScannerSettingsAreKeptOverARestartAndTheTestScanReadsABarcode()
        {
            using var run = AppRun.SignedInto();
            run.Send("tap tabSettings", "Barcode scanner settings");
            run.Send("tap Barcode scanner settings", Pages + "ZxingBarcodeScannerSettingPage");
            run.Send("type txtDelayBetweenAnalyzing 0");
            run.Send("tap Scan", "[dialogs] toast Please ensure parameter is greater than 0.");
            run.Send("type txtDelayBetweenAnalyzing abc");
            run.Send("tap Scan", "[dialogs] toast Please ensure parameter input is a whole number.");
            run.Send("type txtDelayBetweenAnalyzing 40");
            run.Send("type txtInitialDelay 25");
            run.Send("tap Scan", Pages + "ZxingBarcodeScannerPage");
            run.Send("scan 9551000000011", "entry [txtScannedBarcode] placeholder: \"\" text: \"9551000000011\"");
            run.Send("tap SAVE", "[dialog] alert | title: Confirm | message: Do you want to save the barcode parameters settings?");
            run.Send("OK", Pages + "RootPage");

            run.Relaunch();
            run.WaitFor(Pages + "SuppliersPage");
            run.Send("tap Northwind Traders", Pages + "RootPage");
            run.Send("tap tabSettings", "Barcode scanner settings");
            run.Send("tap Barcode scanner settings", Pages + "ZxingBarcodeScannerSettingPage");
            run.WaitFor("entry [txtInitialDelay] placeholder: \"\" text: \"25\"");
            run.WaitFor("entry [txtDelayBetweenAnalyzing] placeholder: \"\" text: \"40\"");
        }

        /// <summary>
        /// Job 24: choosing Chinese in the language settings switches the app's culture - the trip list's dates
        /// follow it (the texts have no translations to follow) - and it is kept over a restart.
        /// </summary>
        [Fact]
        public void ChosenLanguageIsFollowedByThePagesAndKeptOverARestart()
        {
            using var run = AppRun.SignedInto();
            run.Send("tap tabSettings", "Language settings");
            run.Send("tap Language settings", Pages + "LanguageSettingsPage");
            run.Send("tap listView 1", "[dialogs] toast Language has been changed to 中文(简体)");
            run.Send("back", Pages + "RootPage");
            run.Send("tap tabTasks", "Trip Summary");
            run.Send("tap Trip Summary", Pages + "TripSummaryPage");
            var tripDate = System.DateTime.Now.ToString("dd MMMM yyyy", new System.Globalization.CultureInfo("zh-CN"));
            run.WaitFor("-2 | Ended | " + tripDate);

            run.Relaunch();
            run.WaitFor(Pages + "SuppliersPage");
            run.Send("tap Northwind Traders", Pages + "RootPage");
            run.Send("tap Trip Summary", Pages + "TripSummaryPage");
            run.WaitFor("-2 | Ended | " + tripDate);
        }

        /// <summary>
        /// Job 22: the user's own profile edited on the More tab is posted to the site (V3 customer update) and
        /// kept there; with no name at all (first name and company name emptied) Save sends nothing.
        /// </summary>
        [Fact]
        public void OwnProfileEditIsSavedOnTheServer()
        {
            using var run = AppRun.SignedInto();
            run.Send("tap tabSettings", "User Details");
            run.Send("tap User Details", Pages + "UserDetailsPage");
            run.Send("type txtFirstName");
            run.Send("type txtCompanyName");
            run.Send("tap btnSave");
            run.Send("show", "entry [txtFirstName] placeholder: \"\" text: \"\"");
            Assert.Equal("Maria", (string)Find(run.State(Site, "users"), "email", "manager@alvevo.example")["first_name"]);

            run.Send("type txtFirstName Mariam", "text: \"Mariam\"");
            run.Send("type txtCompanyName Northwind Traders", "text: \"Northwind Traders\"");
            run.Send("type txtCity Shah Alam", "text: \"Shah Alam\"");
            run.Send("tap btnSave", "[dialog] alert | message: Successfully saved user details");
            var saved = Find(run.State(Site, "users"), "email", "manager@alvevo.example");
            Assert.Equal("Mariam", (string)saved["first_name"]);
            Assert.Equal("Shah Alam", (string)saved["billing_address"]["city"]);
        }

        /// <summary>
        /// Job 23: the account's sub-users are listed from the site; one is added (after an address already in
        /// use is refused with the site's message) and one is edited, both kept on the site.
        /// </summary>
        [Fact]
        public void SubUsersAreListedAddedAndEditedOnTheServer()
        {
            using var run = AppRun.SignedInto();
            run.Send("tap tabSettings", "Sub User");
            run.Send("tap Sub User", Pages + "SubUserPage");
            run.WaitFor("label \"Tina Till\"");
            run.Send("tap btnAddSubUser", Pages + "UserDetailsPage | title: Add sub user");
            run.Send("type txtFirstName Uma");
            run.Send("type txtLastName Usher");
            run.Send("type txtEmail sam.store@alvevo.example");
            run.Send("tap btnSave", "[dialog] alert | title: Error | message: Sorry, that email address is already used!");
            run.Send("OK");
            run.Send("type txtEmail uma.usher@alvevo.example");
            run.Send("tap btnSave", "[dialog] alert | message: Sub user is created successfully");
            run.Send("OK", "label \"Uma Usher\"");
            run.Send("tap Tina Till", Pages + "UserDetailsPage");
            run.Send("type txtLastName Tillman");
            run.Send("tap btnSave", "[dialog] alert | message: Sub user is updated successfully");
            run.Send("OK", "label \"Tina Tillman\"");

            var subUsers = run.State(Site, "subusers");
            Assert.Equal(new[] { "Sam Store", "Tina Tillman", "Uma Usher" },
                subUsers.Select(u => $"{u["first_name"]} {u["last_name"]}").OrderBy(n => n));
            Assert.Equal(101, (int)Find(subUsers, "email", "uma.usher@alvevo.example")["account_id"]);
        }

        /// <summary>
        /// Job 25: Clear cache asks first (Cancel keeps everything), then shows the company list with the company's
        /// database emptied of its data (its branches); entering the company again syncs it from the site anew.
        /// (DialogJobTests checks what it deletes locally.)
        /// </summary>
        [Fact]
        public void ClearCacheShowsTheCompanyListAndEnteringSyncsAgain()
        {
            const string branchesFetched = "GET northwind.shop.example/wp-json/wp/v2/branches";
            using var run = AppRun.SignedInto(serverArgs: "--log");
            run.Send("tap tabSettings", "Clear cache");
            run.Send("tap Clear cache", "[dialog] alert | title: Clear cache");
            run.Send("Cancel", "[dialog] answered: (cancel)");
            run.Send("show", "[show] RootPage");
            Assert.True(SpinWait.SpinUntil(() => StoredBranches(run) > 0, 10_000));
            var fetchesBefore = Count(run.ServerOutput, branchesFetched);

            run.Send("tap Clear cache", "[dialog] alert | title: Clear cache");
            run.Send("OK", Pages + "SuppliersPage");
            var branches = -1;
            SpinWait.SpinUntil(() => (branches = StoredBranches(run)) >= 0, 10_000);
            Assert.Equal(0, branches);
            run.Send("tap Northwind Traders", Pages + "RootPage");
            run.Send("tap tabSettings", "label \"Northwind Traders\" [textSupplierName]");
            Assert.True(SpinWait.SpinUntil(() => Count(run.ServerOutput, branchesFetched) > fetchesBefore, 10_000), run.ServerOutput);
            Assert.True(SpinWait.SpinUntil(() => StoredBranches(run) > 0, 10_000));
        }

        static int Count(string text, string part) => text.Split(part).Length - 1;

        /// <summary>The branches in Northwind's database as the app has it on disk (read from a copy of its files, which the app keeps open; -1 while they are being written).</summary>
        static int StoredBranches(AppRun run)
        {
            var copy = System.IO.Path.Combine(run.Folder, "copy-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(copy);
            try
            {
                foreach (var file in System.IO.Directory.GetFiles(System.IO.Path.Combine(run.Folder, "Documents", "northwind")))
                    System.IO.File.Copy(file, System.IO.Path.Combine(copy, System.IO.Path.GetFileName(file)));
                using var database = new LiteDB.LiteDatabase(System.IO.Path.Combine(copy, "LiteCacheV4.db"));
                return database.GetCollection("wpb").Count();
            }
            catch (System.Exception)
            {
                return -1;
            }
            finally
            {
                System.IO.Directory.Delete(copy, true);
            }
        }

        /// <summary>
        /// Job 31: the Tasks tab's trip summary lists the seeded trips of the user's agent code; a trip opens with its
        /// documents. A trip started there takes the day's next number: the stock in posted during it carries its
        /// Trip ID on the server, and once ended the summary lists it with its total.
        /// </summary>
        [Fact]
        public void TripsAndTheirDocumentsComeFromTheServer()
        {
            var tripId = "AG1-" + System.DateTime.Now.ToString("yyyyMMdd") + "-3";
            using var run = AppRun.SignedInto();
            run.Send("tap Trip Summary", Pages + "TripSummaryPage");
            run.WaitFor("list [textOrderItems]: 2 rows");
            run.WaitFor("Trip ID AG1-" + System.DateTime.Now.ToString("yyyyMMdd") + "-2 | Ended");
            run.WaitFor("-1 | Ended | ");
            run.Send("tap textOrderItems 1", Pages + "TripSummaryDetailPage | title: Trip ID AG1-");
            run.WaitFor("label \"Dan Driver\"");
            run.WaitFor("label \"2 - RM200.50\"");
            run.WaitFor("[0] 3002 | processing");

            run.Send("back", Pages + "TripSummaryPage");
            run.Send("back", Pages + "RootPage");
            run.Send("tap btnStartEndTrip", "label \"Start A Trip\"");
            run.Send("tap Confirm");
            run.StockInFromNorthwindFarmsDairy(3, 2);
            var seeded = run.State(Site, "orders").Count;
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");
            var order = run.State(Site, "orders").Skip(seeded).Single();
            Assert.Equal(tripId, (string)order["custom_fields"]["Trip ID"]);

            run.Send("tap btnDone", Pages + "RootPage");
            run.Send("tap tabTasks", "[btnStartEndTrip]");
            run.Send("tap btnStartEndTrip", "label \"End a Trip\"");
            run.Send("tap Confirm", "button \"Later\"");
            run.Send("tap Later");
            run.Send("tap Trip Summary", Pages + "TripSummaryPage");
            Assert.EndsWith("| RM0.00", run.WaitFor("Trip ID " + tripId + " | Ended | ").TrimEnd());
        }

        static JObject Find(JArray records, string field, string value) =>
            records.OfType<JObject>().SingleOrDefault(r => (string)r[field] == value);
    }
}
