/*
 * Wraps the JSON customer, or a CustomerError supplied in code.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpUserContainer
    {
        public WpUserContainer()
        {
        }

        public WpUserContainer(CustomerError errors)
        {
            Errors = errors;
        }

        [JsonProperty("customer")]
        public WpUser User { get; set; }

        /// <summary>
        /// Get-only and JsonIgnore: only the second constructor sets it, otherwise it stays null.
        /// </summary>
        [JsonIgnore]
        public CustomerError Errors { get; }
    }
}
