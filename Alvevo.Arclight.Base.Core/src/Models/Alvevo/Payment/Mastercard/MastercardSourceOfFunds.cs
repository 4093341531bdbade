/*
 * Source of funds for a payment: card details under provided, plus token and type strings.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardSourceOfFunds
	{
		[JsonProperty("provided")]
		public MastercardProvided Provided { get; set; }

		[JsonProperty("token")]
		public string Token { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }
	}
}
