/*
 * Represents a coupon the consumer has already redeemed, as read from a redemption record. The
 * record carries account, status, usage time and log id, with the actual coupon nested under
 * "coupon". Almost every coupon member is overridden to read from that nested coupon, with empty,
 * zero or null-date fallbacks when it is absent. Usability is then derived from the coupon's own
 * past flag combined with the record's status.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ConsumerRedeemedCouponItem : ConsumerCouponItem
    {
        [JsonProperty("account")]
        public ConsumerRedeemedCouponUserItem Account { get; set; }

        [JsonProperty("fulfiller")]
        public object Fulfiller { get; set; }

        [JsonIgnore]
        public override DateTime StartDate => Coupon?.StartDate ?? ConstantValues.NullDate;

        [JsonIgnore]
        public override DateTime EndDate => Coupon?.EndDate ?? ConstantValues.NullDate;

        [JsonProperty("coupon")]
        public WpConsumerCoupon Coupon { get; set; }

        /// <summary>
        /// A missing nested coupon yields 0.
        /// </summary>
        [JsonIgnore]
        public override int Id => Coupon?.Id ?? default;

        /// <summary>
        /// Shadows the base "name" mapping with a read-only value taken from the nested coupon, so
        /// the record's own name field is not used for display.
        /// </summary>
        [JsonIgnore]
        public override string Title => Coupon?.Name ?? string.Empty;

        [JsonIgnore]
        public override string Code => Coupon?.Code ?? string.Empty;

        [JsonIgnore]
        public override decimal MinimumAmount => Coupon?.MinimumAmount ?? default;

        [JsonIgnore]
        public override string BannerImageUrl => Coupon?.BannerImageUrl ?? "https://placehold.jp/300x300.png";

        [JsonIgnore]
        public override string TileImageUrl => Coupon?.TileImageUrl ?? "https://placehold.jp/65x65.png";

        [JsonIgnore]
        public override NorroVoEnum ViewMode => NorroVoEnum.UsingCoupon;

        /// <summary>
        /// Depends only on IsPast, so an upcoming coupon still counts as usable here.
        /// </summary>
        [JsonIgnore]
        public bool CanBeUsed => !IsPast;

        [JsonIgnore]
        public override string DiscountType => Coupon?.DiscountType ?? string.Empty;

        [JsonIgnore]
        public override decimal Amount => Coupon?.Amount ?? default;

        [JsonIgnore]
        public override string Description => Coupon?.Description ?? string.Empty;

        /// <summary>
        /// Past when the nested coupon says so. Otherwise the trimmed record status is matched
        /// case-insensitively against the configured past statuses, so a status alone can expire an
        /// active coupon.
        /// </summary>
        [JsonIgnore]
        public override bool IsPast
        {
            get
            {
                if (Coupon?.IsPast ?? default)
                {
                    return true;
                }

                var status = (Status ?? "").Trim();
                return ConstantValues.CouponPastStatuses.Any(i => i.Equals(status, StringComparison.OrdinalIgnoreCase));
            }
        }

        [JsonIgnore]
        public override decimal CappedAt => Coupon?.CappedAt ?? default;

        [JsonIgnore]
        public override string DateRangeText => Coupon?.DateRangeText ?? string.Empty;

        [JsonIgnore]
        public override string StartDateText => Coupon?.StartDateText ?? string.Empty;

        [JsonIgnore]
        public override string EndDateText => Coupon?.EndDateText ?? string.Empty;

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("used_at")]
        public DateTime? UsedAtValue { get; set; }

        /// <summary>
        /// Overridden only to attach the "coupon_log_id" JSON name, which the base declaration
        /// lacks.
        /// </summary>
        [JsonProperty("coupon_log_id")]
        public override int? CouponLogId { get; set; }

        /// <summary>
        /// Flattens the nullable JSON value so callers always get a DateTime, using the shared
        /// null-date marker when "used_at" was absent.
        /// </summary>
        [JsonIgnore]
        public DateTime UsedAt
        {
            get
            {
                var date = UsedAtValue;
                if (date == null)
                {
                    return ConstantValues.NullDate;
                }

                return date.GetValueOrDefault();
            }
        }

        [JsonIgnore]
        public override bool IsUpcoming => Coupon?.IsUpcoming ?? default;

        [JsonIgnore]
        public bool IsUsed => (Status ?? "").Trim().Equals("used", StringComparison.OrdinalIgnoreCase);

        [JsonIgnore]
        internal UserRewardViewModel Sender { get; set; }

        /// <summary>
        /// Compares against DateTime.UtcNow; e.g. a use 3 seconds ago gives 3 and returns true,
        /// while 6 seconds ago returns false.
        /// </summary>
        public bool IsJustUsedCoupleOfSecondsAgo()
        {
            var timeDiff = DateTime.UtcNow.Subtract(UsedAt);
            return timeDiff.TotalSeconds <= 5;
        }

        /// <summary>
        /// A missing account gives an empty name and the general tier label, so the format string
        /// always receives two values.
        /// </summary>
        public string GetFullNameAndTier()
        {
            var fullName = Account?.GetFullName() ?? string.Empty;
            var tier = Account?.PriceTag ?? AppResource.General;
            return string.Format(AppResource.FullNameAndTierFormat, fullName, tier);
        }

        internal ConsumerRedeemedFulfiller GetFulfiller()
            => null;
    }
}
