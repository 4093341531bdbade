/*
 * Session reference that carries only the id, under the JSON key id.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardSession
	{
		[JsonProperty("id")]
		public string Id { get; set; }
	}
}
