using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// Jobs 20 and 19 as a user does them, through the launcher's input lines against the backend stand-in: offline
    /// mode switched on and off on the Settings tab, signed in as the seeded manager inside Northwind Traders.
    /// </summary>
    public class OfflineJobTests
    {
        const string Pages = "[page] Alvevo.Arclight.Base.UI.Pages.";
        const string Site = "northwind.shop.example";

        static void ToggleOfflineMode(AppRun run, string nowIs)
        {
            run.Send("tap tabSettings", "[btnToggleOfflineMode]");
            run.Send("tap btnToggleOfflineMode", "[dialogs] toast Offline mode is now " + nowIs);
        }

        /// <summary>
        /// Job 20, the stock cart: it asks for no pending copy, so with offline mode on a confirmed stock in gets
        /// the no-internet message, nothing reaches the server and the cart keeps its line; with offline mode
        /// off the same cart is confirmed and the server stores the order.
        /// </summary>
        [Fact]
        public void AStockInConfirmedInOfflineModeIsKeptInTheCartAndStoredOnceBackOnline()
        {
            using var run = AppRun.SignedInto();
            run.StockInFromNorthwindFarmsDairy(3);
            ToggleOfflineMode(run, "on");

            var seeded = run.State(Site, "orders").Count;
            run.Send("tap tabIn", "[btnConfirm]");
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Confirm", "[dialog] alert | title: No Internet Connection");
            run.Send("OK", "[dialog] answered");
            Assert.Equal(seeded, run.State(Site, "orders").Count);
            Assert.Contains("Butter 250g | BUTTER | Piece | 3", run.Show());

            ToggleOfflineMode(run, "off");
            run.Send("tap tabIn", "[btnConfirm]");
            run.Send("tap btnConfirm", "[dialog] alert | title: Confirm stock in");
            run.Send("Confirm", Pages + "SuccessfulStockOperationPage");
            var order = run.State(Site, "orders").Skip(seeded).Single();
            Assert.Equal(new[] { ("Butter 250g", 3m) }, order["line_items"].Select(l => ((string)l["name"], (decimal)l["quantity"])));
        }

        /// <summary>
        /// Jobs 20 and 19, the offline queue: a product counted at the HQ count, whose approval in offline mode
        /// is queued (nothing reaches the server, the branch shows the pending count) and listed as pending by
        /// the sync manager; with offline mode off the background upload replaces the open count with a new one
        /// carrying the counted line, approved, and the list empties.
        /// </summary>
        [Fact]
        public void AStockCountApprovedOfflineIsListedAsPendingAndUploadedBackOnline()
        {
            using var run = AppRun.SignedInto();
            run.Send("tap tabCount");
            Shown(run, "NW-HQ | Northwind HQ | started");
            run.Send("tap LIST 1", Pages + "StockCountDetailsPage");
            run.Send("tap btnAddProducts", Pages + "Catalogs.ProductStockCountCatalogPage");
            run.Send("tap Groceries");
            Shown(run, "BREAD | Bread Loaf");
            run.Send("tap btnSelectProduct 0");
            Shown(run, "txtStockCountQuantity");
            run.Send("type txtStockCountQuantity 7");
            run.Send("tap btnSave");
            run.Send("tap btnGoToStockCountCart", Pages + "StockCountDetailsPage");
            Shown(run, "Bread Loaf | BREAD | Piece | 7");
            run.Send("back", Pages + "RootPage");
            ToggleOfflineMode(run, "on");

            var seeded = run.State(Site, "stock_take_events").Count;
            run.Send("tap tabCount");
            run.Send("tap LIST 1", Pages + "StockCountDetailsPage");
            run.Send("tap btnApprove", "[dialog] alert | message: Confirm approve stock count message");
            run.Send("OK", "[dialog] alert | title: No Internet Connection");
            run.Send("OK", Pages + "RootPage");
            Shown(run, "NW-HQ | Northwind HQ | pending");
            Assert.Equal(seeded, run.State(Site, "stock_take_events").Count);

            run.Send("tap tabSettings", "Sync Manager");
            run.Send("tap Sync Manager", Pages + "SyncManagerPage");
            run.WaitFor("label \"1 Item\"");
            Assert.EndsWith("| Pending", run.WaitFor("[0] Count | Northwind HQ(1 items) | "));
            run.Send("back", Pages + "RootPage");

            ToggleOfflineMode(run, "off");
            Assert.True(SpinWait.SpinUntil(() => run.State(Site, "stock_take_events").Skip(seeded).Any(e => (string)e["status"] == "approved"), 30_000), run.Output);
            var uploaded = run.State(Site, "stock_take_events").Skip(seeded).Single();
            Assert.Equal(101, (int)uploaded["branch_id"]);
            var line = run.State(Site, "stock_take_event_items").Single(i => (int)i["event_id"] == (int)uploaded["id"]);
            Assert.Equal(7m, (decimal)line["quantity"]);
            run.Send("tap Sync Manager", Pages + "SyncManagerPage");
            run.WaitFor("label \"0 Items\"");
        }

        /// <summary>Sends show until the page holds text (lists fill in the background).</summary>
        static void Shown(AppRun run, string text)
        {
            for (var i = 0; ; i++)
            {
                run.Send("show");
                try
                {
                    run.WaitFor(text, TimeSpan.FromSeconds(4));
                    return;
                }
                catch (TimeoutException) when (i < 20)
                {
                }
            }
        }
    }
}
