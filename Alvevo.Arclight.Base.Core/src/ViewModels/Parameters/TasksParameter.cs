/*
 * Selects tasks by user, journey plan id, visit date and an optional trip id. TripId is nullable
 * while JourneyPlanId is not.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class TasksParameter
    {
        public WpUser User { get; set; }

        public int JourneyPlanId { get; set; }

        public int? TripId { get; set; }

        public DateTime VisitDate { get; set; }

        public bool IsUserToVisit { get; set; }
    }
}
