/*
 * Maps a customer_visits JSON list. Each visit links an order, a visited customer and a
 * representative to scheduled, start and optional end times, with past forward-stock and brand
 * report data attached.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpUsersToVisitContainer
    {
        [JsonProperty("customer_visits")]
        public IList<WpUserVisit> UserVisits { get; set; }
    }

    public class WpUserVisit
    {
        [JsonProperty("order_id")]
        public int OrderId { get; set; }

        /// <summary>
        /// Nullable, so a visit without an end time stays null, while missing scheduled or start
        /// times read as DateTime.MinValue.
        /// </summary>
        [JsonProperty("end_timestamp")]
        public DateTime? EndTimestamp { get; set; }

        [JsonProperty("forward_stock")]
        public WpPastForwardStockReport ForwardStockReport { get; set; }

        [JsonProperty("brands_nnd")]
        public WpPastNndReport NndReport { get; set; }

        [JsonProperty("scheduled_timestamp")]
        public DateTime ScheduledTimestamp { get; set; }

        [JsonProperty("start_timestamp")]
        public DateTime StartTimestamp { get; set; }

        [JsonProperty("customer_id")]
        public int VisiteeId { get; set; }

        [JsonProperty("representative_id")]
        public int VisitorId { get; set; }
    }
}
