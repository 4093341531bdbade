/*
 * Gateway session reply. Token has no JsonProperty and an internal setter, so Json.NET leaves it
 * unset and code in this assembly fills it.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardGetSessionResponse
	{
		[JsonProperty("merchant")]
		public string Merchant { get; set; }

		[JsonProperty("result")]
		public string Result { get; set; }

		[JsonProperty("session")]
		public MastercardSessionResponse Session { get; set; }

		public MastercardTokenResponse Token { get; internal set; }
	}
}
