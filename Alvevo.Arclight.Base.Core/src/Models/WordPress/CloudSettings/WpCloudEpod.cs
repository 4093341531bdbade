/*
 * Carries a single enabled flag, which reads as false when its key is absent.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudEpod
    {
        [JsonProperty("enabled")] public bool Enabled { get; set; }

    }
}
