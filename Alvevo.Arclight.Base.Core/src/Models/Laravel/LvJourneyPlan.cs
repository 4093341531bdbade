/*
 * Maps a journey plan from JSON and keeps it as a record in a local LiteDB collection. The
 * nullable JSON id is turned into a non-null integer key, and the IsAdhoc flag is given an index.
 */
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    [LiteDbCollectionName("lvjp")]
    public class LvJourneyPlan : ILiteObject
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        /// <summary>
        /// A null Id maps to 0, so every plan read without an id gets the same key, 0.
        /// </summary>
        [BsonId(autoId: false)]
        public int JourneyPlanListId => Id ?? default(int);

        [JsonProperty("is_adhoc")]
        public bool IsAdhoc { get; set; }

        [JsonProperty("start_date")]
        public System.DateTime? StartDate { get; set; }
        
        [JsonProperty("end_date")]
        public System.DateTime? EndDate { get; set; }
        
        [JsonProperty("tasks")]
        public IList<LvTaskFromJourneyPlan> JourneyPlanTask { get; set; }

        public object LiteDbId => JourneyPlanListId;

        public LiteIndex[] GetIndexes()
        {
            return new LiteIndex[]
            {
                new LiteIndex(nameof(IsAdhoc), false)
            };
        }
    }
}
