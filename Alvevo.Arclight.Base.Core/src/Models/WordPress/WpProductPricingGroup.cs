/*
 * A pricing group read from JSON: an optional start and end date and the table-rate pricing rows
 * that apply within them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpProductPricingGroup
    {
        [JsonProperty("start_date")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("end_date")]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Each row gives a minimum threshold and a unit price.
        /// </summary>
        [JsonProperty("table_rate_pricing")]
        public IList<WpProductTableRatePricingItem> TableRatePricings { get; set; }
    }
}
