/*
 * Declares a Refit client for two dawnbreaker v1 point routes; it derives from
 * IWpRestApiCachedApi, and GetCoupons returns a bare integer.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
    public interface IWpRestApiCustomersV1 : IWpRestApiCachedApi
    {
        [Get("/wp-json/dawnbreaker/v1/point/update/{customerId}?limit={limit}")]
        Task<WpLoyaltyPoint> GetPointHistory(int customerId, int limit);

        [Get("/wp-json/dawnbreaker/v1/point/consumer/point")]
        Task<int> GetCoupons();
    }
}
