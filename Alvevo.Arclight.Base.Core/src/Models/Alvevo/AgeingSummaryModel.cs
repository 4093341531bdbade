/*
 * Maps a JSON object's "type" and "url" fields. The two constants name the known type values for a
 * plain ageing summary and one grouped by debtor.
 */
using Newtonsoft.Json;
using ReactiveUI;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class AgeingSummaryModel
    {
        public const string AgeingSummaryType = "ageing_summary";
        public const string AgeingSummaryByDebtorType = "ageing_summary_by_debtor";

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
