/*
 * Declares the Refit client contract for coupons, stamp programs, point configuration and
 * tier-change workflows; Refit deserializes each call's response body into the return type. Most
 * values travel as route or query placeholders filled from parameters by their AliasAs names, and
 * the interface-level header sends Basic authorization on every call.
 */
namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
    using global::Alvevo.Arclight.Base.Core.ItemViewModels;
    using global::Alvevo.Arclight.Base.Core.Models.WordPress;
    using global::Refit;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    [Headers("Authorization: Basic")]
    public interface IWpRestApiCouponsV1 : IRestApiEndpoint
    {
        /// <summary>
        /// The page size is fixed as per_page=100, and this is the only route here that uses
        /// per_page rather than limit.
        /// </summary>
        [Get("/coupons?per_page=100")]
        Task<List<WpCoupon>> GetCoupons();

        [Get("/coupons/redeemable/accounts/{customerId}")]
        Task<List<ConsumerCouponItem>> GetRedeemableCoupons([AliasAs("customerId")] int customerId);

        /// <summary>
        /// Unlike the short routes around it, this one spells out a longer path from its first
        /// segment. Refit still appends it to the client's base address.
        /// </summary>
        [Get("/wp-json/wc/v1/customers/{userId}/point-config")]
        Task<WpPointConfiguration> GetConsumerPointConguration([AliasAs("userId")] int userId);

        [Get("/coupons/redeemed?limit={limit}")]
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCoupons([AliasAs("limit")] int limit);

        [Get("/coupons/redeemed?account_id={customerId}&limit={limit}")]
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponsByAccountId([AliasAs("customerId")] int customerId, [AliasAs("limit")] int limit);

        /// <summary>
        /// pageSize fills {limit} through its alias; the C# parameter name plays no part in the
        /// URL.
        /// </summary>
        [Get("/coupons/redeemed?account_id={customerId}&coupon_id={couponId}&limit={limit}")]
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponsByAccountIdAndCouponId([AliasAs("customerId")] int customerId, [AliasAs("couponId")] int couponId, [AliasAs("limit")] int pageSize);

        [Get("/coupons/redeemed?fulfiller_id={fulfiller_id}&limit={limit}")]
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponsByFulfillerId([AliasAs("fulfiller_id")] int fulfillerId, [AliasAs("limit")] int limit);

        [Post("/coupons/{couponId}/redeem?account_id={accountId}")]
        Task<RedeemCouponResponse> RedeemCoupon([AliasAs("couponId")] int couponId, [AliasAs("accountId")] int accountId);

        /// <summary>
        /// Although the method is POST, every value goes into the query string and no body is sent.
        /// </summary>
        [Post("/coupons/use?account_id={accountId}&fulfiller_id={fulfillerId}&coupon_log_id={coupon_log_id}")]
        Task<UseCouponResponse> UseCoupon([AliasAs("accountId")] int accountId, [AliasAs("fulfillerId")] int fulfillerId, [AliasAs("coupon_log_id")] int couponLogId);

        [Get("/stamp_programs?limit={limit}")]
        Task<WpStampProgramsContainer> GetStampPrograms([AliasAs("limit")] int limit);

        [Get("/stamp_programs/{id}?account_id={account_id}")]
        Task<WpStampProgramContainer> GetStampProgramByIdAndAccountId([AliasAs("id")] int id, [AliasAs("account_id")] int accountId);

        [Get("/stamp_programs/{stampId}/account/{userId}")]
        Task<WpConsumerParticipatedStampContainer> GetPartcipatedStampProgramById([AliasAs("stampId")] int stampId, [AliasAs("userId")] int userId);

        /// <summary>
        /// Refit serializes request as the request body, and this is the only method here that
        /// sends one.
        /// </summary>
        [Post("/workflow")]
        Task<ChangeTierResponse> CreateTierChange([Body] WpConsumerChangeTier request);

        [Get("/workflow/tier_change/account/{customerId}")]
        Task<System.Collections.Generic.List<WpConsumerChangeTier>> GetTierChangeListing([AliasAs("customerId")] int consumerId);

        /// <summary>
        /// Without AliasAs, stampId and consumerId fill {stampId} and {consumerId} by their C#
        /// names, so renaming either parameter breaks the route. The same holds for consumerId
        /// below.
        /// </summary>
        [Post("/stamp_programs/{stampId}/participate?account_id={consumerId}")]
        Task<WpStampProgramLog> PostParticipateStamp(int stampId, int consumerId);

        [Get("/stamp_programs/account/{consumerId}")]
        Task<WpConsumerParticipatedStampsContainer> GetParticipatedStampPrograms(int consumerId);
    }
}
