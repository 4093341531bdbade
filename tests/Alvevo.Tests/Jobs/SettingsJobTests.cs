using System;
using System.Globalization;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Tests.UI;
using MvvmCross;
using MvvmCross.ViewModels;
using Xamarin.Essentials.Interfaces;
using Xunit;
using static Alvevo.Tests.UI.FormsFixture;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// Short job tests (shared/JOBS.md) on the signed-in app of FormsFixture: each view model is loaded as
    /// navigation loads it, driven as its page drives it, and checked through the app's own services.
    /// </summary>
    [Collection("Forms")]
    public class SettingsJobTests
    {
        public SettingsJobTests(FormsFixture forms)
        {
        }

        /// <summary>Job 20: the More tab's offline switch is kept in preferences and read back when the tab shows again.</summary>
        [Fact]
        public void OfflineModeToggleIsKeptAndReadBack()
        {
            var session = Mvx.IoCProvider.Resolve<ISessionService>();
            var before = session.IsOfflineMode;
            try
            {
                var more = Load<MoreViewModel>();
                more.ViewAppearing();
                Assert.Equal(before, more.IsOfflineMode);

                more.ToggleOfflineModeCommand.Execute(null);

                Assert.Equal(!before, Mvx.IoCProvider.Resolve<IPreferences>().Get("IsOfflineMode", before));
                Assert.Equal(!before, more.IsOfflineMode);
                var shownAgain = Load<MoreViewModel>();
                shownAgain.ViewAppearing();
                Assert.Equal(!before, shownAgain.IsOfflineMode);

                shownAgain.ToggleOfflineModeCommand.Execute(null);
                Assert.Equal(before, session.IsOfflineMode);
            }
            finally
            {
                session.SetOfflineMode(before);
            }
        }

        /// <summary>Job 18: the inbox lists the company's stored notifications newest first; "mark all as read" stores them read.</summary>
        [Fact]
        public void InboxListsStoredNotificationsNewestFirstAndMarksThemAllRead()
        {
            var center = Mvx.IoCProvider.Resolve<INotificationCenterService>();
            var subdomain = Mvx.IoCProvider.Resolve<ISessionService>().Supplier.Subdomain;
            center.UpsertNotificationAndIncreaseNotificationCount(new Notification { Subdomain = subdomain, Message = "older", DateTime = DateTime.Now.AddHours(-2) });
            center.UpsertNotificationAndIncreaseNotificationCount(new Notification { Subdomain = subdomain, Message = "newer", DateTime = DateTime.Now.AddHours(-1) });
            center.UpsertNotificationAndIncreaseNotificationCount(new Notification { Subdomain = "other-" + subdomain, Message = "elsewhere" });

            var inbox = Load<PushNotificationsViewModel>();
            Assert.Equal(new[] { "newer", "older" }, inbox.Notifications.Select(n => n.Message));
            Assert.Equal(2, center.GetUnreadNotificationsCount(subdomain));

            inbox.MarkAllAsReadCommand.Execute(null);

            Assert.Equal(0, center.GetUnreadNotificationsCount(subdomain));
            Assert.All(center.GetNotifications(subdomain), n => Assert.True(n.IsRead));
            Assert.Equal(1, center.GetUnreadNotificationsCount("other-" + subdomain));
            Assert.All(Load<PushNotificationsViewModel>().Notifications, n => Assert.True(n.IsRead));
        }
    }
}
