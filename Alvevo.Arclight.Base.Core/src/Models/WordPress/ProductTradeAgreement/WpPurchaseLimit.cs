/*
 * Maps a purchase limit from JSON: the value mode and limit value, the amount already bought, and
 * the interval it covers with its start and end.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement
{
    public class WpPurchaseLimit
    {
        [JsonProperty("value_mode")]
        public string PurchaseValueMode { get; set; }

        /// <summary>
        /// The limit is a string while the purchased amount is a decimal, so comparing the two
        /// needs a parse first.
        /// </summary>
        [JsonProperty("value")]
        public string PurchaseValue { get; set; }

        [JsonProperty("value_current")]
        public decimal CurrentPurchasedValue { get; set; }

        #region Interval

        [JsonProperty("interval_value")]
        public string IntervalValue { get; set; }

        [JsonProperty("interval_unit")]
        public string IntervalUnit { get; set; }

        [JsonProperty("interval_starts_at")]
        public DateTime IntervalStartsAt { get; set; }

        [JsonProperty("interval_ends_at")]
        public DateTime IntervalEndsAt { get; set; }

        #endregion
    }
}
