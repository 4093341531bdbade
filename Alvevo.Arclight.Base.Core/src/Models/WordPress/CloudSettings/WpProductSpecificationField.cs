/*
 * Describes a field shown in a product specification: its object, its name, and whether it is a
 * custom field.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpProductSpecificationField
    {
        [JsonProperty("object")]
        public string Object { get; set; }

        [JsonProperty("custom_field")]
        public bool IsCustomField { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
