/*
 * A product tag with id, name and slug. It is stored in the LiteDB collection "wpt", with Id as
 * its key and no extra indexes declared.
 */
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Models.Attributes;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wpt")]
    public class WpProductTag : ILiteObject
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string TagName { get; set; }

        [JsonProperty("slug")]
        public string TagSlug { get; set; }

        public object LiteDbId => Id;

        /// <summary>
        /// Returns null rather than an index list.
        /// </summary>
        public LiteIndex[] GetIndexes() => null;
    }
}
