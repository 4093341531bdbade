/*
 * Identifies one widget of a document view by its code alone.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudDocumentViewWidget
    {
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
