/*
 * Represents a brand with its list of nnd strings, exchanged as JSON and stored in the LiteDB
 * collection named wnnb, keyed by its slug.
 */
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    [LiteDbCollectionNameV2("wnnb")]
    public class WpNndBrand : ILiteObject
    {
        /// <summary>
        /// Excluded from JSON by JsonIgnore.
        /// </summary>
        [JsonIgnore, LocalAnnotation]
        public int Index { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("nnd")]
        public IList<string> Nnds { get; set; }

        [JsonProperty("slug"), BsonId(false)]
        public string Slug { get; set; }
        
        /// <summary>
        /// Returns the slug, matching the BsonId on Slug.
        /// </summary>
        [JsonIgnore]
        public object LiteDbId => Slug;

        /// <summary>
        /// Returns null instead of an index list.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
