// Stand-in for Segment's Analytics (NuGet id Analytics, namespace Segment): Analytics.Client takes the
// same Track and Identify calls and keeps them in memory (Client.Tracked, Client.Identified); nothing
// is sent anywhere.
using System.Collections.Generic;

namespace Segment.Model
{
    public class Traits : Dictionary<string, object>
    {
    }
}

namespace Segment
{
    using Segment.Model;

    public static class Analytics
    {
        static readonly object Gate = new object();
        static Client client;

        public static void Initialize(string writeKey)
        {
            lock (Gate)
                client = new Client(writeKey);
        }

        /// <summary>The app uses the client without initializing it first, so one without a key is made on first use.</summary>
        public static Client Client
        {
            get
            {
                lock (Gate)
                    return client ?? (client = new Client(null));
            }
        }
    }

    public class Client
    {
        readonly List<(string UserId, string Event, IDictionary<string, object> Properties)> tracked = new List<(string, string, IDictionary<string, object>)>();
        readonly List<(string UserId, Traits Traits)> identified = new List<(string, Traits)>();

        public Client(string writeKey) => WriteKey = writeKey;

        public string WriteKey { get; }

        public IReadOnlyList<(string UserId, string Event, IDictionary<string, object> Properties)> Tracked
        {
            get { lock (tracked) return tracked.ToArray(); }
        }

        public IReadOnlyList<(string UserId, Traits Traits)> Identified
        {
            get { lock (identified) return identified.ToArray(); }
        }

        public void Track(string userId, string eventName, IDictionary<string, object> properties)
        {
            lock (tracked)
                tracked.Add((userId, eventName, properties == null ? null : new Dictionary<string, object>(properties)));
        }

        public void Identify(string userId, Traits traits)
        {
            lock (identified)
                identified.Add((userId, traits));
        }
    }
}
