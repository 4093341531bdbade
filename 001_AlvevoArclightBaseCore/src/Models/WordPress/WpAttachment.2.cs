using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpAttachment
    {
        [JsonProperty("id")]
        public long Id { get; set; }
        
        [JsonProperty("remark")]
        public string Remark { get; set; }
        
        [JsonProperty("url")]
        public string Url { get; set; }
        
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Throws UriFormatException when Url is null or not an absolute URI.
        /// </summary>
        public Uri GetUri()
        {
            return new Uri(Url, UriKind.Absolute);
        }
    }
}
