/*
 * A visibility flag for one category under a price tag and, when UserId is set, a single user,
 * stored in the LiteDB collection "wcv" under its Id.
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionNameV2("wcv")]
    public class WpCategoryVisibility : IPriceBookItem, ILiteObject
    {
        [LiteDB.BsonId(false)]
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("category_id")]
        public int CategoryId { get; set; }

        [JsonProperty("price_tag")]
        public string PriceTag { get; set; }

        [JsonProperty("user_id")]
        public int? UserId { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }

        #region ILiteObject

        [JsonIgnore]
        public object LiteDbId => this.Id;

        /// <summary>
        /// No secondary indexes are declared, and the result is null rather than an empty array.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }

        #endregion
    }
}
