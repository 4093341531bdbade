/*
 * Carries the compatibility flag for auto power suite mode from the cloud settings JSON.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCompatibility
    {
        [JsonProperty("auto_power_suite_mode")]
        public bool AutoPowerSuiteMode { get; set; }
    }
}
