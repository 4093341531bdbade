/*
 * Describes one condition on section content: a title, a product filter group string, the ids in
 * that group, and a list of user ids. The two constants hold the product_categories and products
 * strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
	public class WpCloudPdfTemplateSectionContentConditions
	{
		public const string ProductCategoriesType = "product_categories";
		public const string ProductsType = "products";

		[JsonProperty("title")] public string Title { get; set; }
		[JsonProperty("product_filter_group")] public string ProductFilterGroup { get; set; }
		[JsonProperty("product_filter_group_ids")] public IList<int> ProductFilterGroupIds { get; set; }
		[JsonProperty("user_ids")] public IList<int> UserIds { get; set; }
	}
}
