/*
 * Maps a year, a month and a decimal total from JSON. The overall analysis model uses this type
 * for both monthly sales and monthly collection.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsightsV2
{
    public class NativeInsightsMonthlyValueModel
    {
        [JsonProperty("year")]
        public int Year { get; set; }

        [JsonProperty("month")]
        public int Month { get; set; }

        [JsonProperty("total")]
        public decimal Total { get; set; }
    }
}
