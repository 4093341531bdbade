/*
 * Date-bounded reward read from JSON: UTC start and end dates are converted by
 * GetLocalDateFromUtcDate, and display text, past and upcoming checks are derived from those local
 * dates and compared with local now.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public abstract class BaseConsumerRewardItem
    {
        [JsonProperty("id")]
        public virtual int Id { get; set; }

        [JsonProperty("start_date")]
        public virtual DateTime StartDateUtc { get; set; }

        [JsonIgnore]
        public virtual DateTime StartDate => StartDateUtc.GetLocalDateFromUtcDate();

        [JsonProperty("end_date")]
        public virtual DateTime EndDateUtc { get; set; }

        [JsonIgnore]
        public virtual DateTime EndDate
        {
            get
            {
                var rlt = EndDateUtc.GetLocalDateFromUtcDate();
                // The shown end date is one day before the converted end. For example, a converted
                // end at midnight on day 10 is shown as day 9.
                rlt = rlt.AddDays(-1);
                return rlt;
            }
        }

        [JsonProperty("title")]
        public virtual string Title { get; set; }

        [JsonProperty("name")]
        public virtual string Name { get; set; }

        [JsonProperty("description")]
        public virtual string Description { get; set; }

        public virtual string BannerImageUrl { get; set; }

        public virtual string TileImageUrl { get; set; }

        [JsonIgnore]
        public bool HasTileImageUrl => !string.IsNullOrEmpty(TileImageUrl);

        [JsonIgnore]
        public bool HasBannerImageUrl => !string.IsNullOrEmpty(BannerImageUrl);

        /// <summary>
        /// Uses the shifted EndDate, so a reward counts as past once local now reaches one day
        /// before its converted end.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsPast => EndDate <= DateTime.Now;

        [JsonIgnore]
        public virtual bool IsUpcoming => StartDate > DateTime.Now;

        [JsonIgnore]
        public virtual string DateRangeText => $"{StartDateText} - {EndDateText}";

        [JsonIgnore]
        public virtual string StartDateText => StartDate.ToString(global::Alvevo.Arclight.Base.Core.Resources.AppResource.CouponDateFormat);

        /// <summary>
        /// Both date texts use the same CouponDateFormat resource, and DateRangeText joins them
        /// with " - ".
        /// </summary>
        [JsonIgnore]
        public virtual string EndDateText => EndDate.ToString(global::Alvevo.Arclight.Base.Core.Resources.AppResource.CouponDateFormat);

        /// <summary>
        /// Fixed to false for every reward, whatever CappedAt holds.
        /// </summary>
        [JsonIgnore]
        public bool IsCappedAtVisible => false;
    }
}
