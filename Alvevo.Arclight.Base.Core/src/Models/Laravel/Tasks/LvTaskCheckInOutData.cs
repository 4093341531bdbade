/*
 * Check-in or check-out payload carrying coordinates and free text; missing coordinates
 * deserialize to zero.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel.Tasks
{
    public class LvTaskCheckInOutData
    {
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
