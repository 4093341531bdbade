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
        public void ReleaseNotesOpenOnTheirAddress()
        {
            using var run = AppRun.Start();
            SignIn(run);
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
            run.Send("type Verification Code " + run.Code(email));
            run.Send("tap Sign in", Pages + "SuppliersPage");
        }
    }
}
