/*
 * Converts a return task into a local WpTask record that carries only identity, upload and popup
 * flags, with no task data of its own.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(ReturnTaskExecutor))]
    public class ReturnTask : BaseTask
    {
        public override WpTask ToWpTask()
        {
            var ret = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup
            };
            // The scheduled timestamp is set only for journey plan tasks.
            if (IsPartOfJourneyPlan)
            {
                ret.TimestampScheduled = ScheduledDate;
            }
            return ret;
        }
    }
}
