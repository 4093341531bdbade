/*
 * Holds the URL of a site image read from JSON.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpSiteImage
    {
        [Newtonsoft.Json.JsonProperty("url")]
        public string Url { get; set; }
    }
}
