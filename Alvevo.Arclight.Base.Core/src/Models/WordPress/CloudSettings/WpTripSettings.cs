/*
 * Holds the trip feature switch and the trip fetching limit from JSON.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpTripSettings
    {
        [Newtonsoft.Json.JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// The initializer gives 50 when the key is absent from the JSON, and an explicit value in
        /// the JSON replaces it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("trip_fetching_limit")]
        public int TripFetchingLimit { get; set; } = 50;
    }
}
