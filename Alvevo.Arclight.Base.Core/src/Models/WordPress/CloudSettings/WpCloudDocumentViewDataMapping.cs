/*
 * Says where an annotation or sort takes its value from, as a mapping type string plus a key.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudDocumentViewDataMapping
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("key")] public string Key { get; set; }
    }
}
