using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Alvevo.Arclight.Base.Core.Services;
using Firebase.Messaging;
using MvvmCross;
using MvvmCross.Core;
using Xamarin.Essentials;
using NotificationSettings = Alvevo.Arclight.Base.Core.Enums.Notification;
using PushNotification = Alvevo.Arclight.Base.Core.Models.Alvevo.Notification;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// Receives the pushed messages of an app: each is stored in the notification inbox and shown
    /// in the status bar; tapping it opens the app's main activity for the message's supplier.
    /// </summary>
    public abstract class ArclightFirebaseMessagingService : FirebaseMessagingService
    {
        /// <summary>
        /// Intent extra naming the supplier a notification is for. Same key as in the pushed data,
        /// so a launch from a system-shown notification carries it too.
        /// </summary>
        public const string SupplierSubdomainExtra = "target_subdomain";

        protected abstract Intent GetArclightMainActivityIntent();

        protected abstract int GetNotificationIcon();

        protected abstract int GetColor();

        /// <summary>
        /// Kept where the shared code reads it when registering the device for pushes.
        /// </summary>
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            Preferences.Set(NotificationSettings.TokenPreferenceKey, token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            var notification = PushNotification.ConvertToNotification(message.Data);

            try
            {
                GetNotificationCenter().UpsertNotificationAndIncreaseNotificationCount(notification);
            }
            catch (Exception ex)
            {
                // Not stored: it is still shown.
                PrintingService.PrintDebugInfo(ex);
            }

            ShowNotification(notification);
        }

        /// <summary>
        /// A push may start the process without any activity: the app's setup then runs here first.
        /// </summary>
        private INotificationCenterService GetNotificationCenter()
        {
            if (MvxSetup.Instance == null)
            {
                var setupType = GetType().Assembly.GetTypes()
                    .FirstOrDefault(t => typeof(BaseSetup).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(BaseSetup))
                    ?? typeof(BaseSetup);
                Xamarin.Forms.Forms.Init(this, null);
                MvxSetup.EnsureInitialized(setupType);
            }

            return Mvx.IoCProvider.Resolve<INotificationCenterService>();
        }

        private void ShowNotification(PushNotification notification)
        {
            var channelId = NotificationSettings.AndroidGeneralChannelId;
            var notificationManager = NotificationManagerCompat.From(this);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notificationManager.CreateNotificationChannel(new NotificationChannel(channelId, channelId, NotificationImportance.High));
            }

            // Stored notifications are numbered by the inbox; others get a number of their own.
            var notificationId = notification.Id != 0 ? notification.Id : System.Environment.TickCount & int.MaxValue;

            var intent = GetArclightMainActivityIntent();
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            intent.PutExtra(SupplierSubdomainExtra, notification.Subdomain);
            var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // The supplier code in brackets becomes the title; the rest of the message the text.
            var text = string.IsNullOrWhiteSpace(notification.MessageEdited) ? notification.Message : notification.MessageEdited.Trim();
            var title = string.IsNullOrEmpty(notification.Supplier) ? null : notification.Supplier;

            var builder = new NotificationCompat.Builder(this, channelId)
                .SetSmallIcon(GetNotificationIcon())
                .SetColor(GetColor())
                .SetContentTitle(title)
                .SetContentText(text)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(text))
                .SetPriority(NotificationCompat.PriorityHigh)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            notificationManager.Notify(notificationId, builder.Build());
        }
    }
}
