/*
 * Describes a field offered in advanced product search: which object it belongs to, its name, and
 * whether it is a custom field.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpProductAdvancedSearchField
    {
        /// <summary>
        /// These constants are the expected values for the Object property.
        /// </summary>
        public const string ProductObjectField = "product";
        public const string VariationObjectField = "variation";

        [JsonProperty("object")]
        public string Object { get; set; }

        [JsonProperty("custom_field")]
        public bool IsCustomField { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
