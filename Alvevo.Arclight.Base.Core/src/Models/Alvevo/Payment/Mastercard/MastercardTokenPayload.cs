/*
 * Request body that pairs a session reference with a source of funds, under the keys session and
 * sourceOfFunds.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardTokenPayload
	{
		[JsonProperty("session")]
		public MastercardSession Session { get; set; }

		[JsonProperty("sourceOfFunds")]
		public MastercardSourceOfFunds SourceOfFunds { get; set; }
	}
}
