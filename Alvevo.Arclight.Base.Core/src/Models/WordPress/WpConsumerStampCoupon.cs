/*
 * Coupon issued through a stamp milestone. It remaps base fields to this payload's keys: discount
 * for Amount, started_at and ended_at for the UTC dates, and min_document_amount for the minimum.
 */
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpConsumerStampCoupon : BaseConsumerCouponItem
    {
        [JsonProperty("discount")]
        public override decimal Amount { get; set; }

        [JsonProperty("type")]
        public virtual string Type { get; set; }

        [JsonProperty("started_at")]
        public override DateTime StartDateUtc { get; set; }

        [JsonProperty("ended_at")]
        public override DateTime EndDateUtc { get; set; }

        [JsonProperty("pivot")]
        public virtual WpConsumerStampCouponPivot Pivot { get; set; }

        /// <summary>
        /// Zero when the pivot is absent.
        /// </summary>
        [JsonIgnore]
        public int Quantity => Pivot?.Quantity ?? 0;

        [JsonProperty("min_document_amount")]
        public override decimal MinimumAmount { get; set; }

        /// <summary>
        /// Falls back to an empty string instead of a placeholder, so HasTileImageUrl is false when
        /// there is no usable image.
        /// </summary>
        [JsonIgnore]
        public override string TileImageUrl => Image?.GetSmallThumbnailImageUrl() ?? string.Empty;

        [JsonProperty("image")]
        public virtual WpConsumerStampCouponImage Image { get; set; }

        [JsonProperty("is_fully_redeemed")]
        public virtual bool IsFullyRedeemed { get; set; }
    }
}
