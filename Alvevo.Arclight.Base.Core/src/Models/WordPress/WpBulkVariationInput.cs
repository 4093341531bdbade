/*
 * Maps a product's bulk variation form settings from JSON: whether it is enabled and which
 * attributes form its columns and rows.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
	public class WpBulkVariationInput
	{
		[JsonProperty("bulk_variation_form")]
		public bool? IsEnabled { get; set; }

		[JsonProperty("columns")]
		public string ColumnAttributeName { get; set; }

		[JsonProperty("rows")]
		public string RowAttributeName { get; set; }
	}
}
