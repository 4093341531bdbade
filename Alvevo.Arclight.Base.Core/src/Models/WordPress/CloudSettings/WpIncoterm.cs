/*
 * Holds the incoterm settings from JSON: an on/off switch and three lists of named options for
 * type, from and to.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpIncoterm
    {
        /// <summary>
        /// Since it is a plain bool, a missing key leaves it false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        [Newtonsoft.Json.JsonProperty("incoterm_types")]
        public IList<WpIncotermItem> IncotermType { get; set; }

        [Newtonsoft.Json.JsonProperty("incoterm_froms")]
        public IList<WpIncotermItem> IncotermFrom { get; set; }

        [Newtonsoft.Json.JsonProperty("incoterm_tos")]
        public IList<WpIncotermItem> IncotermTo { get; set; }
    }
}
