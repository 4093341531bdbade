/*
 * Holds one variation attribute as an id, a name and the chosen option; AttributesToIgnore
 * collects the three names customertier, expirydate and volumepricing in one array.
 */
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpVariationAttribute
    {
        public const string CustomerTier = "customertier";
        public const string ExpiryDate = "expirydate";
        public const string VolumePricing = "volumepricing";

        public static readonly string[] AttributesToIgnore = { CustomerTier, ExpiryDate, VolumePricing };

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("option")]
        public string Option { get; set; }
    }
}
