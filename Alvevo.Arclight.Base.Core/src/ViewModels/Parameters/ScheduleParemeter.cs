/*
 * Holds a selected date plus three flags. SelectedDate starts at midnight of the local date at the
 * time the object is created, not when it is read.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ScheduleParemeter
    {
        public DateTime SelectedDate { get; set; } = DateTime.Now.Date;

        public bool CanPerformTasks { get; set; }

        public bool HasJourneyPlan { get; set; }

        public bool HasTaskToPerform { get; set; }
    }
}
