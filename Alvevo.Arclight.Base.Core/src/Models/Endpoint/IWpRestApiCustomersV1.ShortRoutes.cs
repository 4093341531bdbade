/*
 * Adds point-history and coupon calls to the cached customer API. This interface declares no
 * Authorization header of its own.
 */
namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
    using global::Alvevo.Arclight.Base.Core.Models.WordPress;
    using global::Refit;
    using System.Threading.Tasks;

    public interface IWpRestApiCustomersV1 : IWpRestApiCachedApi
    {
        [Get("/customers/{customerId}/points?limit={limit}")]
        Task<WpLoyaltyPoint> GetPointHistory([AliasAs("customerId")] int customerId, [AliasAs("limit")] int limit);

        /// <summary>
        /// The response body is read as a single integer rather than as a list of coupons.
        /// </summary>
        [Get("/coupons")]
        Task<int> GetCoupons();
    }
}
