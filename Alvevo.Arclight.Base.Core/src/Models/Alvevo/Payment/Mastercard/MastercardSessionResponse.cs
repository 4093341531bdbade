/*
 * Session data returned by the gateway, with each property bound to its camelCase key.
 * AuthenticationLimit is read as an int; every other field is a string.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardSessionResponse
	{
		[JsonProperty("aes256Key")]
		public string AES256Key { get; set; }

		[JsonProperty("authenticationLimit")]
		public int AuthenticationLimit { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("updateStatus")]
		public string UpdateStatus { get; set; }

		[JsonProperty("version")]
		public string Version { get; set; }
	}
}
