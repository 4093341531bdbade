/*
 * Maps a bundled item's priced-individually flag from JSON.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
	public class WpBundledItem
	{
		[JsonProperty("priced_individually")]
		public bool PricedIndividually { get; set; }
	}
}
