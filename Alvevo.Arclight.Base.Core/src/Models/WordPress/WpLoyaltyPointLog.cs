/*
 * Describes one loyalty point event from the backend. It turns the event type into a display
 * label, and the UTC expiry into a local calendar date, using a shared null-date constant when
 * there is none.
 */
using Humanizer;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpLoyaltyPointLog
    {
        public const string OrderPlacedType = "order-placed";
        public const string AdminAdjustmentType = "admin-adjustment";
        public const string OrderCancelledType = "order-cancelled";

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("date")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("points")]
        public decimal Points { get; set; }
        
        [JsonProperty("order_id")]
        public int? OrderId { get; set; }

        /// <summary>
        /// Without an expiry it returns ConstantValues.NullDate. Otherwise it converts the UTC
        /// value to local time and drops the time of day.
        /// </summary>
        public DateTime ExpiredDate
        {
            get
            {
                if (ExpiredDateValue == null)
                {
                    return ConstantValues.NullDate;
                }
                var date = ExpiredDateValue.Value;
                date = date.GetLocalDateFromUtcDate();
                return date.Date;
            }
        }

        [JsonProperty("expired_at")]
        public DateTime? ExpiredDateValue { get; set; }

        /// <summary>
        /// Replaces hyphens with spaces, then title-cases with Humanizer, e.g. "order-placed"
        /// becomes "Order Placed".
        /// </summary>
        public string GetLogStatusString()
        {
            return Regex.Replace(Type, "-", " ").Transform(To.TitleCase);
        }
    }
}
