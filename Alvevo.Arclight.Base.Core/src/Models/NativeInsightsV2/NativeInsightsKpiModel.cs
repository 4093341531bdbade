/*
 * Maps one month's KPI figures from JSON and derives the display texts and indicators built from
 * them. Actual and target amounts are formatted as number strings. GetInsightPercentage turns
 * actual over target into a percentage rounded to two places. That percentage feeds the percentage
 * text, and the text in turn sets the visibility flags, so a missing target gives no percentage
 * and hides it.
 */
using System;
using Alvevo.SharedLibrary.Utils;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsightsV2
{
    public class NativeInsightsKpiModel
    {
        [JsonProperty("year")]
        public int Year { get; set; }

        [JsonProperty("month")]
        public int Month { get; set; }

        [JsonProperty("sales_actual")]
        public decimal ActualSales { get; set; }

        [JsonProperty("sales_target")]
        public decimal? TargetSales { get; set; }

        [JsonProperty("collection_actual")]
        public decimal ActualCollection { get; set; }

        [JsonProperty("collection_target")]
        public decimal? TargetCollection { get; set; }

        [JsonProperty("call_rate_actual")]
        public int ActualCallRate { get; set; }

        [JsonIgnore]
        public string ActualSalesText => ActualSales.ToString("N");

        [JsonIgnore]
        public string ActualCollectionText => ActualCollection.ToString("N");

        /// <summary>
        /// A null target shows the fixed text "0.00". The N format follows the current culture, so
        /// 1234.5 shows as "1,234.50" under an English culture.
        /// </summary>
        [JsonIgnore]
        public string TargetSalesText => TargetSales.HasValue ? TargetSales.Value.ToString("N") : "0.00";

        [JsonIgnore]
        public string TargetCollectionText => TargetCollection.HasValue ? TargetCollection.Value.ToString("N") : "0.00";

        [JsonIgnore]
        public decimal? SalesPercentage => GetInsightPercentage("sales");

        [JsonIgnore]
        public decimal? CollectionPercentage => GetInsightPercentage("collection");

        /// <summary>
        /// True whenever the matching target has a value, because the percentage is then never
        /// null, even when it is 0.
        /// </summary>
        [JsonIgnore]
        public bool IsSalesPercentageVisible => !String.IsNullOrEmpty(SalesPercentageText);

        [JsonIgnore]
        public bool IsCollectionPercentageVisible => !String.IsNullOrEmpty(CollectionPercentageText);

        /// <summary>
        /// Compares lifted decimals: an actual of 80 against a target of 100 gives Negative, while
        /// 100 or 120 gives Positive. With a null target both comparisons are false, so the result
        /// is also Positive.
        /// </summary>
        [JsonIgnore]
        public PercentageIndication SalesPercentageIndication =>
            ActualSales == TargetSales ? PercentageIndication.Positive : ActualSales < TargetSales ? PercentageIndication.Negative : PercentageIndication.Positive;

        [JsonIgnore]
        public PercentageIndication CollectionPercentageIndication =>
            ActualCollection == TargetCollection ? PercentageIndication.Positive : ActualCollection < TargetCollection ? PercentageIndication.Negative : PercentageIndication.Positive;

        /// <summary>
        /// Appends a percent sign to the rounded value; a null percentage gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string SalesPercentageText => SalesPercentage.HasValue ? $"{MathUtil.RoundForDisplay(SalesPercentage.Value, true)}%" : "";

        [JsonIgnore]
        public string CollectionPercentageText => CollectionPercentage.HasValue ? $"{MathUtil.RoundForDisplay(CollectionPercentage.Value, true)}%" : "";

        /// <summary>
        /// Picks the branch by substring, checking "sales" first; an unrecognised mode returns
        /// null. A zero actual or target returns 0 before the division, so no division by zero
        /// occurs. With actual 1 and target 3, 1/3*100 = 33.333…, which rounds to 33.33. Math.Round
        /// rounds midpoints to even by default, so 12.345 becomes 12.34.
        /// </summary>
        private decimal? GetInsightPercentage(string insightsMode)
        {
            var insightPercentageValue = 100;

            if (insightsMode.Contains("sales"))
            {
                if (!TargetSales.HasValue) return null;
                if (ActualSales == decimal.Zero || TargetSales == decimal.Zero) return decimal.Zero;
                decimal? salesPercentage = ActualSales / TargetSales * insightPercentageValue;
                salesPercentage = Math.Round(salesPercentage.Value, 2);

                return salesPercentage;
            }

            if (insightsMode.Contains("collection"))
            {
                if (!TargetCollection.HasValue) return null;
                if (ActualCollection == decimal.Zero || TargetCollection == decimal.Zero) return decimal.Zero;
                decimal? collectionPercentage = ActualCollection / TargetCollection * insightPercentageValue;
                collectionPercentage = Math.Round(collectionPercentage.Value, 2);

                return collectionPercentage;
            }

            return null;
        }

        public enum PercentageIndication
        {
            Positive,
            Negative,
            Remain
        }
    }
}
