/*
 * Drives the app through launcher input lines to check the Settings tab's support chat link, the
 * About and Privacy policy pages, and the release-notes prompt that follows sign-in. Each test
 * starts its own run. SignIn walks the email verification flow up to the suppliers page. OpenMore
 * then dismisses the update alert, enters the company and opens the Settings tab.
 */
using Xunit;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// Jobs 26-28 as a user does them, through the launcher's input lines against the backend stand-in:
    /// contact support, the About / terms / privacy pages, the release notes.
    /// </summary>
    public class InfoJobTests
    {
        const string Pages = "[page] Alvevo.Arclight.Base.UI.Pages.";

        [Fact]
        public void ContactSupportOpensTheChatWithTheUserAndCompany()
        {
            using var run = AppRun.Start();
            OpenMore(run);
            run.Send("tap Contact Support");
            // The chat address is URL-encoded, so the asserted query uses %3A, %20, %40 and %0A
            // for colon, space, at sign and line break; both the signed-in email and the company
            // name must appear in it.
            var chat = run.WaitFor("[device] Browser.Open SystemPreferred https://wa.me/");
            Assert.Contains("text=Email%3A%20manager%40alvevo.example%0A", chat);
            Assert.Contains("Site%3A%20Northwind%20Traders%0A", chat);
        }

        [Fact]
        public void AboutAndPrivacyShowTheCompanysPosts()
        {
            using var run = AppRun.Start();
            OpenMore(run);
            run.Send("tap About", Pages + "DetailsPage | title: About");
            run.WaitFor("webview \"Northwind Traders supplies dry goods and beverages");
            run.Send("back", Pages + "RootPage");
            run.Send("tap Privacy policy", Pages + "DetailsPage | title: Privacy policy");
            run.WaitFor("webview \"Northwind Traders keeps your contact details only to process your orders.\"");
        }

        [Fact]
        public void ReleaseNotesOpenOnTheirAddress()
        {
            using var run = AppRun.Start();
            SignIn(run);
            // The New updates alert follows sign-in; answering View Details instead of OK opens
            // the release notes page.
            run.WaitFor("[dialog] alert | title: New updates");
            run.Send("View Details", Pages + "WebViewPage | title: Version History");
            run.WaitFor("webview \"url: https://kb.alvevo.example/en/release-notes/alvevo-inventory\"");
        }

        static void SignIn(AppRun run, string email = "manager@alvevo.example")
        {
            run.WaitFor(Pages + "SignInPage");
            run.Send("tap Sign in with email", Pages + "SignInWithEmailPage");
            run.Send("type Email " + email);
            run.Send("tap Send verification code");
            // The verification code is read from the run for the same email typed into the form.
            run.Send("type Verification Code " + run.Code(email));
            run.Send("tap Sign in", Pages + "SuppliersPage");
        }

        static void OpenMore(AppRun run)
        {
            SignIn(run);
            run.WaitFor("[dialog] alert | title: New updates");
            run.Send("OK");
            run.Send("tap Northwind Traders", Pages + "RootPage");
            // Waiting for the Contact Support entry, shown at index 7, ensures the Settings list
            // is drawn before a test taps its entries.
            run.Send("tap tabSettings", "[7] Contact Support");
        }
    }
}
