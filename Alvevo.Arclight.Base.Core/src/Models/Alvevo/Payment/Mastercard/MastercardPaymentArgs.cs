/*
 * Arguments that carry a session id, serialized under the key SessionId.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardPaymentArgs
	{
		[JsonProperty("SessionId")]
		public string SessionId { get; set; }
	}
}
