using Alvevo.SharedLibrary.Models.Database;
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks
{
    /// <summary>
    /// Keyed by visitee and date, so a second order for the same visitee and DateTime overwrites
    /// the first; OrderId is not part of the key.
    /// </summary>
    public class TakenOrder : ILiteObject
    {
        public TakenOrder()
        {
        }

        /// <summary>
        /// The argument order is date, visitee, order, which differs from the property order below.
        /// </summary>
        public TakenOrder(DateTime scheduledDate, int visiteeId, int orderId)
        {
            OrderId = orderId;
            ScheduledDate = scheduledDate;
            VisiteeId = visiteeId;
        }

        /// <summary>
        /// Example: visitee 12 gives "12_" followed by the scheduled date's ticks.
        /// </summary>
        public static string GenerateUniqueId(DateTime scheduledDate, int visiteeId)
        {
            return $"{visiteeId}_{scheduledDate.Ticks}";
        }

        // This is the Primary Key created from unique Note ID that prevents duplicates in data
        // LiteDB uses this internally

        [LiteDB.BsonId]
        public string Id { get => GenerateUniqueId(ScheduledDate, VisiteeId); }

        public int OrderId { get; set; }
        public DateTime ScheduledDate { get; set; }

        public int VisiteeId { get; set; }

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
