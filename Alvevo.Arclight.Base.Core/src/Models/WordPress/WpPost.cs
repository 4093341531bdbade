/*
 * A post received as JSON and stored in LiteDB under its Id, indexed by the local Category and Tag
 * fields. Getters derive display values from the raw fields: banner and tile URLs are trimmed from
 * the image's medium and the thumbnail's small source, a missing modified date becomes
 * DateTime.MinValue, and a missing highlight flag reads as false.
 */
using System;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wppst")]
    public class WpPost : ILiteObject
    {
        [BsonId(autoId: false)]
        [JsonProperty("id")]
        public int Id { get; set; }
        
        [JsonProperty("title")]
        public WpRenderable Title { get; set; }
        
        [JsonProperty("content")]
        public WpRenderable Content { get; set; }
        
        /// <summary>
        /// Filled from "date_gmt"; "created_at" goes separately into CreatedAtValue.
        /// </summary>
        [JsonProperty("date_gmt")]
        public DateTime CreatedAt { get; set; }
        
        [JsonProperty("image")]
        public WpStampImage Image { get; set; }
        
        [JsonProperty("thumbnail")]
        public WpStampImage Thumbnail { get; set; }

        [JsonIgnore]
        public string BannerImageUrl { get => StringUtil.Trim(Image?.SourceUrlMedium); }
        
        [JsonIgnore]
        public string TileImageUrl { get => StringUtil.Trim(Thumbnail?.SourceUrlSmall); }

        /// <summary>
        /// With no "modified_gmt" in the JSON this returns DateTime.MinValue, so GetModifiedAtText
        /// would then format year 1.
        /// </summary>
        [JsonIgnore]
        public DateTime ModifiedAt { get => ModifiedGmt ?? DateTime.MinValue; }

        [JsonProperty("modified_gmt")]
        public DateTime? ModifiedGmt { get; set; }

        [JsonProperty("is_highlight")]
        public bool? IsHighlightedValue { get; set; }
        
        [JsonIgnore]
        public bool IsHighlighted { get => IsHighlightedValue.GetValueOrDefault();  }

        /// <summary>
        /// Category and Tag are assigned locally, not read from JSON, and both are indexed, so they
        /// must be set before storing for lookups by them to find the post.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        public DetailsMode Category { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public int? Tag { get; set; }

        [JsonIgnore]
        public object LiteDbId => Id;
        
        [JsonProperty("created_at")]
        public DateTime? CreatedAtValue { get; set; }

        public LiteIndex[] GetIndexes()
        {
            return new[]
            {
                new LiteIndex(nameof(Category)),
                new LiteIndex(nameof(Tag)),
            };
        }

        /// <summary>
        /// Formats with DateTime.ToString, so the output follows the current culture where the
        /// format leaves that open.
        /// </summary>
        public string GetModifiedAtText(string format)
        {
            return ModifiedAt.ToString(format);
        }
    }
}
