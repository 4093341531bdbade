/*
 * Usage timestamps for a stored token. Json.NET parses lastUpdated and lastUsed into DateTime
 * values.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardUsage
	{
		[JsonProperty("lastUpdated")]
		public DateTime LastUpdated { get; set; }

		[JsonProperty("lastUpdatedBy")]
		public string LastUpdatedBy { get; set; }

		[JsonProperty("lastUsed")]
		public DateTime LastUsed { get; set; }
	}
}
