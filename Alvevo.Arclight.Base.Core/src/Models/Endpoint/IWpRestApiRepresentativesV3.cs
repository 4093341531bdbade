/*
 * Declares representative routes as a Refit client: customers to visit on a set of dates, and
 * orders updated since a given time.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiRepresentativesV3 : IRestApiEndpoint
	{
		/// <summary>
		/// With no AliasAs the dates go under the key dates, each formatted as yyyy-MM-dd and
		/// joined by commas.
		/// </summary>
		[Get("/representatives/{representativeId}/customers/visit")]
		Task<WordPress.Containers.WpUsersToVisitContainer> GetUsersToVisit(int representativeId, [Query(Refit.CollectionFormat.Csv, Format="yyyy-MM-dd")] DateTime[] dates);
		
		/// <summary>
		/// The limit is fixed in the template; minimumUpdatedAt is passed through as given, so the
		/// caller must format it.
		/// </summary>
		[Get("/representatives/{representativeId}/orders?filter[limit]=-1")]
		Task<WordPress.Containers.WpOrdersContainer> GetOrders(int representativeId, [AliasAs("filter[updated_at_min]")]string minimumUpdatedAt);
	}
}
