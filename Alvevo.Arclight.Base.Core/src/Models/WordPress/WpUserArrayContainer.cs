/*
 * Binds a list of users to the JSON key customer, even though the property name is plural.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpUserArrayContainer
    {
        [JsonProperty("customer")]
        public List<WpUser> Users { get; set; }
    }
}
