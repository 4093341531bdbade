/*
 * Transaction block whose reference is written under the capitalised key Reference.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardTransaction
	{
		[JsonProperty("Reference")]
		public string Reference { get; internal set; }
	}
}
