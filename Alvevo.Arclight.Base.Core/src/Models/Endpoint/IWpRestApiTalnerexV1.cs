/*
 * Fetches the brand list from a single GET route with no parameters and reads it into WpNndBrand
 * items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiTalnerexV1 : IRestApiEndpoint
	{
		[Get("/talnerex/brands_nnd")]
		Task<IList<WpNndBrand>> GetNndBrands();
	}
}
