/*
 * Extends the coupon model with display text and command slots for a redeemable coupon. JsonIgnore
 * keeps all computed and UI-only members out of serialization, while Title and HtmlDescription are
 * mapped from the JSON "name" and "description" fields. Monetary texts prefix the Currency
 * property and format the amount with two decimals.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows.Input;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ConsumerCouponItem : WpConsumerCoupon
    {
        [JsonIgnore]
        public ICommand ConfirmRedeemCouponCommand { get; internal set; }
        [JsonIgnore]
        public ICommand RedeemCouponCommand { get; internal set; }

        [JsonIgnore]
        public string PointsText
            => string.Format(Resources.AppResource.CurrentCustomerPointsFormat, Points);

        [JsonIgnore]
        public string MinimumSpendingText
            => $"{Currency} {MinimumAmount:N2}";

        [JsonIgnore]
        public string Currency { get; set; }

        [JsonIgnore]
        public ICommand ShowCouponDetailCommand { get; internal set; }

        [JsonIgnore]
        public string CappedAtText
            => $"{Currency} {CappedAt:N2}";

        /// <summary>
        /// The trimmed discount type is matched case-insensitively against the percent types and
        /// formatted with the percent resource. Otherwise it reads as a currency amount; e.g.
        /// Currency "USD" with Amount 5 gives "USD 5.00".
        /// </summary>
        [JsonIgnore]
        public string DiscountText
        {
            get
            {
                var discountType = (DiscountType ?? "").Trim();
                if (WpCoupon.PercentDiscountTypes.Any(i => discountType.Equals(i, StringComparison.OrdinalIgnoreCase)))
                {
                    return string.Format(Resources.AppResource.CouponPercentDiscountFormat, Amount);
                }

                return $"{Currency} {Amount:N2}";
            }
        }

        /// <summary>
        /// Overridden by redeemed coupons so views can choose the using layout instead of the
        /// redeeming one.
        /// </summary>
        [JsonIgnore]
        public virtual NorroVoEnum ViewMode => NorroVoEnum.RedeemingCoupon;

        [JsonProperty("name")]
        public override string Title { get; set; }

        [JsonProperty("description")]
        public string HtmlDescription { get; set; }

        /// <summary>
        /// Description has no JSON mapping of its own; it surfaces the raw HTML read from
        /// "description".
        /// </summary>
        [JsonIgnore]
        public override string Description => HtmlDescription;

        public virtual int? CouponLogId { get; set; }
    }
}
