using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks
{
    /// <summary>
    /// Stored in the LiteDB collection "fsr"; there is one record per visited user per scheduled
    /// date.
    /// </summary>
    [LiteDbCollectionNameV2("fsr")]
    public class ForwardStockReport : ILiteObject
    {
        public ForwardStockReport()
        {
        }

        public ForwardStockReport(int? imageId, string imageUrl, string imageLocalPath, decimal? percentage, DateTime scheduledDate, int visitedUserId)
        {
            ImageId = imageId;
            ImageUrl = imageUrl;
            ImageLocalPath = imageLocalPath;
            Percentage = percentage;
            ScheduledDate = scheduledDate;
            VisitedUserId = visitedUserId;
        }

        /// <summary>
        /// The key is built as "{userId}_{ticks}", for example user 7 gives "7_" followed by the
        /// DateTime tick count. Two values with the same ticks map to the same key, and the time of
        /// day is part of it.
        /// </summary>
        public static string GenerateUniqueId(DateTime scheduledDate, int visitedUserId)
        {
            return $"{visitedUserId}_{scheduledDate.Ticks}";
        }

        // This is the Primary Key created from unique Note ID that prevents duplicates in data
        // LiteDB uses this internally

        [LiteDB.BsonId]
        public string Id { get => GenerateUniqueId(ScheduledDate, VisitedUserId); }

        public int? ImageId { get; set; }
        public string ImageUrl { get; set; }
        public string ImageLocalPath { get; set; }

        /// <summary>
        /// Nullable, so no value stays distinct from zero.
        /// </summary>
        public decimal? Percentage { get; set; }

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
