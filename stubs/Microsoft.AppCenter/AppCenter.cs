// Stand-in for Microsoft.AppCenter (+ Analytics, Crashes): the same calls, kept in memory on this
// machine (AppCenter.Services/UserId, Analytics.Events, Crashes.Errors); nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static IReadOnlyList<Type> Services { get; private set; } = new Type[0];

        public static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = !string.IsNullOrWhiteSpace(appSecret);
            Services = (services ?? new Type[0]).ToArray();
        }

        public static void SetUserId(string userId) => UserId = userId;

        internal static bool IsStarted(Type service) => Configured && Services.Contains(service);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Events stay in this process's memory and are never uploaded, unlike the real Analytics
        /// service, which sends them to App Center. Events hands out a copy taken under the lock.
        /// </summary>
        static readonly List<KeyValuePair<string, IDictionary<string, string>>> events = new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> Events
        {
            get { lock (events) return events.ToArray(); }
        }

        /// <summary>Kept only once App Center was started with Analytics, as the real service would.</summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Analytics)))
                return;
            lock (events)
                events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties == null ? null : new Dictionary<string, string>(properties)));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        static readonly List<KeyValuePair<Exception, IDictionary<string, string>>> errors = new List<KeyValuePair<Exception, IDictionary<string, string>>>();

        public static IReadOnlyList<KeyValuePair<Exception, IDictionary<string, string>>> Errors
        {
            get { lock (errors) return errors.ToArray(); }
        }

        /// <summary>
        /// Errors are only stored in memory here, never sent as App Center error reports.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Crashes)))
                return;
            lock (errors)
                errors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, properties == null ? null : new Dictionary<string, string>(properties)));
        }
    }
}
