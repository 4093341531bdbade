/*
 * Pairs a journey plan task with its task rule so both travel as one value.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class JourneyPlanTaskAndRuleModel
    {
        public LvTaskFromJourneyPlan JourneyPlanTask { get; set; }

        public LvTaskRule JourneyPlanTaskRule { get; set; }
    }
}
