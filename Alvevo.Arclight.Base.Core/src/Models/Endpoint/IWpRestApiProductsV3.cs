/*
 * Fetches the product categories in one request, with the limit fixed in the template and no
 * parameters from the caller.
 */
using System.Threading.Tasks;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiProductsV3 : IRestApiEndpoint
	{
		[Get("/products/categories?limit=-1")]
		Task<WordPress.Containers.WpProductCategoryContainer> GetProductCategories();
	}
}
