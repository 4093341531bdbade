/*
 * Review summary for a BgProduct, with counts and the rating held as whole numbers and the
 * percentage breakdown kept as untyped objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Bagisto
{
    public class BgReviews
    {
        [JsonProperty("total")]
        public long Total { get; set; }

        [JsonProperty("total_rating")]
        public long TotalRating { get; set; }

        [JsonProperty("average_rating")]
        public long AverageRating { get; set; }

        [JsonProperty("percentage")]
        public IList<object> Percentage { get; set; }
    }
}
