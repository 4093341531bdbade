/*
 * Maps one bundle entry from JSON: the product, optional minimum and maximum quantities, an
 * optional whole-number discount percentage and an optional fixed price.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
	public class WpBundleProduct
	{
		[JsonProperty("product")]
		public WpProduct Product { get; set; }

		[JsonProperty("minimum_quantity")]
		public decimal? MinimumQuantity { get; set; }

		[JsonProperty("maximum_quantity")]
		public decimal? MaximumQuantity { get; set; }

		[JsonProperty("discount_percentage")]
		public int? DiscountPercentage { get; set; }

		[JsonProperty("price")]
		public decimal? FixedPrice { get; set; }
	}
}
