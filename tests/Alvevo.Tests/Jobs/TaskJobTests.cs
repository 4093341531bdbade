using System.Linq;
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

        /// <summary>Signs in with the emailed code and enters Northwind Traders (the first sync runs).</summary>
        static AppRun EnterCompany(string email = "manager@alvevo.example", string serverArgs = "")
        {
            var run = AppRun.Start(serverArgs);
            run.WaitFor(Pages + "SignInPage");
            run.Send("tap Sign in with email", Pages + "SignInWithEmailPage");
            run.Send("type Email " + email);
            run.Send("tap Send verification code");
            run.Send("type txtVerificationCode " + run.Code(email));
            run.Send("tap Sign in", Pages + "SuppliersPage");
            run.WaitFor("[dialog] alert | title: New updates");
            run.Send("OK");
            run.Send("tap Northwind Traders", Pages + "RootPage");
            return run;
        }

        static JObject Find(JArray records, string field, string value) =>
            records.OfType<JObject>().SingleOrDefault(r => (string)r[field] == value);
    }
}
