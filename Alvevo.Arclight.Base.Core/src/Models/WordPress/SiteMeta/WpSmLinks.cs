/*
 * Maps the JSON help link, which Newtonsoft parses into a Uri.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta
{
    public class WpSmLinks
    {
        [JsonProperty("help")]
        public Uri Help { get; set; }
    }
}
