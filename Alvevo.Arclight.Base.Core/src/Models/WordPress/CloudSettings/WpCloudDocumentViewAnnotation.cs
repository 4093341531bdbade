/*
 * Describes one column or filter of a document view: its name, value mapping and display type.
 * ShouldShowName is nullable, so a missing key stays distinct from false.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudDocumentViewAnnotation
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("data_mapping")] public WpCloudDocumentViewDataMapping DataMapping { get; set; }
        [JsonProperty("display_type")] public string DisplayType { get; set; }
        [JsonProperty("should_show_name")] public bool? ShouldShowName { get; set; }
    }
}
