/*
 * Records one start or end event of a syncer run, with its type, timestamp, computer name and
 * remark. It is stored in LiteDB collection "wpsr" under a string Id that the caller must supply.
 */
using System;

using LiteDB;
using Newtonsoft.Json;

using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Models.Attributes;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wpsr")]
    public class WpSyncerRun : ILiteObject
    {
        /// <summary>
        /// Values used for SyncType.
        /// </summary>
        public const string SyncerTypePayment = "Payment Syncer";
        public const string SyncerTypeDebtor = "Debtor Syncer";
        public const string SyncerTypeSalesOrder = "Sales Order Syncer";

        /// <summary>
        /// Values used for Event, marking whether a record opens or closes a run.
        /// </summary>
        public const string SyncerEventEnd = "End";
        public const string SyncerEventStart = "Start";

        /// <summary>
        /// autoId is false, so a missing or repeated Id is not replaced by a generated key.
        /// </summary>
        [BsonIdAttribute(false)]
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("sync_type")]
        public string SyncType { get; set; }

        [JsonProperty("event")]
        public string Event { get; set; }

        [JsonProperty("event_timestamp")]
        public DateTime EventTimestamp { get; set; }

        [JsonProperty("computer_name")]
        public string ComputerName { get; set; }

        [JsonProperty("remark")]
        public string Remark { get; set; }

        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes() => null;
    }
}
