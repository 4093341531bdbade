/*
 * JSON shape of card details, with each property bound to a camelCase key by JsonProperty. All
 * seven fields, including expiry and number, are strings.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardCard
	{
		[JsonProperty("brand")]
		public string Brand { get; set; }

		[JsonProperty("expiry")]
		public string Expiry { get; set; }

		[JsonProperty("fundingMethod")]
		public string FundingMethod { get; set; }

		[JsonProperty("issuer")]
		public string Issuer { get; set; }

		[JsonProperty("number")]
		public string Number { get; set; }

		[JsonProperty("scheme")]
		public string Scheme { get; set; }

		[JsonProperty("securityCode")]
		public string SecurityCode { get; set; }
	}
}
