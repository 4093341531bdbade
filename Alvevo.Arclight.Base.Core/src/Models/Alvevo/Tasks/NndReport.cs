using System;
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks
{
    /// <summary>
    /// Stored in the LiteDB collection "nr".
    /// </summary>
    [LiteDbCollectionNameV2("nr")]
    public class NndReport : ILiteObject
    {
        public NndReport()
        {
        }

        public NndReport(IList<WpNndBrand> brands, DateTime scheduledDate, int visitedUserId)
        {
            Brands = brands;
            ScheduledDate = scheduledDate;
            VisitedUserId = visitedUserId;
        }

        /// <summary>
        /// Uses the same "{userId}_{ticks}" key format as the other task records. Uniqueness only
        /// holds within this collection.
        /// </summary>
        public static string GenerateUniqueId(DateTime scheduledDate, int visitedUserId)
        {
            return $"{visitedUserId}_{scheduledDate.Ticks}";
        }

        public IList<WpNndBrand> Brands { get; set; }

        // This is the Primary Key created from unique Note ID that prevents duplicates in data
        // LiteDB uses this internally

        [LiteDB.BsonId]
        public string Id { get => GenerateUniqueId(ScheduledDate, VisitedUserId); }

        public DateTime ScheduledDate { get; set; }

        public int VisitedUserId { get; set; }

        /// <summary>
        /// Dummy properties needed for LiteDB
        /// converting this into a NonSerialized variable
        /// </summary>
        [JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
