/*
 * Token reply from the gateway, bound key by key with JsonProperty. SourceOfFunds reuses the shape
 * sent in MastercardTokenPayload, so returned card details read into the same classes, and Usage
 * holds the token's update and use timestamps.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardTokenResponse
	{
		[JsonProperty("repositoryId")]
		public string RepositoryId { get; set; }

		[JsonProperty("result")]
		public string Result { get; set; }

		[JsonProperty("sourceOfFunds")]
		public MastercardSourceOfFunds SourceOfFunds { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("usage")]
		public MastercardUsage Usage { get; set; }

		[JsonProperty("verificationStrategy")]
		public string VerificationStrategy { get; set; }

		[JsonProperty("token")]
		public string Token { get; set; }
	}
}
