/*
 * Order details with no JsonProperty attributes, so Json.NET writes them under their C# names. The
 * internal setters mean only this assembly fills them.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard
{
	public class MastercardOrder
	{
		public decimal Amount { get; internal set; }

		public string Currency { get; internal set; }

		public string Description { get; internal set; }

		public string Id { get; internal set; }

		public string Reference { get; internal set; }
	}
}
