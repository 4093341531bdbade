/*
 * Holds one insights setting that Newtonsoft binds from the show_customers_activities key; it is
 * typed as object, so any JSON value is accepted.
 */
using System;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings {
    public class WpCloudInsights
    {

        [JsonProperty("show_customers_activities")]
        public Object ShowCustomersActivities { get; set; }
    }

}
