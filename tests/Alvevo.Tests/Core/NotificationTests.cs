/*
 * These tests cover how a push payload becomes a Notification, and how NotificationCenterService
 * keeps unread counts per subdomain and sets the badge number. They also check how
 * FastPreferencesService handles a read that passes a default. The database may already hold
 * notifications from other runs, so the badge assertions are taken relative to the unread total at
 * the start, while fresh random subdomains keep the per-subdomain counts exact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using Badge.Plugin.Abstractions;
using Xamarin.Essentials.Implementation;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>Push-notification inbox (job 18), and the cached preference reads it and the scanner rely on (job 21).</summary>
    public class NotificationTests
    {
        /// <summary>
        /// This badge records the last number it was given; -1 means SetBadge was never called.
        /// </summary>
        class RecordingBadge : IBadge
        {
            public int Shown = -1;
            public void SetBadge(int badgeNumber) => Shown = badgeNumber;
        }

        /// <summary>
        /// In the first case, the text inside the first pair of brackets becomes the supplier code,
        /// and the edited message is everything after that closing bracket, including its leading
        /// space and any later brackets. A message without brackets gives empty strings for both. A
        /// null message also leaves out the order id, which then reads as 0.
        /// </summary>
        [Theory]
        [InlineData("[ACME] Order 12 is ready [x]", "ACME", " Order 12 is ready [x]", 12)]
        [InlineData("Order 12 is ready", "", "", 12)]
        [InlineData(null, "", "", 0)]
        public void PushPayloadBecomesANotificationWithTheSupplierCodeTakenFromTheFirstBrackets(string message, string supplier, string edited, int orderId)
        {
            var data = new Dictionary<string, string> { { "target_subdomain", "acme" }, { "target_view", "order" } };
            if (message != null)
            {
                data["message"] = message;
                // The order id is sent as a string, as the payload dictionary requires, and comes
                // back as the int TargetOrderId.
                data["target_order_id"] = orderId.ToString();
            }

            var notification = Notification.ConvertToNotification(data);

            Assert.Equal((message, "acme", "order", orderId), (notification.Message, notification.Subdomain, notification.TargetView, notification.TargetOrderId));
            Assert.Equal(supplier, notification.Supplier);
            Assert.Equal(edited, notification.MessageEdited);
            Assert.False(notification.IsRead);
        }

        [Fact]
        public void UnreadCountFollowsNewReadAndDeletedNotificationsPerSubdomain()
        {
            var database = new DatabaseService();
            var badge = new RecordingBadge();
            // The session's subdomain plays no part in these rules, because every call names its
            // subdomain explicitly.
            var center = new NotificationCenterService(database, null, CoreContainer.NewSession("ntf"), new MainThreadImplementation(), badge, new PreferencesImplementation(), null);
            string mine = "ntf-" + Guid.NewGuid().ToString("N"), other = "ntf-" + Guid.NewGuid().ToString("N");
            // This is the unread total across all subdomains, which is the badge baseline.
            var badgeBefore = center.GetAllUnreadNotifications().Count;

            // Each upsert raises the badge by one, so three notifications bring it to badgeBefore
            // + 3.
            foreach (var subdomain in new[] { mine, mine, other })
                center.UpsertNotificationAndIncreaseNotificationCount(new Notification { Subdomain = subdomain, Message = "m" });
            Assert.Equal(2, center.GetUnreadNotificationsCount(mine));
            Assert.Equal(badgeBefore + 3, badge.Shown);

            var read = center.GetUnreadNotifications(mine).Take(1).ToList();
            read.ForEach(n => n.IsRead = true);
            // Upserting one notification marked read lowers both the count and the badge by one,
            // while the notification itself is kept, so two are still listed.
            center.UpsertNotificationsAndDecreaseNotificationCount(read);
            Assert.Equal(1, center.GetUnreadNotificationsCount(mine));
            Assert.Equal(2, center.GetNotifications(mine).Count);
            Assert.Equal(badgeBefore + 2, badge.Shown);

            // The unread count is passed along so the badge drops by exactly that count, 1 here.
            // The other subdomain's notification is not touched.
            center.DeleteSubdomainNotifications(mine, center.GetUnreadNotificationsCount(mine));
            Assert.Empty(center.GetNotifications(mine));
            Assert.Equal(1, center.GetUnreadNotificationsCount(other));
            Assert.Equal(badgeBefore + 1, badge.Shown);
        }

        /// <summary>
        /// Job 21 (scanner delays, as every preference read): a key read with a default is not stored by the read,
        /// so it stays unset and a later read with another default gets that default.
        /// </summary>
        [Fact]
        public void AKeyReadWithADefaultStaysUnsetAndTakesTheNextDefault()
        {
            var preferences = new FastPreferencesService(new PreferencesImplementation());
            // A random key ensures no earlier run has stored a value under it.
            var key = "unset-" + Guid.NewGuid().ToString("N");

            Assert.False(preferences.Get(key, false));
            Assert.False(preferences.ContainsKey(key));
            // The first read's default of 10 is not saved, so the next read of the same key
            // returns its own default of 15.
            Assert.Equal(10, preferences.Get(key + ".delay", 10));
            Assert.Equal(15, preferences.Get(key + ".delay", 15));
        }
    }
}
