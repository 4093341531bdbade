/*
 * Top-level payment request that nests order, transaction, interaction and session objects beside
 * the merchant identifier, each under its camelCase JSON key.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardPayment
	{
		[JsonProperty("merchant")]
		public string Merchant { get; set; }

		[JsonProperty("order")]
		public MastercardOrder Order { get; set; }

		[JsonProperty("transaction")]
		public MastercardTransaction Transaction { get; set; }

		[JsonProperty("interaction")]
		public MastercardInteraction Interaction { get; set; }

		[JsonProperty("session")]
		public MastercardSession Session { get; set; }
	}
}
