/*
 * A LiteDB record of a trip's start and optional end time, stored in the collection named by the
 * attribute and keyed by its integer id.
 */
using System;
using LiteDB;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Models.Attributes;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
    [LiteDbCollectionNameV2("setsm")]
    public class StartEndTripSummaryModel : ILiteObject
    {
        /// <summary>
        /// With autoId off, the id is not generated on insert and must be set by the caller.
        /// </summary>
        [BsonId(false)]
        [JsonProperty("id")]
        public int Id { get; set; }
        public string TripID { get; set; }
        public string LastTripDateTime { get; set; }
        public DateTime TripStartDateTime { get; set; }
        public DateTime? TripEndDateTime { get; set; }
        public bool IsTripIdAvailable { get; set; }
        public object LiteDbId => Id;
        /// <summary>
        /// Returns null, so no extra indexes are declared.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
