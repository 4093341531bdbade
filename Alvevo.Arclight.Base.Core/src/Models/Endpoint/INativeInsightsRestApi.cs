/*
 * Refit client for native insights reporting: top products and customers, sales and collection
 * trends, KPI details, and a per-representative analysis. The first five calls send user id,
 * subdomain, key and secret as query parameters; the last uses only a route id.
 */
using Alvevo.Arclight.Base.Core.Models.NativeInsights;
using Alvevo.Arclight.Base.Core.Models.NativeInsightsV2;
using Refit;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint {
    [Headers("Authorization: Basic")]
    public interface INativeInsightsRestApi : IRestApiEndpoint {
        /// <summary>
        /// The type filter is fixed in the route; userid, month, year, subdomain, key and secret
        /// are appended as query parameters named by their AliasAs values.
        /// </summary>
        [Get("/topproduct?type=month on month")]
        Task<NativeInsightsTopCustomersProducts> GetNativeInsightsTopProducts([AliasAs("userid")] int userId, [AliasAs("month")] int month, [AliasAs("year")] int year, [AliasAs("subdomain")] string subdomain, [AliasAs("key")] string key, [AliasAs("secret")] string secret);

        [Get("/topcustomer?type=month on month")]
        Task<NativeInsightsTopCustomersProducts> GetNativeInsightsTopCustomers([AliasAs("userid")] int userId, [AliasAs("month")] int month, [AliasAs("year")] int year, [AliasAs("subdomain")] string subdomain, [AliasAs("key")] string key, [AliasAs("secret")] string secret);

        /// <summary>
        /// Trend calls take a period string in place of month and year, sent as the period query
        /// parameter.
        /// </summary>
        [Get("/salestrend")]
        Task<NativeInsightsChartData> GetNativeInsightsSalesTrend([AliasAs("userid")] int userId, [AliasAs("period")] string periodType, [AliasAs("subdomain")] string subdomain, [AliasAs("key")] string key, [AliasAs("secret")] string secret);

        [Get("/collectiontrend")]
        Task<NativeInsightsChartData> GetNativeInsightsCollectionTrend([AliasAs("userid")] int userId, [AliasAs("period")] string periodType, [AliasAs("subdomain")] string subdomain, [AliasAs("key")] string key, [AliasAs("secret")] string secret);

        [Get("/mainpage")]
        Task<NativeInsightsKpi> GetNativeInsightsKPIDetails([AliasAs("userid")] int userId, [AliasAs("month")] int month, [AliasAs("year")] int year, [AliasAs("subdomain")] string subdomain, [AliasAs("key")] string key, [AliasAs("secret")] string secret);

        [Get("/representatives/{representativeId}/native_insights")]
        Task<NativeInsightsOverallAnalysisModel> GetNativeInsights(int representativeId);
    }
}
