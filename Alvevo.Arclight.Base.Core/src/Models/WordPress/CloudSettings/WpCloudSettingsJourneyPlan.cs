using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Journey Plan Settings
    /// </summary>
    public class WpCloudSettingsJourneyPlan
    {
        /// <summary>
        ///  
        /// */[doc->checkbox]
        /// [title->Enable Journey Plan]
        /// [json=enabled]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enabled")]
        public bool? EnableJourneyPlan { get; set; }


        /// <summary>
        /// Maps the JSON key "version2". Without it in the payload, Newtonsoft leaves the default
        /// false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("version2")]
        public bool Version2 { get; set; }

        

        /// <summary>
        /// Check in remarks
        /// </summary>
        [Newtonsoft.Json.JsonProperty("checkin_remarks")]
        public IList<string> CheckInRemarks { get; set; }

        /// <summary>
        /// Allow sales reps to enter their own checkin remarks
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_checkin_custom_remark")]
        public bool EnableCheckinCustomRemark { get; set; }


        /// <summary>
        /// Must Check-In Within the Same Week
        /// </summary>
        [Newtonsoft.Json.JsonProperty("must_check_in_within_same_week")]
        public bool MustCheckinWithinTheSameWeek { get; set; }

        /// <summary>
        /// Must Check-In Within the Same Month
        /// </summary>
        [Newtonsoft.Json.JsonProperty("must_check_in_within_same_month")]
        public bool MustCheckinWithinTheSameMonth { get; set; }

        /// <summary>
        /// Only Allow Attachments to Be Sent Using Mobile Camera
        /// </summary>
        [Newtonsoft.Json.JsonProperty("must_send_attachments_using_camera")]
        public bool MustSendAttachmentsUsingCamera { get; set; }
    }
}
