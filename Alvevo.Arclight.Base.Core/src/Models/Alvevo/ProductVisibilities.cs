/*
 * Cached visibility entries for one id in a LiteDB collection, with a product-group flag and a
 * default visibility.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    [LiteDbCollectionName("pv")]
    public class ProductVisibilities : ILiteObject
    {
        [LiteDB.BsonId(false)]
        public int Id { get; set; }

        public IList<WpProductVisibility> Items { get; set; }

        public bool IsProductGroupVisibility { get; set; }

        /// <summary>
        /// Starts as true when constructed; a stored or deserialized value replaces it when
        /// present.
        /// </summary>
        public bool DefaultVisibility { get; set; } = true;

        /// <summary>
        /// System.Text.Json's JsonIgnore, which Newtonsoft.Json serialization does not honour.
        /// </summary>
        [JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
