/*
 * Describes a task record that can be held offline and converted into either upload payload,
 * WpTask or LvTask, through its two conversion methods. It ties the task to visitor and visitee
 * ids, an optional journey plan, and completion and upload state.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    public interface ITask : IOfflineable
    {
        /// <summary>
        /// Declared on the interface, so callers reach it as ITask.PendingTaskDatabaseKey and not
        /// through an implementing class.
        /// </summary>
        public const string PendingTaskDatabaseKey = "PendingTask";

        bool IsUploaded { get; set; }

        bool IsPartOfJourneyPlan { get; set; }

        DateTime? CompletedAt { get; set; }

        string TaskType { get; set; }

        string TaskLabel { get; set; }

        DateTime? ScheduledDate { get; set; }

        int VisiteeId { get; set; }

        int VisitorId { get; set; }

        WpUser VisiteeUser { get; set; }

        /// <summary>
        /// Id is read-only here, while the other properties have setters.
        /// </summary>
        string Id { get; }

        LvJourneyPlan JourneyPlan { get; set; }

        int JourneyPlanId { get; set; }

        int JourneyPlanTaskId { get; set; }

        WpTask ToWpTask();

        LvTask ToLvTask();

        bool ShouldSuppressPopup { get; set; }
    }
}
