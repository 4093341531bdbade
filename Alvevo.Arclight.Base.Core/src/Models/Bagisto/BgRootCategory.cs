/*
 * Top-level category record from the Bagisto API, deserialized by Json.NET key names with no logic
 * of its own.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Bagisto
{
    public class BgRootCategory
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Code, ImageUrl and Additional are typed object, so any JSON value, null included, is
        /// held without conversion.
        /// </summary>
        [JsonProperty("code")]
        public object Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("display_mode")]
        public string DisplayMode { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("meta_title")]
        public string MetaTitle { get; set; }

        [JsonProperty("meta_description")]
        public string MetaDescription { get; set; }

        [JsonProperty("meta_keywords")]
        public string MetaKeywords { get; set; }

        /// <summary>
        /// Status is numeric here, unlike the string status on BgOrder.
        /// </summary>
        [JsonProperty("status")]
        public long Status { get; set; }

        [JsonProperty("image_url")]
        public object ImageUrl { get; set; }

        [JsonProperty("additional")]
        public object Additional { get; set; }

        /// <summary>
        /// These timestamps are DateTimeOffset, which keeps the offset from the JSON text, unlike
        /// the DateTime timestamps on BgOrder and BgProduct.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTimeOffset UpdatedAt { get; set; }
    }
}
