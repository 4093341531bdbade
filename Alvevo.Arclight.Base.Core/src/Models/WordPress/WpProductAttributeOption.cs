/*
 * Holds one attribute name and option pair read from JSON, and turns the option into a normalized
 * slug form that is computed on demand and neither stored in LiteDB nor written to JSON.
 */
using System;
using System.Text.RegularExpressions;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpProductAttributeOption
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("option")]
        public string Option { get; set; }

        [BsonIgnore]
        [JsonIgnore]
        public string NormalizedOption => NormalizeOption(Option);

        public static string NormalizeOption(string option)
        {
            if (option == null)
            {
                return null;
            }

            // Spaces and dots become hyphens, and %, ', + and / are dropped. The result is
            // lowercased and runs of hyphens collapse to one. For example, "A / B" becomes
            // "A-/-B", then "A--B", then "a-b", and "12.5%" becomes "12-5".
            return Regex.Replace(option.Replace(" ", "-").Replace("%", string.Empty).Replace("'", string.Empty).Replace("+", string.Empty).Replace(".", "-").Replace("/", string.Empty).ToLower(), "-+", "-");
        }
    }
}
