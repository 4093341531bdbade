/*
 * Interaction settings for a payment request: the operation, the display options and the merchant
 * name. OperationPurchase is a value for Operation.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardInteraction
	{
		public const string OperationPurchase = "PURCHASE";

		[JsonProperty("operation")]
		public string Operation { get; set; }

		[JsonProperty("displayControl")]
		public MastercardDisplayControl DisplayControl { get; set; }

		[JsonProperty("merchant")]
		public MastercardMerchant Merchant { get; set; }
	}
}
