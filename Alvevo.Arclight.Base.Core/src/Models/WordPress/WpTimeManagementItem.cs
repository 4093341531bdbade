/*
 * One time-management entry, such as a clock in or out, an absence, a customer visit or a shift,
 * read from and written to JSON. Its LiteDB key is not stored in the JSON. Instead it is rebuilt
 * from the action type, action, visited customer and clock-in time. Entries are stored in
 * collection "wptmi" with indexes on the fields used for lookups.
 */
using System;
using System.Collections.Generic;

using LiteDB;
using Newtonsoft.Json;

using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wptmi")]
    public class WpTimeManagementItem : ILiteObject
    {
        /// <summary>
        /// Action Clock In
        /// </summary>
        public const string ActionIn = "in"; 
        
        /// <summary>
        /// Action Clock Out
        /// </summary>
        public const string ActionOut = "out";

        /// <summary>
        /// Values used for ActionType.
        /// </summary>
        public const string ActionTypeAbsent = "absent";
        public const string ActionTypeClock = "clock";
        public const string ActionTypeCustomerVisit = "customer_visit";
        public const string ActionTypeShift = "shift";


        /// <summary>
        /// The id from JSON. It is separate from the computed LiteDB key below and may be null.
        /// </summary>
        [JsonProperty("id")]
        public int? ItemId { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("action_type")]
        public string ActionType { get; set; }

        [JsonProperty("branch_id")]
        public int? BranchId { get; set; }

        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        /// <summary>
        /// The key is recomputed on every read, so changing ActionType, Action, VisiteeId or
        /// InTimestamp after storing gives a different key. Two entries that agree on all four
        /// share one key.
        /// </summary>
        [BsonIdAttribute(false)]
        [JsonIgnore]
        public string Id => GenerateUniqueId(this.ActionType, this.Action, this.VisiteeId ?? 0, this.InTimestamp);

        /// <summary>
        /// Clock in timestamp
        /// </summary>
        [JsonProperty("in_timestamp")]
        public DateTime InTimestamp { get; set; }

        /// <summary>
        /// Clock out timestamp
        /// </summary>
        [JsonProperty("out_timestamp")]
        public DateTime? OutTimestamp { get; set; }

        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        [JsonProperty("remark")]
        public string Remark { get; set; }

        /// <summary>
        /// Required Shift Start Timestamp
        /// </summary>
        [JsonProperty("scheduled_timestamp")]
        public DateTime? ScheduledTimestamp { get; set; }

        /// <summary>
        /// Required Customer Visit Customer Id
        /// </summary>
        [JsonProperty("customer_id")]
        public int? VisiteeId { get; set; }

        /// <summary>
        /// Required User creating the entry
        /// </summary>
        [JsonProperty("user_id")]
        public int? VisitorId { get; set; }

        #region ILiteObject

        [JsonIgnore]
        public object LiteDbId => this.Id;

        /// <summary>
        /// Declares secondary indexes on Action, ActionType, ScheduledTimestamp and VisiteeId.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return new[]
            {
                new LiteIndex(nameof(Action)),
                new LiteIndex(nameof(ActionType)),
                new LiteIndex(nameof(ScheduledTimestamp)),
                new LiteIndex(nameof(VisiteeId))
            };
        }
        #endregion

        /// <summary>
        /// A null visitee is passed in as 0. For example, "clock", "in", 0 and an InTimestamp of 5
        /// ticks join into "clock_in_0_5". Ticks keep full time precision, so entries one tick
        /// apart get different keys.
        /// </summary>
        private static string GenerateUniqueId(string actionType, string action, int visitedUserId, DateTime inTimestamp)
        {
            var components = new List<string>() { actionType, action, visitedUserId.ToString(), inTimestamp.Ticks.ToString() };

            return components.SafeJoin("_");
        }
    }
}
