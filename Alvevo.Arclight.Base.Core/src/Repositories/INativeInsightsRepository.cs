/*
 * Declares insights access for a supplier and user. Each asynchronous fetch returns the same type
 * that a synchronous getter returns, so the two come in pairs. Sales and collection chart fetches
 * share one chart getter. The call rate fetch instead returns tasks and has no getter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.NativeInsights;
using Alvevo.Arclight.Base.Core.Models.NativeInsightsV2;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface INativeInsightsRepository
    {
        Task<NativeInsightsChart> FetchAndCacheSalesNativeInsightsChartAsync(Supplier supplier, WpUser user, bool isForced = false);

        Task<NativeInsightsChart> FetchAndCacheCollectionNativeInsightsChartAsync(Supplier supplier, WpUser user, bool isForced = false);

        /// <summary>
        /// Top customers and top products share the NativeInsightsTopCustomerProductItem type, so
        /// only the method chosen tells the two lists apart.
        /// </summary>
        Task<IList<NativeInsightsTopCustomerProductItem>> FetchAndCacheTopCustomersAsync(Supplier supplier, WpUser user, bool isForced = false);

        Task<IList<NativeInsightsTopCustomerProductItem>> FetchAndCacheTopProductsAsync(Supplier supplier, WpUser user, bool isForced = false);

        Task<NativeInsightsKpiDetails> FetchAndCacheNativeInsightsKpiAsync(Supplier supplier, WpUser user, bool isForced = false);

        /// <summary>
        /// One getter serves both the sales and the collection chart fetches, which return the same
        /// NativeInsightsChart type; insightsMode is the only argument that can distinguish them.
        /// </summary>
        NativeInsightsChart GetNativeInsightsChart(Supplier supplier, WpUser user, string insightsMode);

        IList<NativeInsightsTopCustomerProductItem> GetTopCustomers(Supplier supplier, WpUser user);

        IList<NativeInsightsTopCustomerProductItem> GetTopProducts(Supplier supplier, WpUser user);

        NativeInsightsKpiDetails GetNativeInsightsKpiDetails(Supplier supplier, WpUser user);

        Task<NativeInsightsOverallAnalysisModel> FetchAndCacheNativeInsightsAsync(Supplier supplier, WpUser user, bool isForced = false);

        NativeInsightsOverallAnalysisModel GetNativeInsights(Supplier supplier, WpUser user);

        /// <summary>
        /// Returns tasks rather than an insights model, and unlike the other fetches it has no
        /// synchronous getter partner in this interface.
        /// </summary>
        Task<IList<WpTask>> FetchAndCacheCallRateAsync(Supplier supplier, WpUser user, bool isForced = false);
    }
}
