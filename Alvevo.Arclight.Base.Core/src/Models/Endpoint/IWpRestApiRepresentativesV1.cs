/*
 * Declares representative routes as a Refit client for inventory events, customers to visit on
 * given dates, and ageing summaries. Each route is keyed by the representative id in the path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiRepresentativesV1 : IRestApiEndpoint
	{
		[Get("/representatives/{representativeId}/inventory/events")]
		Task<IList<WpInventoryEvent>> GetInventoryEvents(int representativeId);

		/// <summary>
		/// Each date is formatted as yyyy-MM-dd and the dates are joined by commas, so time parts
		/// are dropped. Each include flag is sent as its own query parameter under its AliasAs
		/// name.
		/// </summary>
		[Get("/representatives/{representativeId}/customers_to_visit")]
		Task<LvJourneyPlanList> GetCustomersToVisit(int representativeId,
			[AliasAs("dates"), Query(Refit.CollectionFormat.Csv, Format="yyyy-MM-dd")] DateTime[] dates,
			[AliasAs("include_journey_plans")] bool includeJourneyPlans,
			[AliasAs("include_adhoc_journey_plans")] bool includeAdhocJourneyPlans,
			[AliasAs("include_task_rules")] bool includeTaskRules,
			[AliasAs("include_customers")] bool includeCustomers,
			[AliasAs("include_products")] bool includeProducts,
			[AliasAs("include_product_licences")] bool includeProductLicenses,
			[AliasAs("include_trips")] bool includeTrip);
		
		/// <summary>
		/// Two overloads share this route; the second adds the type query parameter.
		/// </summary>
		[Get("/representatives/{representativeId}/ageing_summaries")]
		Task<IList<AgeingSummaryModel>> GetAgeingSummaries(int representativeId);
		
		[Get("/representatives/{representativeId}/ageing_summaries")]
		Task<IList<AgeingSummaryModel>> GetAgeingSummary(int representativeId, [AliasAs("type")] string ageingSummaryType);
	}
}
