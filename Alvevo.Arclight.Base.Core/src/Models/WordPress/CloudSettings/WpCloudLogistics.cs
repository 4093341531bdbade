/*
 * Wraps the epod settings object, which stays null when its key is absent.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudLogistics
    {
        [JsonProperty("epod")] public WpCloudEpod Epod { get; set; }
    }
}
