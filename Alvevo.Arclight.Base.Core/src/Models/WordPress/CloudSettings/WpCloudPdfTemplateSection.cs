/*
 * Models one template section as a title plus the ordered content entries listed under it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
	public class WpCloudPdfTemplateSection
	{
		[JsonProperty("title")] public string Title { get; set; }
		[JsonProperty("contents")] public IList<WpCloudPdfTemplateSectionContent> Contents { get; set; }
	}
}
