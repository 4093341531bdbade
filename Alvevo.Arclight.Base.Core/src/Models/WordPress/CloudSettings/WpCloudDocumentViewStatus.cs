/*
 * Describes one document view status by slug and colour hex; ShouldShowByDefault reads as false
 * when its key is missing.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudDocumentViewStatus
    {
        [JsonProperty("slug")] public string Slug { get; set; }
        [JsonProperty("should_show_by_default")] public bool ShouldShowByDefault { get; set; }
        [JsonProperty("color_hex")] public string ColorHex { get; set; }
    }
}
