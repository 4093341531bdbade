/*
 * Holds the whole insights analysis response as one LiteDB record. It contains overdue invoice
 * rows, KPI rows, monthly sales and collection totals, and the monthly top customer and top
 * product rankings, each as a list read from its own JSON key.
 */
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsightsV2
{
    [LiteDbCollectionNameV2("nioam")]
    public class NativeInsightsOverallAnalysisModel : ILiteObject
    {
        /// <summary>
        /// Every instance gets the key 1, so all of them are stored under that same key.
        /// </summary>
        public NativeInsightsOverallAnalysisModel()
        {
            Id = 1;
        }

        [BsonId(autoId: false)]
        public int Id { get; set; }

        [JsonProperty("overdue_invoices")]
        public IList<NativeInsightsOverdueInvoiceModel> OverdueInvoices { get; set; }

        [JsonProperty("kpi")]
        public IList<NativeInsightsKpiModel> KPI { get; set; }

        [JsonProperty("monthly_sales")]
        public IList<NativeInsightsMonthlyValueModel> MonthlySales { get; set; }

        /// <summary>
        /// This uses the same value model as MonthlySales, not
        /// NativeInsightsMonthlyCollectionModel.
        /// </summary>
        [JsonProperty("monthly_collection")]
        public IList<NativeInsightsMonthlyValueModel> MonthlyCollection { get; set; }

        [JsonProperty("monthly_top_10_customers")]
        public IList<NativeInsightsTopCustomerModel> MonthlyTopCustomers { get; set; }

        [JsonProperty("monthly_top_10_products")]
        public IList<NativeInsightsTopProductModel> MonthlyTopProducts { get; set; }

        [JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
