/*
 * Payment reply with 3-D Secure data. The JsonProperty names map keys that begin with a digit or
 * an underscore, such as 3DSecure, onto valid C# property names.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Check3ds;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardResponse
	{
		[JsonProperty("3DSecure")]
		public Check3dSecure ThreeDSecure { get; set; }

		[JsonProperty("_3DSecureId")]
		public string ThreeDSecureId { get; set; }

		[JsonProperty("merchant")]
		public string Merchant { get; set; }

		[JsonProperty("response")]
		public Check3dsResponse Response { get; set; }
	}
}
