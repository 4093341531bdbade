/*
 * Models a check-in task, holding a GPS location and a free-text remark, and converts it into the
 * two task shapes used elsewhere. ToLvTask packs latitude, longitude and remark into a WpTaskData,
 * because LvTask has no fields of its own for them. ToWpTask instead carries the location and
 * remark as top-level fields and sends an empty TaskData. Both copy the shared journey-plan,
 * upload and visitor fields from BaseTask, and both map ShouldSuppressPopup onto IsFromCloud.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(BasicCheckInTaskExecutor))]
    public class BasicCheckInTask : BaseTask
    {
        public WpGpsCoordinates Location { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// Location must be set before calling this, because its Latitude and Longitude are read
        /// directly.
        /// </summary>
        public override LvTask ToLvTask()
        {
            // Pack specific data into TaskData since LvTask only has eligible fields
            var taskData = new WpTaskData
            {
                Latitude = Location.Latitude,
                Longitude = Location.Longitude,
                Text = Remark
            };

            // An unset CompletedAt becomes the default value of its type, so a task that was never
            // completed still converts.
            var lvTask = new LvTask(CompletedAt ?? default, TaskType, VisiteeId)
            {
                TaskType = TaskType,
                RepresentativeId = VisitorId,
                TaskData = taskData,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup
            };

            return lvTask;
        }

        public override WpTask ToWpTask()
        {
            // The type is the literal "check_in" here rather than TaskType, and VisiteeId also
            // fills CustomerUserId below.
            var wpTask = new WpTask(CompletedAt ?? default, "check_in", VisiteeId)
            {
                TaskType = "check_in",
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                GpsCoordinates = Location,
                Remark = Remark,
                TaskData = new WpTaskData(),
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup
            };

            return wpTask;
        }
    }
}
