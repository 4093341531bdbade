/*
 * Maps a rough stock rule from JSON: a comparison operator, a quantity, the display text, and
 * whether adding to cart is blocked.
 */
namespace Alvevo.Arclight.Base.Core.Models.WordPress;

using Newtonsoft.Json;

public class WpRoughStockQuantity
{
	[JsonPropertyAttribute("comparison")]
	public string ComparisonOperator { get; set; }

	[JsonPropertyAttribute("quantity")]
	public decimal Quantity { get; set; }

	[JsonPropertyAttribute("display_as")]
	public string DisplayAs { get; set; }

	[JsonPropertyAttribute("prevent_adding_to_cart")]
	public bool PreventAddingToCart { get; set; }
}
