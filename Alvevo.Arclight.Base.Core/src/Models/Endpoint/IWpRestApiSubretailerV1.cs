/*
 * Declares sub-user routes for an account as a Refit client: paged listing, insert with POST and
 * update with PUT.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiSubretailerV1 : IRestApiEndpoint
	{
		/// <summary>
		/// page and limit are placeholders in the query part of the template, filled from the
		/// AliasAs names just like path values.
		/// </summary>
		[Get("/accounts/{account_id}/users?page={page}&limit={limit}")]
		Task<WpSubUserContainer> GetSubUsers([AliasAs("account_id")] int accountId,[AliasAs("page")] int page,[AliasAs("limit")] int limit);

		[Post("/accounts/{account_id}/users")]
		Task<WpSubUser> InsertSubUser([AliasAs("account_id")] int accountId, [Body] WpSubUser inserted);
		
		/// <summary>
		/// Both ids are path values, so each AliasAs name must match its snake_case placeholder in
		/// the route.
		/// </summary>
		[Put("/accounts/{account_id}/users/{retailer_id}")]
		Task<WpSubUser> UpdateSubUser([AliasAs("account_id")] int accountId,[AliasAs("retailer_id")] int retailerId, [Body] WpSubUser updated);
	}
}
