/*
 * Models one selectable piece of section content, with its conditions and its selection state.
 * IsPreSelected and IsOverride carry the LocalAnnotation attribute.
 */
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
	public class WpCloudPdfTemplateSectionContent
	{
		[JsonProperty("content")] public string Content { get; set; }
		[JsonProperty("conditions")] public IList<WpCloudPdfTemplateSectionContentConditions> Conditions { get; set; }

		[JsonProperty("selected")] public bool IsSelected { get; set; }
		[LocalAnnotation] public bool IsPreSelected { get; set; }
		/// <summary>
		/// True only when an item was pre-selected and is now unselected. Pre-selected true with
		/// selected false gives true, while an item that was not pre-selected never counts.
		/// </summary>
		[LocalAnnotation]
		public bool IsOverride => IsPreSelected && IsPreSelected != IsSelected;
	}
}
