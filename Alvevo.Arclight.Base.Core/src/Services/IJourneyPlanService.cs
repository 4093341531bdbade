using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Laravel;
namespace Alvevo.Arclight.Base.Core.Services
{
	/// <summary>
	/// Journey Plan Service
	/// </summary>
	public interface IJourneyPlanService
	{
		/// <summary>
		/// Returns the journey plan list after annotation.
		/// </summary>
		LvJourneyPlanList AnnotateJourneyPlanList(LvJourneyPlanList journeyPlanList);
		/// <summary>
		/// Keeps only the task rules that fit this task type and customer.
		/// </summary>
		IList<LvTaskFromJourneyPlan> FilterTaskRuleBasedOnTaskTypeAndCustomerDetail(IList<LvTaskFromJourneyPlan> taskFromJourneyPlans, string taskType, int customerId);
	}
}
