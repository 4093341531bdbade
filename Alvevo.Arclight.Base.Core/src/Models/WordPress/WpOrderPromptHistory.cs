/*
 * A stock count event exchanged as JSON and stored in LiteDB, with its counted items, related
 * orders and a local-only list of order quantities. Two properties carry BsonId, but LiteDbId
 * returns OrderPromptId, not the JSON id.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionNameV2("woph")]
    public class WpOrderPromptHistory : ILiteObject
    {
        /// <summary>
        /// Status holds one of these three strings; they are compared as plain text.
        /// </summary>
        public const string StatusCancelled = "cancelled";
        public const string StatusEnded = "ended";
        public const string StatusStarted = "started";
        
        public const string StockCountEventDatabaseKey = "SCE";

        [BsonId(autoId: true)]
        [JsonIgnore]
        public int OrderPromptId { get; set; }

        [JsonProperty("branch_id")]
        public int BranchId { get; set; }

        [JsonProperty("current_take_number")]
        public int CurrentTakeNumber { get; set; }

        [BsonId(autoId: false)]
        [JsonProperty("id")]
        public int Id { get; set; }     
    
        [JsonProperty("started_at")]
        public DateTime StartedAt { get; set; }

        [JsonProperty("ended_at")]
        public DateTime EndedAt { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("event_date")]
        public DateTime? EventDate { get; set; }

        [JsonProperty("supervisor_id")]
        public int SupervisorId { get; set; }

        [JsonProperty("items")]
        public IEnumerable<WpStockCountEventItem> StockCountEventItems { get; set; }
        
        [JsonProperty("orders")]
        public IEnumerable<WpOrder> StockEventOrderItems { get; set; }

        /// <summary>
        /// Local-only data, excluded from JSON.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        public IEnumerable<OrderHistoryQuantity> OrderHistoryQuantity { get; set; }

        /// <summary>
        /// Uses StartedAt when EventDate is missing. For example, a null EventDate with StartedAt
        /// set to a given morning returns that morning.
        /// </summary>
        [BsonIgnore]
        public DateTime GetEventDate()
        {
            return EventDate ?? StartedAt;
        }

        public object LiteDbId => OrderPromptId;
        /// <summary>
        /// Returns null rather than an empty array, so callers must handle null when declaring
        /// indexes.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
