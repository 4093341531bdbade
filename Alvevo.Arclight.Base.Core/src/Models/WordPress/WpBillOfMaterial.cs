/*
 * Maps one bill-of-materials line from JSON: component SKU, product id, unit of measure, quantity
 * and source location code.
 */
namespace Alvevo.Arclight.Base.Core.Models.WordPress;

using Newtonsoft.Json;

public class WpBillOfMaterial
{
	[JsonPropertyAttribute("sku")]
	public string Sku { get; set; }

	[JsonPropertyAttribute("uom")]
	public string Uom { get; set; }

	[JsonPropertyAttribute("quantity")]
	public decimal Quantity { get; set; }

	[JsonPropertyAttribute("from_location_code")]
	public string FromLocationCode { get; set; }

	[JsonPropertyAttribute("product_id")]
	public int ProductId { get; set; }
}
