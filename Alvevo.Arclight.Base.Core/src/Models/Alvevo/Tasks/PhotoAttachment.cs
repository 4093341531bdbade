using Alvevo.SharedLibrary.Models.Database;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks
{
    /// <summary>
    /// Unlike its sibling records this class has no collection-name attribute, so the collection
    /// name comes from elsewhere.
    /// </summary>
    public class PhotoAttachment : ILiteObject
    {
        public PhotoAttachment()
        {
        }

        /// <summary>
        /// Images holds the images already known, while ImageToUploadPaths holds local files
        /// waiting to be uploaded.
        /// </summary>
        public PhotoAttachment(IList<WpTaskDataImage> images, IList<string> imageToUploadPaths, DateTime scheduledDate, int visitedUserId)
        {
            Images = images;
            ImageToUploadPaths = imageToUploadPaths;
            ScheduledDate = scheduledDate;
            VisitedUserId = visitedUserId;
        }

        /// <summary>
        /// The key is "{userId}_{ticks}", the same format the other task records use.
        /// </summary>
        public static string GenerateUniqueId(DateTime scheduledDate, int visitedUserId)
        {
            return $"{visitedUserId}_{scheduledDate.Ticks}";
        }

        // This is the Primary Key created from unique Note ID that prevents duplicates in data
        // LiteDB uses this internally

        [LiteDB.BsonId]
        public string Id { get => GenerateUniqueId(ScheduledDate, VisitedUserId); }

        public IList<WpTaskDataImage> Images { get; set; }
        
        public IList<string> ImageToUploadPaths { get; set; }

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
