/*
 * Holds a note written during a visit and converts it into the two payload shapes, LvTask and
 * WpTask, that the task executors post or store. Both conversions copy the same task metadata.
 * They differ in where the note text goes and in whether the visitee is also set as
 * CustomerUserId.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(NoteTaskExecutor))]
    public class NoteTask : BaseTask
    {
        /// <summary>
        /// NoteTaskExecutor fills this in from the note page's result, and both conversions copy it
        /// into their payload.
        /// </summary>
        public string NoteContent { get; set; }

        public string TaskName { get; set; }

        public string TaskDisplayName { get; set; }

        /// <summary>
        /// The note text is carried in Text here, but in Notes in ToWpTask, so a reader of either
        /// payload must look at the matching field.
        /// </summary>
        public override LvTask ToLvTask()
        {
            var taskData = new WpTaskData
            {
                Text = NoteContent
            };

            // A null CompletedAt is passed as its type's default value. IsFromCloud takes the
            // value of ShouldSuppressPopup.
            var task = new LvTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                TaskData = taskData,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
            };

            // The scheduled timestamp is set only for journey-plan tasks; otherwise
            // TimestampScheduled is left unassigned.
            if (IsPartOfJourneyPlan)
            {
                task.TimestampScheduled = ScheduledDate;
            }

            return task;
        }

        public override WpTask ToWpTask()
        {
            var task = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                TaskData = new WpTaskData
                {
                    Notes = NoteContent
                },
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
            };

            if (IsPartOfJourneyPlan)
            {
                task.TimestampScheduled = ScheduledDate;
            }

            return task;
        }
    }
}
