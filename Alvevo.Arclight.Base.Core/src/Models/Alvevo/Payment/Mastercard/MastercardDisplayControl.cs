/*
 * Display options for the hosted payment page. BillingAddressHide is a value for BillingAddress.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardDisplayControl
	{
		public const string BillingAddressHide = "HIDE";

		[JsonProperty("billingAddress")]
		public string BillingAddress { get; set; }
	}
}
