/*
 * Wrapper that nests card details under the JSON key card.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardProvided
	{
		[JsonProperty("card")]
		public MastercardCard Card { get; set; }
	}
}
