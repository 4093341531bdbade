using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using System;
using System.Text.Json.Serialization;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks
{
    /// <summary>
    /// Stored in the LiteDB collection "nts".
    /// </summary>
    [LiteDbCollectionNameV2("nts")]
    public class Notes : ILiteObject
    {
        public Notes()
        {
        }

        public Notes(string noteContent, DateTime scheduledDate, int visitedUserId)
        {
            NoteContent = noteContent;
            ScheduledDate = scheduledDate;
            VisitedUserId = visitedUserId;
        }

        /// <summary>
        /// Key format is "{userId}_{ticks}", so there is one note per user per exact scheduled
        /// DateTime.
        /// </summary>
        public static string GenerateUniqueId(DateTime scheduledDate, int visitedUserId)
        {
            return $"{visitedUserId}_{scheduledDate.Ticks}";
        }

        // This is the Primary Key created from unique Note ID that prevents duplicates in data
        // LiteDB uses this internally

        [LiteDB.BsonId]
        public string Id { get => GenerateUniqueId(ScheduledDate, VisitedUserId); }

        public string NoteContent { get; set; }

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
