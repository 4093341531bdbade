/*
 * Describes one product as the Bagisto API sends it, mapped by Json.NET key names and with no
 * behaviour of its own.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Bagisto
{
    public class BgProduct
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("url_key")] public string UrlKey { get; set; }
        /// <summary>
        /// Price is the value to compute with, while FormatedPrice is server display text that does
        /// not change when Price changes.
        /// </summary>
        [JsonProperty("price")] public decimal Price { get; set; }
        [JsonProperty("formated_price")] public string FormatedPrice { get; set; }
        [JsonProperty("short_description")] public string ShortDescription { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("sku")] public string Sku { get; set; }
        /// <summary>
        /// Images use BgImage, the shape WpImagesBgImagesAdapter converts, and an image with no id
        /// becomes id 0 there. Variants stay untyped objects.
        /// </summary>
        [JsonProperty("images")] public IList<BgImage> Images { get; set; }
        [JsonProperty("base_image")] public BgImage BaseImage { get; set; }
        [JsonProperty("variants")] public IList<object> Variants { get; set; }
        [JsonProperty("in_stock")] public bool InStock { get; set; }
        [JsonProperty("reviews")] public BgReviews Reviews { get; set; }
        [JsonProperty("is_saved")] public bool IsSaved { get; set; }
        /// <summary>
        /// These timestamps are non-nullable, so a missing key leaves default(DateTime).
        /// </summary>
        [JsonProperty("created_at")] public DateTime CreatedAt { get; set; }
        [JsonProperty("updated_at")] public DateTime UpdatedAt { get; set; }
    }
}
