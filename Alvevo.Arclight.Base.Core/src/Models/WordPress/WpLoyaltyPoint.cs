/*
 * Holds a customer's loyalty point balance, expiry details and point logs, and is stored in a
 * LiteDB collection keyed by customer id.
 */
using System;
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wplp")]
    public class WpLoyaltyPoint : ILiteObject
    {
        /// <summary>
        /// Not part of the JSON, so it is set locally. BsonId(false) makes it the document id
        /// without auto-generation.
        /// </summary>
        [JsonIgnore]
        [BsonId(false)]
        public int CustomerId { get; set; }

        [JsonProperty("points")]
        public decimal Points { get; set; }

        [JsonProperty("total_point_expiring_soon")]
        public decimal? TotalPointExpiringSoon { get; set; }
        
        [JsonProperty("expired_at")]
        public DateTime? ExpiredAt { get; set; }

        [JsonProperty("log")]
        public IList<WpLoyaltyPointLog> Logs { get; set; }

        /// <summary>
        /// Exposes CustomerId as the id for the ILiteObject storage layer.
        /// </summary>
        [JsonIgnore]
        public object LiteDbId => CustomerId;

        /// <summary>
        /// Returns null instead of an index list.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
