/*
 * Holds the JSON result of a coupon redemption, mapping snake_case fields to properties, and
 * reports success from whether an error code came back.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpRedeemCoupon
    {
        [JsonProperty("coupon_id")]
        public int CouponId { get; set; }
        [JsonProperty("company_id")]
        public int CompanyId { get; set; }
        [JsonProperty("used_point")]
        public decimal UsedPoint { get; set; }
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("errors")]
        public WpError Errors { get; set; }
        /// <summary>
        /// Success means Errors is null or its Code is null, empty or whitespace; any non-blank
        /// code makes it false.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsSuccessful => string.IsNullOrEmpty((Errors?.Code ?? "").Trim());
    }
}
