/*
 * Maps one document layout section from JSON: its content string, the departments and order status
 * slugs it lists, and its section type.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudDocumentLayout
    {
        /// <summary>
        /// Named section type values; SectionType is a plain string that this class never checks
        /// against them.
        /// </summary>
        public const string SectionTypeFooter = "footer";
        public const string SectionTypeHeader = "header";

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("departments")]
        public IList<DepartmentModel> Departments { get; set; }

        [JsonProperty("order_statuses")]
        public IList<string> OrderStatusSlugs { get; set; }

        [JsonProperty("section_type")]
        public string SectionType { get; set; }
    }
}
