/*
 * Maps four optional JSON flags, keyed direct, rep, inventory and drive; each is nullable, so a
 * missing key stays null, not false.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudAppToShow
    {
        [JsonProperty("direct")]
        public bool? Direct { get; set; }

        [JsonProperty("rep")]
        public bool? Rep { get; set; }

        [JsonProperty("inventory")]
        public bool? Inventory { get; set; }

        [JsonProperty("drive")]
        public bool? Drive { get; set; }
    }
}
