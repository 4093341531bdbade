using System.IO;
using System.Linq;
using Xunit;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// Jobs 1, 2, 3, 29 and 30 (shared/JOBS.md) as a user does them: the launcher process with the backend
    /// stand-in server (AppRun), signing in with the code the server emails.
    /// </summary>
    public class SignInJobTests
    {
        /// <summary>
        /// Used as theory data below: the first address expects the tasks tab after entering a
        /// company, the second does not.
        /// </summary>
        const string Manager = "manager@alvevo.example";
        const string Clerk = "clerk@alvevo.example";
        const string SuppliersPage = "[page] Alvevo.Arclight.Base.UI.Pages.SuppliersPage";
        const string SignInPage = "[page] Alvevo.Arclight.Base.UI.Pages.SignInPage";

        [Fact]
        public void SignInWithEmailedCodeRefusesAWrongCode()
        {
            using var run = AppRun.Start();
            run.Send("tap Sign in with email", "[page] Alvevo.Arclight.Base.UI.Pages.SignInWithEmailPage");
            run.Send("type Email " + Manager);
            run.Send("tap Send verification code");
            var code = run.Code(Manager);
            // Types a code that cannot match the emailed one: "1111" when the emailed code is
            // "0000", otherwise "0000".
            run.Send("type txtVerificationCode " + (code == "0000" ? "1111" : "0000"));
            run.Send("tap Sign in", "[dialog] alert | message: The verification code should be");
            // Answers the wrong-code alert so the same page can be retried with the real code.
            run.Send("1");
            run.Send("type txtVerificationCode " + code);
            run.Send("tap Sign in", SuppliersPage);
            run.WaitFor("[dialog] alert | title: New updates");
            // Answers the updates alert so the company list can be read.
            run.Send("2");

            var page = run.Show();
            Assert.Contains("Alvevo Stores | Northwind Traders", page);
            Assert.Contains("Alvevo Stores | Harbour Supplies", page);
            // A stored token and a RegisterForPushes call for the address show the sign-in reached
            // the backend.
            Assert.Contains(run.State("mobile-backend.example", "tokens"), t => (string)t["emailOrPhone"] == Manager);
            Assert.Contains(run.State("mobile-backend.example", "pushes"), p => (string)p["api"] == "RegisterForPushes" && (string)p["user"] == Manager);
        }

        [Fact]
        public void UnknownAddressIsNotSignedIn()
        {
            using var run = AppRun.Start();
            run.Send("tap Sign in with email", "[page] Alvevo.Arclight.Base.UI.Pages.SignInWithEmailPage");
            run.Send("type Email nobody@alvevo.example");
            run.Send("tap Send verification code");
            run.Send("type txtVerificationCode " + run.Code("nobody@alvevo.example"));
            // An unknown address stays on the sign-in page, and the company list must never appear
            // anywhere in the output.
            run.Send("tap Sign in", SignInPage);
            run.WaitFor("[dialog] alert | message: Inventory user not found");

            Assert.DoesNotContain(SuppliersPage, run.Output);
        }

        [Fact]
        public void CompanyListSearchesAndOpensReleaseNotes()
        {
            using var run = AppRun.Start();
            run.Send("tap Sign in with email", "[page] Alvevo.Arclight.Base.UI.Pages.SignInWithEmailPage");
            run.Send("type Email " + Manager);
            run.Send("tap Send verification code");
            run.Send("type txtVerificationCode " + run.Code(Manager));
            run.Send("tap Sign in", SuppliersPage);
            run.WaitFor("[dialog] alert | title: New updates");
            // View Details opens the version history in a web view; back returns to the company
            // list.
            run.Send("View Details", "[page] Alvevo.Arclight.Base.UI.Pages.WebViewPage | title: Version History");
            run.Send("back", SuppliersPage);

            // The wait ends only once the list reports a single row, so the page read next is
            // already filtered.
            run.Send("type txtSearchSupplier harb", "list [listSuppliers]: 1 rows");
            var page = run.Show();
            Assert.Contains("Harbour Supplies", page);
            Assert.DoesNotContain("Northwind Traders", page);
        }

        [Fact]
        public void MinimumVersionAboveTheAppsAsksForTheUpdate()
        {
            // The seed sets the minimum supported Android version to 9.0.0, so after sign-in the
            // app must offer the update, and tapping it raises a market VIEW intent.
            using var run = AppRun.Start("--data \"" + AppRun.Seed("90-force.json",
                "{ \"backend\": { \"configuration\": [ { \"id\": \"Inventory_Android_Minimum_Supported_Version\", \"value\": \"9.0.0\" } ] } }") + "\"");
            run.SignIn(Manager);

            run.WaitFor("button \"Update\" [btnUpdateApp");
            run.Send("tap btnUpdateApp", "[intent] Intent { act=android.intent.action.VIEW dat=market://details?id=com.alvevo.arclight.inventory");
        }

        [Theory]
        [InlineData(Manager, true)]
        [InlineData(Clerk, false)]
        public void EnteringACompanySyncsAndShowsTheInventoryTabs(string address, bool hasTasks)
        {
            using var run = AppRun.Start();
            run.SignIn(address);
            // The row index picks the company; index 1 is the one whose cache folder is checked
            // below.
            run.EnterCompany(1);

            var page = run.Show();
            foreach (var tab in new[] { "tabIn", "tabOut", "tabCount", "tabHistory", "tabSettings" })
                Assert.Contains(tab + "]", page);
            // The tasks tab shows for the first theory address and not for the second.
            Assert.Equal(hasTasks, page.Contains("tabTasks]"));
            // Entering a company syncs into a cache database under that company's Documents
            // folder.
            Assert.True(File.Exists(Path.Combine(run.Folder, "Documents", "northwind", "LiteCacheV4.db")));
        }

        [Fact]
        public void ASiteRefusingTheKeyIsNotEntered()
        {
            // The seed replaces the site's consumer keys, so the site refuses the app's key,
            // entering stops with a toast and the root page never appears.
            using var run = AppRun.Start("--data \"" + AppRun.Seed("90-key.json",
                "{ \"sites\": { \"northwind.shop.example\": { \"consumerKeys\": [ { \"id\": \"rotated\", \"key\": \"ck_rotated\", \"secret\": \"cs_rotated\" } ] } } }") + "\"");
            run.SignIn(Manager);
            run.Send("tap LIST 1", "[dialogs] toast Unable to load settings");

            Assert.DoesNotContain("[page] Alvevo.Arclight.Base.UI.Pages.RootPage", run.Output);
        }

        /// <summary>Job 3 for a user whom the company's site has marked deleted: entering signs the user out.</summary>
        [Fact]
        public void AUserTheSiteDeletedIsSignedOutOnEntering()
        {
            // The seed marks user 101 deleted on the site, so entering leads back to the sign-in
            // page.
            using var run = AppRun.Start("--data \"" + AppRun.Seed("90-deleted.json",
                "{ \"sites\": { \"northwind.shop.example\": { \"users\": [ { \"id\": 101, \"user_metas\": { \"Status\": \"Deleted\" } } ] } } }") + "\"");
            run.SignIn(Manager);
            run.Send("tap LIST 1", SignInPage);
        }

        [Fact]
        public void AnAccountHeldByAnotherDeviceIsTakenOverOnContinue()
        {
            // The seed gives user 201 another device's id; after Continue, the site must hold this
            // run's android_id instead.
            using var run = AppRun.Start("--data \"" + AppRun.Seed("90-device.json",
                "{ \"sites\": { \"harbour.shop.example\": { \"users\": [ { \"id\": 201, \"user_metas\": { \"DeviceId\": \"another-device\" } } ] } } }") + "\"");
            run.SignIn(Manager);
            run.Send("tap LIST 0", "[dialog] alert | title: Warning");
            run.Send("Continue", "[page] Alvevo.Arclight.Base.UI.Pages.RootPage");

            var device = File.ReadAllText(Path.Combine(run.DataDir, "android_id")).Trim();
            Assert.Equal(device, (string)run.State("harbour.shop.example", "users").First(u => (int)u["id"] == 201)["user_metas"]["DeviceId"]);
        }

        [Fact]
        public void SignOutPurgesTheCompanyDataAndTheNextStartSignsIn()
        {
            using var run = AppRun.Start();
            run.SignIn(Manager);
            run.EnterCompany(1);
            run.Send("tap tabSettings", "label \"Northwind Traders\" [textSupplierName]");
            run.Send("tap Sign out", "[dialog] alert | title: Sign out");
            run.Send("1", SignInPage);

            // Signing out deletes the company cache file and sends an UnregisterForPushes call.
            Assert.False(File.Exists(Path.Combine(run.Folder, "Documents", "northwind", "LiteCacheV4.db")));
            Assert.Contains(run.State("mobile-backend.example", "pushes"), p => (string)p["api"] == "UnregisterForPushes");
            run.Relaunch();
            run.WaitFor(SignInPage);
            // Only the output after the last sign-in page marker is searched, so the company list
            // shown before sign-out does not count.
            Assert.DoesNotContain(SuppliersPage, run.Output.Split(SignInPage).Last());
        }

        [Fact]
        public void BackToTheCompanyListAndIntoTheOther()
        {
            using var run = AppRun.Start();
            run.SignIn(Manager);
            run.EnterCompany(1);
            // Back from the root page asks for confirmation; answering 1 returns to the company
            // list.
            run.Send("back", "[dialog] alert | title: Confirm");
            run.Send("1", SuppliersPage);
            run.EnterCompany(0);
            run.Send("tap tabSettings", "label \"Harbour Supplies\" [textSupplierName]");

            // The other company gets its own cache file under its own folder.
            Assert.True(File.Exists(Path.Combine(run.Folder, "Documents", "harbour", "LiteCacheV4.db")));
        }
    }
}
