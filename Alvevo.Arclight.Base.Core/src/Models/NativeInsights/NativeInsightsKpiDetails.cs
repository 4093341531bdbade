/*
 * Stores one set of target and actual amounts for sales and collection as a LiteDB record. The
 * amounts are JSON-ignored, so code fills them in instead of deserialising them.
 */
using System;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsights
{
    [LiteDbCollectionNameV2("nikd")]
    public class NativeInsightsKpiDetails : ILiteObject
    {
        /// <summary>
        /// The key is the hash of the current UTC tick count, so it depends on when the instance
        /// was made, not on its content.
        /// </summary>
        public NativeInsightsKpiDetails()
        {
            Id = DateTime.UtcNow.Ticks.GetHashCode();
        }

        [BsonId(autoId: false)]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public decimal TargetSales { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public decimal TargetCollection { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public decimal ActualSales { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public decimal ActualCollection { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
