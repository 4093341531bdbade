// Stand-in for Xamarin.Firebase.Messaging (Firebase Cloud Messaging on Android; no Google services here):
// the messaging service base, the received message, the app's registration token.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        private static FirebaseApp _instance;

        public static FirebaseApp Instance => _instance;

        public static FirebaseApp InitializeApp(Context context) => _instance ??= new FirebaseApp();
    }
}

namespace Firebase.Messaging
{
    /// <summary>
    /// Receives pushed messages and new tokens. A host or test delivers a message by creating the
    /// app's service and calling OnMessageReceived, as Google Play services would.
    /// </summary>
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnDeletedMessages()
        {
        }

        public override IBinder OnBind(Intent intent) => null;
    }

    /// <summary>A pushed message: its data pairs and, when sent as a notification, title and body.</summary>
    public class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification _notification;

        public RemoteMessage(IDictionary<string, string> data, Notification notification = null)
        {
            Data = data ?? new Dictionary<string, string>();
            _notification = notification;
            MessageId = Guid.NewGuid().ToString("N");
            SentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public IDictionary<string, string> Data { get; }

        public string MessageId { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string CollapseKey { get; set; }

        public long SentTime { get; set; }

        public int Priority { get; set; }

        public Notification GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; set; }
            public string Body { get; set; }
            public string Icon { get; set; }
            public string Color { get; set; }
            public string ClickAction { get; set; }
            public string ChannelId { get; set; }
            public string Tag { get; set; }
            public string Sound { get; set; }
            public Android.Net.Uri ImageUrl { get; set; }
        }
    }

    /// <summary>The app's messaging registration; the token is AndroidHost.FcmToken.</summary>
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public bool AutoInitEnabled { get; set; } = true;

        public Android.Gms.Tasks.Task GetToken() => Android.Gms.Tasks.Task.FromResult(new Java.Lang.String(AndroidHost.FcmToken));

        public Android.Gms.Tasks.Task SubscribeToTopic(string topic) => Android.Gms.Tasks.Task.FromResult(null);

        public Android.Gms.Tasks.Task UnsubscribeFromTopic(string topic) => Android.Gms.Tasks.Task.FromResult(null);
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    /// <summary>A finished Google Play services task.</summary>
    public class Task : Java.Lang.Object
    {
        public static Task FromResult(Java.Lang.Object result) => new Task { Result = result, IsComplete = true, IsSuccessful = true };

        public Java.Lang.Object Result { get; private set; }

        public bool IsComplete { get; private set; }

        public bool IsSuccessful { get; private set; }

        public bool IsCanceled => false;

        public Exception Exception => null;

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            listener.OnComplete(this);
            return this;
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            listener.OnSuccess(Result);
            return this;
        }

        /// <summary>Stand-in: the finished task as a .NET task.</summary>
        public System.Threading.Tasks.Task<Java.Lang.Object> AsAsync() => System.Threading.Tasks.Task.FromResult(Result);
    }
}
