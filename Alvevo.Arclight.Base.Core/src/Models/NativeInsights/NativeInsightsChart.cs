/*
 * Holds chart data for the insights views. NativeInsightsChart is the LiteDB record: it is keyed
 * by a string built from the user id, the subdomain and the chart type, and it wraps a list of
 * NativeInsightsChartData series. Each series holds NativeInsightsChartDataValue points read from
 * JSON. Each point derives a display label from its period kind and a single amount from whichever
 * of sales or collection is present. NativeInsightsKpi and NativeInsightsKpiData carry pairs of
 * metric name and value for one year and month.
 */
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsights
{
    [LiteDbCollectionName("nic")]
    public class NativeInsightsChart : ILiteObject
    {
        public NativeInsightsChart()
        {
        }

        /// <summary>
        /// This builds the key before any other property is set, so NativeInsightsChartType is
        /// still null at this point. For example, userId 7 with subdomain "demo" gives "7_demo_".
        /// </summary>
        public NativeInsightsChart(int userId, string subdomain)
        {
            Id = GenerateUniqueId(userId, subdomain);
        }

        /// <summary>
        /// The record properties are JSON-ignored, so they are kept only in the local store and are
        /// never exchanged through JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [BsonId(autoId: false)]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string NativeInsightsChartType { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public IList<NativeInsightsChartData> NativeInsightsCharts { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }

        /// <summary>
        /// Joins the three parts with underscores. Calling it after NativeInsightsChartType has
        /// been set gives the full key, for example "7_demo_bar" for the type "bar".
        /// </summary>
        public string GenerateUniqueId(int userId, string subdomain)
        {
            return $"{userId}_{subdomain}_{NativeInsightsChartType}";
        }
    }

    public class NativeInsightsChartData
    {
        /// <summary>
        /// These are the period kinds that InsightsItemName compares against. Year has no case of
        /// its own there, so it gets the default label.
        /// </summary>
        public const string MonthInsightsChart = "month";
        public const string QuarterInsightsChart = "quarter";
        public const string YearInsightsChart = "year";

        [JsonProperty("type")]
        public string TitleName { get; set; }

        [JsonProperty("period")]
        public string NativeInsightsDateType { get; set; }

        /// <summary>
        /// CurrencySymbol and TotalAmount are not read from JSON, so other code has to fill them
        /// in.
        /// </summary>
        [JsonIgnore]
        public string CurrencySymbol { get; set; }

        [JsonIgnore]
        public decimal TotalAmount { get; set; }
        
        [JsonProperty("value")]
        public IList<NativeInsightsChartDataValue> NativeInsightsChartDataValues { get; set; }
    }

    public class NativeInsightsChartDataValue
    {
        /// <summary>
        /// This is not in the JSON, but InsightsItemName switches on it. It has to be copied in
        /// from the parent series before labels are shown; otherwise the label falls back to the
        /// bare period value.
        /// </summary>
        [JsonIgnore]
        public string NativeInsightsDateType { get; set; }

        [JsonProperty("year")]
        public string InsightsItemYear { get; set; }

        [JsonProperty("Period_Value")]
        public decimal InsightsPeriodValue { get; set; }

        [JsonProperty("Sales_Amt")]
        public decimal? InsightsSalesAmountItemValue { get; set; }

        [JsonProperty("Collection_Amt")]
        public decimal? InsightsCollectionAmountItemValue { get; set; }

        /// <summary>
        /// Prefers the sales amount, then the collection amount, and returns 0 when both are null.
        /// A point with both amounts set reports only the sales amount.
        /// </summary>
        [JsonIgnore]
        public decimal InsightsItemValue
        {
            get
            {
                if (InsightsSalesAmountItemValue != null) return InsightsSalesAmountItemValue.Value;
                return InsightsCollectionAmountItemValue != null ? InsightsCollectionAmountItemValue.Value : default(decimal);
            }
        }

        /// <summary>
        /// Builds the label from the period kind. With period value 3 and year text "Y", month
        /// gives "3/Y", quarter gives "Q3 Y", and any other kind gives just "3". The decimal is
        /// formatted using the current culture.
        /// </summary>
        [JsonIgnore]
        public string InsightsItemName
        {
            get
            {
                switch (NativeInsightsDateType)
                {
                    case NativeInsightsChartData.MonthInsightsChart:
                        return $"{InsightsPeriodValue}/{InsightsItemYear}";

                    case NativeInsightsChartData.QuarterInsightsChart:
                        return $"Q{InsightsPeriodValue} {InsightsItemYear}";
                }
                return InsightsPeriodValue.ToString();
            }
        }
    }

    /// <summary>
    /// One month's KPI block; its value list pairs metric names with amounts.
    /// </summary>
    public class NativeInsightsKpi
    {
        [JsonProperty("type")]
        public string TitleName { get; set; }

        [JsonProperty("year")]
        public int InsightsItemYear { get; set; }

        [JsonProperty("month")]
        public int InsightsItemMonth { get; set; }

        [JsonProperty("value")]
        public IList<NativeInsightsKpiData> Values { get; set; }

    }

    public class NativeInsightsKpiData
    {
        /// <summary>
        /// These are the texts a Metric can be matched against. The target labels and the actual
        /// labels use different capitalisation, so matching needs these exact texts.
        /// </summary>
        public const string SalesTarget = "Sales target";
        public const string CollectionTarget = "Collection target";
        public const string ActualSales = "Actual Sales";
        public const string ActualCollection = "Actual Collection";

        [JsonProperty("Metric")]
        public string Metric { get; set; }

        [JsonProperty("Value")]
        public decimal Value { get; set; }
    }
}
