/*
 * Maps the value object of a rule detail from JSON: document fields, a list of prices, a value and
 * value mode, a subrule id and purchase limit interval fields. The interval units and value modes
 * are named as string constants.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement
{
    public class WpUsersDetails
    {
        /// <summary>
        /// Names for IntervalUnit, a plain string, so an unknown unit still deserializes without
        /// error.
        /// </summary>
        public const string DayIntervalValue = "day";
        public const string WeekIntervalValue = "week";
        public const string MonthIntervalValue = "month";

        /// <summary>
        /// Names for ValueMode; price is the only one that WpTradeAgreementPrice does not also
        /// declare as a condition mode.
        /// </summary>
        public const string QuantityValueMode = "quantity";
        public const string VolumeValueMode = "volume";
        public const string WeightValueMode = "weight";
        public const string SubtotalValueMode = "subtotal";
        public const string PriceValueMode = "price";

        #region Document fields

        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        [JsonProperty("is_mixed_group")]
        public bool IsMixedGroup { get; set; }

        [JsonProperty("files")]
        public IList<WpDocument> Documents { get; set; }

        #endregion

        [JsonProperty("prices")]
        public IList<WpTradeAgreementPrice> Prices { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("value_mode")]
        public string ValueMode { get; set; }

        /// <summary>
        /// An int, so a missing key reads as 0.
        /// </summary>
        [JsonProperty("trade_agreement_subrule_id")]
        public int TradeAgreementSubruleId { get; set; }

        #region Purchase Limit

        /// <summary>
        /// interval unit type: day, week, month
        /// </summary>
        [JsonProperty("interval_unit")]
        public string IntervalUnit { get; set; }

        /// <summary>
        /// Max quantity limit
        /// </summary>
        [JsonProperty("interval_value")]
        public string IntervalValue { get; set; }

        #endregion
    }
}
