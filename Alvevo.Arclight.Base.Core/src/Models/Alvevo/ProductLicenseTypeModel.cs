/*
 * License type read from snake_case JSON and cached in a LiteDB collection, keyed by Id, together
 * with its list of possible product groups.
 */
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    [LiteDbCollectionName("plt")]
    public class ProductLicenseTypeModel : ILiteObject
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("mechanism")]
        public string Mechanism { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("possible_product_groups")]
        public IList<string> PossibleProductGroups { get; set; }

        public object LiteDbId => Id;

        /// <summary>
        /// Returns null, so no indexes are declared for this collection.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
