/*
 * Reads posts through Refit in two ways: filtered by category and an optional tag into a typed
 * list, or page by page as raw responses.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiPostsV2 : IRestApiEndpoint
	{
		/// <summary>
		/// A null tag is left out of the query, so the default call filters by category only.
		/// </summary>
		[Get("/posts")]
		Task<IList<WordPress.WpPost>> GetPosts([AliasAs("filter[category_name]")] string categoryName,
			[AliasAs("filter[tag]")]string tag = null);

		/// <summary>
		/// These paged overloads return the raw HttpResponseMessage, leaving the caller to read the
		/// body and headers itself.
		/// </summary>
		[Get("/posts")]
		Task<HttpResponseMessage> GetPosts([AliasAs("filter[category_name]")] string categoryName,
			[AliasAs("per_page")] int countPerPage, [AliasAs("page")] int pageNumber);
		
		[Get("/posts")]
		Task<HttpResponseMessage> GetPosts([AliasAs("per_page")] int countPerPage, [AliasAs("page")] int pageNumber);

	}
}
