// Stand-in for the AndroidX libraries (AppCompat, Core) bound for Xamarin (no Android here):
// the compat activity, permission checks, file provider and notification builder.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.StandIn;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
        public AppCompatActivity()
        {
        }

        protected AppCompatActivity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class AppCompatDelegate
    {
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;
        public const int ModeNightFollowSystem = -1;

        public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Granted unless AndroidHost.DeniedPermissions names the permission.</summary>
        public static Permission CheckSelfPermission(Context context, string permission) =>
            AndroidHost.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        public static int GetColor(Context context, int id) => (context ?? Android.App.Application.Context).GetColor(id);

        /// <summary>
        /// The options bundle is ignored here, unlike AndroidX, which passes it on to
        /// Context.StartActivity.
        /// </summary>
        public static void StartActivity(Context context, Intent intent, Android.OS.Bundle options) => context.StartActivity(intent);
    }

    /// <summary>Shares app files under a content uri.</summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// This stub builds the uri from the file name and full path without checking the
        /// provider's configured paths; AndroidX maps the file through its declared roots and
        /// throws for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/" + Path.GetFileName(file.AbsolutePath) + "?path=" + Uri.EscapeDataString(file.AbsolutePath));
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            activity.ShouldShowRequestPermissionRationale(permission);

        /// <summary>
        /// Only this activity finishes here; AndroidX also finishes the activities below it in the
        /// task that share its affinity.
        /// </summary>
        public static void FinishAffinity(Activity activity) => activity.Finish();
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public const int ImportanceDefault = 3;
        public const int ImportanceHigh = 4;

        private readonly NotificationManager _manager = new NotificationManager();

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);

        public void Notify(string tag, int id, Notification notification) => _manager.Notify(tag, id, notification);

        public void Cancel(int id) => _manager.Cancel(id);

        public void CancelAll() => _manager.CancelAll();

        public bool AreNotificationsEnabled() => _manager.AreNotificationsEnabled();

        public void CreateNotificationChannel(NotificationChannel channel) => _manager.CreateNotificationChannel(channel);
    }

    public static class NotificationCompat
    {
        public const int PriorityMin = -2;
        public const int PriorityLow = -1;
        public const int PriorityDefault = 0;
        public const int PriorityHigh = 1;
        public const int PriorityMax = 2;
        public const int DefaultSound = 1;
        public const int DefaultVibrate = 2;
        public const int DefaultLights = 4;
        public const int DefaultAll = -1;
        public const int VisibilityPublic = 1;
        public const int VisibilityPrivate = 0;
        public const int VisibilitySecret = -1;
        public const int BadgeIconNone = 0;
        public const int BadgeIconSmall = 1;
        public const int BadgeIconLarge = 2;
        public const string CategoryMessage = "msg";
        public const string CategoryEvent = "event";
        public const string CategoryStatus = "status";

        public abstract class Style : Java.Lang.Object
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigTextStyle : Style
        {
            private string _bigText;
            private string _title;

            public BigTextStyle BigText(string text)
            {
                _bigText = text;
                return this;
            }

            public BigTextStyle SetBigContentTitle(string title)
            {
                _title = title;
                return this;
            }

            internal override void Apply(Notification notification)
            {
                notification.BigText = _bigText;
                // The big title replaces ContentTitle here; Android shows it only in the expanded
                // view.
                if (_title != null)
                    notification.ContentTitle = _title;
            }
        }

        /// <summary>Collects the notification's parts; Build() makes the Notification that NotificationManager posts.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();
            private Style _style;

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
            public Builder SetContentTitle(string title) { _notification.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _notification.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetColor(int argb) { _notification.Color = argb; return this; }
            public Builder SetPriority(int priority) { _notification.Priority = priority; return this; }
            public Builder SetNumber(int number) { _notification.Number = number; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetStyle(Style style) { _style = style; return this; }
            /// <summary>
            /// These setters, through SetWhen, ignore their arguments in this stub, unlike
            /// AndroidX, which records them on the notification.
            /// </summary>
            public Builder SetDefaults(int defaults) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetVisibility(int visibility) => this;
            public Builder SetBadgeIconType(int icon) => this;
            public Builder SetCategory(string category) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetWhen(long when) => this;

            public Builder SetAutoCancel(bool autoCancel) => SetFlag(NotificationFlags.AutoCancel, autoCancel);
            public Builder SetOngoing(bool ongoing) => SetFlag(NotificationFlags.OngoingEvent, ongoing);
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => SetFlag(NotificationFlags.OnlyAlertOnce, onlyAlertOnce);

            private Builder SetFlag(NotificationFlags flag, bool on)
            {
                _notification.Flags = on ? _notification.Flags | flag : _notification.Flags & ~flag;
                return this;
            }

            /// <summary>
            /// Each call returns the same Notification, so later setters change ones already built;
            /// AndroidX builds a new one each time.
            /// </summary>
            public Notification Build()
            {
                _style?.Apply(_notification);
                return _notification;
            }
        }
    }
}
