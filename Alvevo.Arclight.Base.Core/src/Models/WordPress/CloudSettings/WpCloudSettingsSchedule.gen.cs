/*
 * Maps schedule settings from JSON into two check-in flags and two calendar values. The calendar
 * values are typed as object, so they keep whatever JSON token form the payload sends.
 */
using System;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings {
    public class WpCloudSettingsSchedule
    {

        [JsonProperty("enable_checkins")]
        public bool EnableCheckins { get; set; }

        [JsonProperty("team_up_calendar_api_key")]
        public Object TeamUpCalendarApiKey { get; set; }

        [JsonProperty("team_up_calendar_key")]
        public Object TeamUpCalendarKey { get; set; }

        [JsonProperty("gps_checkins")]
        public bool GpsCheckins { get; set; }
    }

}
