/*
 * Models a PDF template as an ordered list of sections read from the sections key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
	public class WpCloudPdfTemplate
	{
		[JsonProperty("sections")] public IList<WpCloudPdfTemplateSection> Sections { get; set; }
	}
}
