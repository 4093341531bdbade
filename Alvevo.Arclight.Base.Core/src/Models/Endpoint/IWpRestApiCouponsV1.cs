/*
 * Declares a Refit client for the dawnbreaker v1 consumer loyalty routes: bonus and redeemable
 * coupons, redeemed-coupon logs, point configuration, stamp programs and tier changes. Refit
 * builds the implementation at runtime. It fills each {name} placeholder in a route from the
 * method parameter with the same name, and deserializes the response body into the declared return
 * type. Most calls are GETs, including the redeem and use actions. CreateTierChange sends a
 * form-encoded body, and PostParticipateStamp posts with only query values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
    public interface IWpRestApiCouponsV1 : IRestApiEndpoint
    {
        [Get("/wp-json/dawnbreaker/v1/consumer/bonus-coupons")]
        Task<List<WpCoupon>> GetCoupons();

        [Get("/wp-json/dawnbreaker/v1/consumer/redeemable-coupons/{customerId}")]
        Task<List<ConsumerCouponItem>> GetRedeemableCoupons(int customerId);

        [Get("/wp-json/dawnbreaker/v1/point/consumer/configuration/{userId}")]
        Task<WpPointConfiguration> GetConsumerPointConguration(int userId);

        /// <summary>
        /// The limit is part of the path and no consumer id is passed, unlike
        /// GetRedeemedCouponsByAccountId below, which narrows the same list to one customer.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v1/coupon/consumer/redeemed/all/{limit}")]
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCoupons(int limit);

        [Get("/wp-json/dawnbreaker/v1/coupon/customer/redeemed/{customerId}/{limit}")]
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponsByAccountId(int customerId, int limit);

        /// <summary>
        /// The placeholder names differ from the query keys: customerId fills consumerId and
        /// pageSize fills perPage.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v1/consumer/redeemed-coupon-by-id?consumerId={customerId}&couponId={couponId}&perPage={pageSize}")]
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponsByAccountIdAndCouponId(int customerId, int couponId, int pageSize);

        /// <summary>
        /// The limit is sent as per_page, with an underscore, unlike the perPage key in the call
        /// above.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v1/coupon/consumer/complete/by/fulfiller?fulfillerId={fulfillerId}&per_page={limit}")]
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponsByFulfillerId(int fulfillerId, int limit);

        /// <summary>
        /// Redemption is a GET with both ids in the query string; accountId fills the consumerId
        /// key.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v1/consumer/redeem?couponId={couponId}&consumerId={accountId}")]
        Task<RedeemCouponResponse> RedeemCoupon(int couponId, int accountId);

        /// <summary>
        /// All three ids travel in the query string, and accountId fills the consumerId key.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v1/consumer/use/bonus-coupon?consumerId={accountId}&fulfillerId={fulfillerId}&couponLogId={couponLogId}")]
        Task<UseCouponResponse> UseCoupon(int accountId, int fulfillerId, int couponLogId);

        [Get("/wp-json/dawnbreaker/v1/consumer/stamp-programs/{limit}")]
        Task<WpStampProgramsContainer> GetStampPrograms(int limit);

        [Get("/wp-json/dawnbreaker/v1/stamp-program/find?id={id}&consumerId={accountId}")]
        Task<WpStampProgramContainer> GetStampProgramByIdAndAccountId(int id, int accountId);

        /// <summary>
        /// userId fills the customerId key in the query.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v1/stamp-program/stamp-program-logs?stampId={stampId}&customerId={userId}")]
        Task<WpConsumerParticipatedStampContainer> GetPartcipatedStampProgramById(int stampId, int userId);

        /// <summary>
        /// The request is form-encoded, so the properties of WpConsumerChangeTier become key/value
        /// pairs in the body; the same type comes back as list items from GetTierChangeListing.
        /// </summary>
        [Post("/wp-json/dawnbreaker/v1/consumer/change-tier/create")]
        Task<ChangeTierResponse> CreateTierChange([Body(BodySerializationMethod.UrlEncoded)] WpConsumerChangeTier request);


        [Get("/wp-json/dawnbreaker/v1/consumer/tier-change-listing?consumerId={consumerId}")]
        Task<List<WpConsumerChangeTier>> GetTierChangeListing(int consumerId);

        /// <summary>
        /// Both ids go in the query after the trailing slash, and no request body is sent.
        /// </summary>
        [Post("/wp-json/dawnbreaker/v1/stamp-program/participate/?stampId={stampId}&consumerId={consumerId}")]
        Task<WpStampProgramLog> PostParticipateStamp(int stampId, int consumerId);

        [Get("/wp-json/dawnbreaker/v1/stamp-program/stamp-program-participated?consumerId={consumerId}")]
        Task<WpConsumerParticipatedStampsContainer> GetParticipatedStampPrograms(int consumerId);
    }
}
