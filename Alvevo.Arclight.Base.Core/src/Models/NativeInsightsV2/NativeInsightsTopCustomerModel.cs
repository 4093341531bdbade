/*
 * Maps one ranked customer for a given year and month from JSON: company id and name, sales total,
 * and a nullable position and change that may be absent.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsightsV2
{
    public class NativeInsightsTopCustomerModel
    {
        [JsonProperty("year")]
        public int Year { get; set; }

        [JsonProperty("month")]
        public int Month { get; set; }

        [JsonProperty("position")]
        public int? Position { get; set; }

        [JsonProperty("company_id")]
        public int CompanyId { get; set; }

        [JsonProperty("company_name")]
        public string CompanyName { get; set; }

        [JsonProperty("total")]
        public decimal Total { get; set; }

        [JsonProperty("change")]
        public int? Change { get; set; }
    }
}
