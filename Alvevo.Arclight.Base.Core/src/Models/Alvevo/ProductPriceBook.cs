/*
 * Caches the price book entries of one product in a LiteDB collection, keyed by ProductId.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    [LiteDbCollectionName("ppb")]
    public class ProductPriceBook : ILiteObject
    {
        /// <summary>
        /// BsonId(false) turns off automatic ids, so ProductId must be set before saving, and each
        /// product has one document.
        /// </summary>
        [LiteDB.BsonId(false)]
        public int ProductId { get; set; }

        public IList<WpPriceBookItem> Items { get; set; }

        /// <summary>
        /// This JsonIgnore comes from System.Text.Json, so Newtonsoft.Json serialization does not
        /// honour it.
        /// </summary>
        [JsonIgnore]
        public object LiteDbId => ProductId;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
