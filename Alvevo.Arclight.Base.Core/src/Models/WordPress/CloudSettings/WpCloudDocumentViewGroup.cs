/*
 * Names a group of document views by code and name, and lists its member views as code strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudDocumentViewGroup
    {
        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("document_view_codes")] public IList<string> DocumentViewCodes { get; set; }
    }
}
