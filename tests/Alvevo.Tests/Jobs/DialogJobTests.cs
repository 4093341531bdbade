using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Tests.UI;
using MvvmCross;
using MvvmCross.ViewModels;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Alvevo.Tests.UI.FormsFixture;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// Job tests (shared/JOBS.md) whose action waits for the user's yes: Dialog.ConfirmAsync goes to the
    /// current Forms page, and the Forms host hands it to FormsHost.DialogAnswerer, which here presses OK.
    /// </summary>
    [Collection("Forms")]
    public class DialogJobTests
    {
        readonly FormsFixture forms;

        public DialogJobTests(FormsFixture forms)
        {
            this.forms = forms;
        }

        /// <summary>Shows a page as the host would if the app has none, then answers every alert with its OK (others cancel).</summary>
        async Task<List<DialogRequest>> WithUserSayingYesAsync(Func<Task> act)
        {
            forms.Show();
            var asked = new List<DialogRequest>();
            var previous = FormsHost.DialogAnswerer;
            FormsHost.DialogAnswerer = request =>
            {
                asked.Add(request);
                if (request.Kind == DialogKind.Alert && request.Accept != null)
                    request.Answer(request.Accept);
                else
                    request.Cancel();
            };
            try
            {
                await act();
            }
            finally
            {
                FormsHost.DialogAnswerer = previous;
            }
            return asked;
        }

        /// <summary>
        /// Job 25: once the user confirms, Clear cache deletes the local databases (the stored push inbox with
        /// them, even while background work is still reading it), turns offline mode off and opens the company
        /// list in place of the app's pages.
        /// </summary>
        [Fact]
        public async Task ClearingTheCacheDeletesTheLocalDatabasesAndOpensTheCompanyList()
        {
            var session = Mvx.IoCProvider.Resolve<ISessionService>();
            var notifications = Mvx.IoCProvider.Resolve<INotificationCenterService>();
            var background = new BackgroundWork();
            using var reading = new System.Threading.ManualResetEventSlim();
            using var cleared = new System.Threading.ManualResetEventSlim();
            // background work reading the inbox when the user clears: the database cannot write its log into
            // its data file as it closes, so the log must go too
            var reader = new System.Threading.Thread(() =>
            {
                try
                {
                    using var rows = Mvx.IoCProvider.Resolve<Alvevo.SharedLibrary.Services.IDatabaseService>().GetSharedCollection<Notification>().FindAll().GetEnumerator();
                    rows.MoveNext();
                    reading.Set();
                    cleared.Wait();
                    rows.MoveNext();
                }
                catch (Exception)
                {
                    // the clear closed the database under the reader
                }
                reading.Set();
            });
            try
            {
                notifications.UpsertNotificationAndIncreaseNotificationCount(new Notification { Subdomain = session.Supplier.Subdomain, Message = "kept locally" });
                reader.Start();
                reading.Wait();
                session.SetOfflineMode(true);
                var more = Load<MoreViewModel>();
                // the tab builds its menu in the background, then names the company
                for (var wait = 0; more.SupplierName == null && wait < 200; wait++)
                    await Task.Delay(50);
                var clearCache = more.SettingMenuItems.Single(i => i.Text == AppResource.ClearCache);

                var asked = await WithUserSayingYesAsync(() => background.Run(() => clearCache.ExecuteAsync()));

                Assert.Single(asked, d => d.Kind == DialogKind.Alert && d.Message == AppResource.ClearCacheConfirmationMessage);
                Assert.Empty(notifications.GetAllNotifications());
                Assert.False(session.IsOfflineMode);
                Assert.IsType<SuppliersViewModel>(forms.ShownPage.BindingContext);
            }
            finally
            {
                cleared.Set();
                if (reader.IsAlive)
                    reader.Join();
                // the company list loads in the background; it ends before the company is entered again
                await background.WhenIdleAsync();
                // the company list would sign out of the company again each time it reappears
                forms.Application.MainPage = new ContentPage();
                forms.SignInToCompany();
            }
        }
    }
}
