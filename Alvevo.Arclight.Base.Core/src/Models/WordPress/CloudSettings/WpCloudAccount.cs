/*
 * Maps a cloud account's default buying location code from the JSON key
 * default_buying_location_code.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudAccount
    {
        [JsonProperty("default_buying_location_code")]
        public string DefaultBuyingLocationCode { get; set; }
    }
}
