/*
 * Maps one month's collection total from JSON: a year, a month number and a decimal amount.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsightsV2
{
    public class NativeInsightsMonthlyCollectionModel
    {
        [JsonProperty("year")]
        public int Year { get; set; }

        [JsonProperty("month")]
        public int Month { get; set; }

        [JsonProperty("total")]
        public decimal Total { get; set; }
    }
}
