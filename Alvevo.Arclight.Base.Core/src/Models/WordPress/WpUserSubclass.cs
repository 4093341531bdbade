/*
 * Links a user id to a subclass id as one JSON-mapped record, stored in the LiteDB collection
 * "wpusc" under its own id. GetIndexes returns null instead of an array of indexes.
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wpusc")]
    public class WpUserSubclass : ILiteObject
    {
        [JsonProperty("id")]
        [BsonId(false)]
        public int Id { get; set; }

        [JsonProperty("subclass_id")]
        public int SubclassId { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonIgnore]
        public object LiteDbId
        {
            get { return Id; }
        }

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
