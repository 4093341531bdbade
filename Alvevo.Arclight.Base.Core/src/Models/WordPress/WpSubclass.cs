/*
 * Stores a subclass code and its margin percentage in a LiteDB collection, deserialized from JSON;
 * the JSON id is used as the document id instead of a generated one.
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wpsc")]
    public class WpSubclass : ILiteObject
    {
        [BsonId(autoId: false)]
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("subclass_code")]
        public string SubclassCode { get; set; }

        [JsonProperty("margin_percentage")]
        public decimal MarginPercentage { get; set; }

        [JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
