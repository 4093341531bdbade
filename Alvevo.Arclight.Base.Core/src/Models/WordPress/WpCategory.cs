/*
 * A product category as delivered by the WordPress JSON feed and stored in the LiteDB collection
 * "wpc", keyed by its WordPress Id. Properties marked JsonIgnore and LocalAnnotation, such as
 * AncestorIds, IsEmpty and MenuOrder, are never read from the JSON, so they keep their defaults
 * until something sets them. The constants give fixed ids, names and keys for the synthetic Must
 * Sell and Frequently Purchased categories, plus the LiteDB expressions that GetIndexes registers.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wpc")]
    public class WpCategory : ICatalogItem, ILiteObject
    {
        public const string RewardsCategoryName = "Rewards";

        public const string FrequentlyPurchasedCategoryName = "Frequently Purchased";

        /// <summary>
        /// Need to set to a const because this is used as a LiteDB key
        /// </summary>
        public const int FrequentlyPurchasedCategoryId = -2;

        public const int TopMostCategoryId = 0;

        public const string FrequentlyPurchasedCategoryDatabaseKey = "FPPC";

        public const string MustSellCategorySlug = "must-sell";

        public const string MustSellCategoryName = "Must Sell";

        /// <summary>
        /// Need to set to a const because this is used as a LiteDB key
        /// </summary>
        public const int MustSellCategoryId = -1;

        public const string MustSellCategoryDatabaseKey = "MSC";

        /// <summary>
        /// LiteDB path over every element of AncestorIds, so the index gets one entry per ancestor
        /// and a query can match a category by any of its ancestor ids.
        /// </summary>
        public const string AncestorIdsExpression = "$.AncestorIds[*]";

        /// <summary>
        /// Indexing the lowercased Name lets name lookups ignore case.
        /// </summary>
        public const string NameLowerExpression = "LOWER($.Name)";

        /// <summary>
        /// With auto-id turned off, LiteDB stores the Id exactly as given, so it must be set before
        /// the record is inserted.
        /// </summary>
        [LiteDB.BsonId(false)]
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Null when Name is null, because of the null-conditional call.
        /// </summary>
        [JsonIgnore]
        public string CategoryDisplayName => Name?.RemoveHtmlAndDecode();

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("parent")]
        public int ParentCategoryId { get; set; }

        [JsonProperty("count")]
        public int ProductsCount { get; set; }

        [JsonProperty("image")]
        public string ImageUrl { get; set; }
        
        [JsonProperty("image_small")]
        public string SmallImageUrl { get; set; }
        
        [JsonProperty("image_medium")]
        public string MediumImageUrl { get; set; }
        
        [JsonProperty("image_large")]
        public string LargeImageUrl { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public bool IsReward { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public bool IsEmpty { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public int MenuOrder { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public IEnumerable<int> AncestorIds { get; set; }

        /// <summary>
        /// Self comes first, then AncestorIds in their own order: Id 7 with AncestorIds [3, 1]
        /// gives [7, 3, 1], and null or empty AncestorIds give just [7].
        /// </summary>
        public IEnumerable<int> GetAncestorIdsIncludingSelf()
        {
            var result = new List<int> {Id};

            if (AncestorIds != null && AncestorIds.Any())
            {
                result.AddRange(AncestorIds);
            }

            return result;
        }

        /// <summary>
        /// Falls back to ImageUrl when the small URL is null or empty, so the result can still be
        /// null or empty if ImageUrl is.
        /// </summary>
        public string GetSmallThumbnailImageUrl()
        {
            return string.IsNullOrEmpty(SmallImageUrl) ? ImageUrl : SmallImageUrl;
        }

        public string GetMediumThumbnailImageUrl()
        {
            return string.IsNullOrEmpty(MediumImageUrl) ? ImageUrl : MediumImageUrl;
        }

        public string GetLargeThumbnailImageUrl()
        {
            return string.IsNullOrEmpty(LargeImageUrl) ? ImageUrl : LargeImageUrl;
        }

        #region ILiteObject

        [JsonIgnore]
        public object LiteDbId => Id;

        /// <summary>
        /// Two indexes are built from the named path expressions above, and two directly on the
        /// IsEmpty and ParentCategoryId properties.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return new[]
            {
                new LiteIndex(nameof(AncestorIdsExpression), AncestorIdsExpression, false),
                new LiteIndex(nameof(NameLowerExpression), NameLowerExpression, false),
                new LiteIndex(nameof(IsEmpty), false),
                new LiteIndex(nameof(ParentCategoryId), false)
            };
        }

        #endregion
    }
}
