/*
 * Carries the context for a journey plan task list: a title and task type, and whether the visit
 * is part of a plan or ad hoc. It also holds the visitee, visitor, plan and task ids, the selected
 * customer and the plans already loaded. Any id the caller does not set stays zero.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class JourneyPlanTaskListParameter
    {
        public string Title { get; set; }

        public string TaskType { get; set; }

        public bool IsPartOfJourneyPlan { get; set; }

        public bool IsAdhoc { get; set; }

        public int VisiteeId { get; set; }

        public int VisitorId { get; set; }

        public int JourneyPlanId { get; set; }

        public int JourneyPlanTaskId { get; set; }

        public WpUser SelectedCustomer { get; set; }

        public List<LvJourneyPlan> JourneyPlans { get; set; }
    }
}
