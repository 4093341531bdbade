/*
 * Declares a notification centre keyed by supplier subdomain. It reads a stored token, lists
 * notifications overall, unread or per subdomain, and counts unread ones. Upserts come paired with
 * raising or lowering the notification count, and it can delete a subdomain's notifications, clear
 * the count, or navigate to a supplier.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Notification = global::Alvevo.Arclight.Base.Core.Models.Alvevo.Notification;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface INotificationCenterService
	{
		string GetNotificationTokenFromPreferences();
		IList<Notification> GetAllNotifications();
		IList<Notification> GetAllUnreadNotifications();
		IList<Notification> GetNotifications(string subdomain);
		int GetUnreadNotificationsCount(string subdomain);
		void UpsertNotificationAndIncreaseNotificationCount(Notification notification);
		/// <summary>
		/// The caller passes deletedItemsCount; nothing is returned.
		/// </summary>
		void DeleteSubdomainNotifications(string subdomain, int deletedItemsCount);
		void UpsertNotificationAndDecreaseNotificationCount(Notification notification);
		/// <summary>
		/// Batch form of the single upsert above, taking an IEnumerable.
		/// </summary>
		void UpsertNotificationsAndDecreaseNotificationCount(IEnumerable<Notification> notification);
		Task NavigateToSupplier(string subdomain);
		void ClearNotificationCount();
	}
}
