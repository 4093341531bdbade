/*
 * One line item of a product task payload. Every field is nullable, so a line can carry a product
 * or a variation with any subset of quantity, price, reference price and expiry date.
 */
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload
{
    public class LvTaskLineItemData
    {
        [JsonProperty("product_id")] public int? ProductId { get; set; }
        [JsonProperty("variation_id")] public int? VariationId { get; set; }
        [JsonProperty("quantity")] public decimal? Quantity { get; set; }
        [JsonProperty("price")] public decimal? Price { get; set; }
        [JsonProperty("reference_price")] public decimal? ReferencePrice { get; set; }
        [JsonProperty("expiry_date")] public DateTime? ExpiryDate { get; set; }
    }
}
