/*
 * Merchant block that holds only a name, under the JSON key name.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardMerchant
	{
		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
