using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Presenters;
using MvvmCross.Navigation;
using Alvevo.SharedLibrary.Services;
using Xamarin.Essentials.Interfaces;
using Notification = global::Alvevo.Arclight.Base.Core.Models.Alvevo.Notification;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class NotificationCenterService : INotificationCenterService
    {
        private readonly IDatabaseService _database;
        private readonly IPreferences _preferences;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IMvxNavigationService _navigation;
        private readonly ISessionService _session;
        private readonly IMainThread _thread;
        private readonly Badge.Plugin.Abstractions.IBadge _badge;

        /// <summary>
        /// Loaded from the database once at construction and then adjusted by deltas, so it can
        /// drift from the stored unread count if a caller passes the wrong change.
        /// </summary>
        int _totalUnreadNotificationCount;

        public NotificationCenterService(IDatabaseService database, IMvxNavigationService navigation, ISessionService session,
            IMainThread thread, Badge.Plugin.Abstractions.IBadge badge, IPreferences preferences, IAppConfigurationService appConfigurationService)
        {
            _database = database;
            _navigation = navigation;
            _session = session;
            _preferences = preferences;
            _appConfigurationService = appConfigurationService;
            _thread = thread;
            _badge = badge;

            _totalUnreadNotificationCount = GetAllUnreadNotificationCount();
        }

        void PublishNotificationsUpdatedMessage()
        {
            var key = "PushNotificationUpdated";

            // Views subscribed to "PushNotificationUpdated" reload their lists after any insert,
            // update or delete here.
            MessagingCenter.Send<object>(this, key);
        }

        void UpdateNotificationCounter(int notificationCount)
        {
            //notificationsCount should always be synced with total unread notifications in db, but incase of bugs we also *should* allow for only increments and decrements
            _totalUnreadNotificationCount = _totalUnreadNotificationCount + notificationCount;

            // The badge is set on the main thread because it touches platform UI; the counter
            // itself is changed on the calling thread.
            _thread.BeginInvokeOnMainThread(() => _badge.SetBadge(_totalUnreadNotificationCount));
        }


        public string GetNotificationTokenFromPreferences()
        {
            return _preferences.Get("notification_token", string.Empty);
        }

        public IList<Notification> GetAllNotifications()
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            return _database.Get<Notification>(queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public IList<Notification> GetAllUnreadNotifications()
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.Equals("IsRead", false);

            return _database.Get<Notification>(queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        int GetAllUnreadNotificationCount()
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.Equals("IsRead", false);

            return _database.Count<Notification>(queryBuilder.ToQuery());
        }

        public IList<Notification> GetNotifications(string subdomain)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.Equals("Subdomain", subdomain);

            return _database.Get<Notification>(queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public IList<Notification> GetUnreadNotifications(string subdomain)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.Equals("Subdomain", subdomain);
            queryBuilder.Equals("IsRead", false);

            return _database.Get<Notification>(queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public int GetUnreadNotificationsCount(string subdomain)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.Equals("Subdomain", subdomain);
            queryBuilder.Equals("IsRead", false);

            return _database.Count<Notification>(queryBuilder.ToQuery());
        }


        /// <summary>
        /// When the old-page route handles navigation it already covers the current-supplier case,
        /// so the check below only runs when that route returns false, which happens for rep users.
        /// </summary>
        public async Task NavigateToSupplier(string subdomain)
        {
            if (await NavigateToOldSupplierPageAsync(subdomain))
            {
                return;
            }

            var supplier = _session.Supplier;
            if (supplier != null && supplier.Subdomain == subdomain)
            {
                await _navigation.NavigateToPushNotificationPageAsync();
            }
        }


        /// <summary>
        /// Only the badge is reset; the stored notifications and the in-memory counter keep their
        /// values, so the next increment restores the earlier count plus one.
        /// </summary>
        public void ClearNotificationCount()
        {
            _thread.BeginInvokeOnMainThread(() => _badge.SetBadge(0));
        }

        /// <summary>
        /// Assumes the notification is new and unread; upserting an existing one still adds one to
        /// the counter.
        /// </summary>
        public void UpsertNotificationAndIncreaseNotificationCount(Notification notification)
        {
            _database.Upsert(notification);

            PublishNotificationsUpdatedMessage();

            UpdateNotificationCounter(1);

        }

        public void UpsertNotificationAndDecreaseNotificationCount(Notification notification)
        {
            _database.Upsert(notification);

            PublishNotificationsUpdatedMessage();

            UpdateNotificationCounter(-1);

        }

        /// <summary>
        /// The caller supplies the unread count for the subdomain because it is not recomputed
        /// here; it should be read before this delete, since afterwards the rows are gone.
        /// </summary>
        public void DeleteSubdomainNotifications(string subdomain, int unreadNotificationsCount)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.Equals("Subdomain", subdomain);

            _database.Delete<Notification>(queryBuilder.ToQuery());

            PublishNotificationsUpdatedMessage();

            UpdateNotificationCounter(-unreadNotificationsCount);

        }

        /// <summary>
        /// An empty input returns early so no update message is sent and the badge is left alone.
        /// </summary>
        public void UpsertNotificationsAndDecreaseNotificationCount(IEnumerable<Notification> notifications)
        {
            var notificationsList = notifications.ToList();

            if (notificationsList.Count == 0)
            {
                return;
            }

            _database.Upsert<Notification>(notificationsList);

            PublishNotificationsUpdatedMessage();

            // Every item counts as one read, so the input should hold only notifications that were
            // unread and are now marked read.
            UpdateNotificationCounter(-notificationsList.Count);

        }

        /// <summary>
        /// Rep users are never routed here. Otherwise it always returns true: the current supplier
        /// opens its notification page, and any other subdomain resets the navigation stack to the
        /// supplier list for that subdomain.
        /// </summary>
        public async Task<bool> NavigateToOldSupplierPageAsync(string subdomain)
        {
            if (_appConfigurationService.IsRep)
            {
                return false;
            }
            var supplier = _session.Supplier;
            if (supplier != null && supplier.Subdomain == subdomain)
            {
                await _navigation.NavigateToPushNotificationPageAsync();
                return true;

            }

            var parameters = new SuppliersParameter(subdomain);
            var presentation = Presentation.ClearNavigationStack;
            await _navigation.Navigate<SuppliersViewModel, SuppliersParameter>(parameters, presentation);
            return true;
        }
    }

}
