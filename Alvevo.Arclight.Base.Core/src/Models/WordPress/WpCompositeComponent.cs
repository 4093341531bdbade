/*
 * One selectable component of a composite product: the products it offers plus optional quantity
 * limits, discount or fixed-price settings and order minimums, all nullable so that an absent JSON
 * field stays null. The computed members turn those nullables into plain answers for quantity
 * suggestions, minimum-order checks and whether the component is free.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpCompositeComponent : IQuantityRange
    {
        [JsonProperty("name")]
        public string ComponentSelectionName { get; set; }

        [JsonProperty("products")]
        public IEnumerable<WpProduct> Products { get; set; }

        // Applied per composited product individually
        [JsonProperty("minimum_quantity")]
        public decimal? MinimumQuantity { get; set; }

        // Applied per composited product individually
        [JsonProperty("maximum_quantity")]
        public decimal? MaximumQuantity { get; set; }

        [JsonProperty("discount_percentage")]
        public decimal? DiscountPercentage { get; set; }

        [JsonProperty("discount_on_regular_price")]
        public bool? DiscountOnRegularPrice { get; set; }

        [JsonProperty("discount_amount")]
        public decimal? DiscountAmount { get; set; }

        [JsonProperty("price")]
        public decimal? FixedPrice { get; set; }

        [JsonProperty("number_of_different_products_allowed")]
        public int? NumberOfDifferentProductsAllowed { get; set; }

        // Based on sum of all composited products in a component
        [JsonProperty("composite_minimum_order")]
        public decimal? CompositeMinimumOrder { get; set; }

        [JsonProperty("purchase_with_purchase_minimum_order")]
        public decimal? PurchaseWithPurchaseCompositeMinimumOrder { get; set; }

        // Different SKU free feature
        [JsonProperty("different_sku_free_quantity")]
        public decimal? DifferentSkuFreeQuantity { get; set; }

        /// <summary>
        /// Prefers the minimum, then the maximum, then zero: a null minimum with a maximum of 5
        /// gives 5, and both null gives 0.
        /// </summary>
        [JsonIgnore]
        public decimal SuggestedQuantity => MinimumQuantity ?? MaximumQuantity ?? 0;

        /// <summary>
        /// False when the minimum order is null, zero or negative.
        /// </summary>
        [JsonIgnore]
        public bool HasMinimumOrder =>
            CompositeMinimumOrder.HasValue && CompositeMinimumOrder > 0;

        [JsonIgnore]
        public bool HasPurchaseWithPurchaseMinimumOrder =>
            PurchaseWithPurchaseCompositeMinimumOrder.HasValue && PurchaseWithPurchaseCompositeMinimumOrder > 0;

        /// <summary>
        /// Only an exact 100 percent counts; a null percentage compares false, and neither
        /// DiscountAmount nor FixedPrice is considered.
        /// </summary>
        public bool IsComponentFree()
        {
            return this.DiscountPercentage == 100;
        }
    }
}
