using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// Coupon line on an order; Code falls back to the nested coupon's code.
    /// </summary>
    public class WpCouponLineItem
    {
        /// <summary>
        /// Total discount amount for the coupon.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        private string _code;

        /// <summary>
        /// Coupon code.
        /// </summary>
        [JsonProperty("code")]
        public string Code
        {
            // An explicitly set code wins; with neither set, this returns null.
            get { return _code ?? Coupon?.Code; }
            set { _code = value; }
        }

        /// <summary>
        /// The coupon object.
        /// </summary>
        [JsonProperty("coupon")]
        public WpCoupon Coupon { get; set; }
        /// <summary>
        /// Coupon line ID.
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }
    }
}
