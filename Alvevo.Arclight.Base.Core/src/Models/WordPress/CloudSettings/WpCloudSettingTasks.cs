/*
 * Describes one settings task read from JSON by Newtonsoft.Json, where the type, label, order and
 * enabled keys fill TaskType, TaskLabel, DisplayOrder and Enabled; no logic runs, and each
 * property is freely settable.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudSettingTasks
    {
        /// <summary>
        /// Without JsonProperty attributes, both ids bind to JSON keys matching their own names,
        /// compared without case.
        /// </summary>
        public int JourneyPlanId { get; set; }
        public int JourneyPlanTaskId { get; set; }

        /// <summary>
        /// Task Type
        /// </summary>
        [Newtonsoft.Json.JsonProperty("type")]
        public string TaskType { get; set; }

        /// <summary>
        /// Task Label
        /// </summary>
        [Newtonsoft.Json.JsonProperty("label")]
        public string TaskLabel { get; set; }

        /// <summary>
        /// Task Order
        /// </summary>
        [Newtonsoft.Json.JsonProperty("order")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Is Enabled
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enabled")]
        public WpCloudAppToShow Enabled { get; set; }
    }
}
