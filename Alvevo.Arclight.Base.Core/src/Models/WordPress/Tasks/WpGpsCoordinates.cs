/*
 * Serializes a latitude and longitude pair; the JSON key names are public constants so other code
 * can refer to the same keys.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpGpsCoordinates
    {
        public const string LatitudeJsonProperty = "latitude";
        public const string LongitudeJsonProperty = "longitude";

        [JsonProperty(LatitudeJsonProperty)]
        public double Latitude { get; set; }

        [JsonProperty(LongitudeJsonProperty)]
        public double Longitude { get; set; }
    }
}
