/*
 * Maps a bundle from JSON as a per-item pricing flag plus the products it contains.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
	public class WpBundleProductDetails
	{
		[JsonProperty("per_item_pricing")]
		public bool PerItemPricing { get; set; }

		[JsonProperty("products")]
		public IEnumerable<WpBundleProduct> BundleProducts { get; set; }
	}
}
