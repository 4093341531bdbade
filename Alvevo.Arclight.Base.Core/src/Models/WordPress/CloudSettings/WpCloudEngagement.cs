/*
 * Carries a single loyalty flag, which stays false when its key is absent.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudEngagement
    {
        [JsonProperty("enable_loyalty")] public bool EnableLoyalty { get; set; }
    }
}
