/*
 * Models a check-out visit task, run by CheckOutTaskExecutor, that records the GPS position and
 * the device id captured while the task is performed. ToLvTask puts latitude and longitude into
 * its task data, while ToWpTask sends the position as GpsCoordinates with empty task data. Both
 * map ShouldSuppressPopup to IsFromCloud and stamp TimestampScheduled only for journey-plan tasks.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(CheckOutTaskExecutor))]
    public class CheckOutTask : BaseTask
    {
        /// <summary>
        /// Filled by the executor from the device service during PerformAsync, and copied into both
        /// upload shapes.
        /// </summary>
        public string DeviceId { get; set; }
        public WpGpsCoordinates Location { get; set; }

        /// <summary>
        /// Location must be non-null, and a null CompletedAt becomes default(DateTime); unlike
        /// check-in, no remark text is sent.
        /// </summary>
        public override LvTask ToLvTask()
        {
            var wpTaskData = new WpTaskData()
            {
                Latitude = Location.Latitude,
                Longitude = Location.Longitude
            };
            var value = new LvTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                TaskData = wpTaskData,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
            };
            if (IsPartOfJourneyPlan)
            {
                value.TimestampScheduled = ScheduledDate;
            }
            return value;
        }

        public override WpTask ToWpTask()
        {
            var value = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                GpsCoordinates = Location,
                TaskData = new WpTaskData(),
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
            };
            if (IsPartOfJourneyPlan)
            {
                value.TimestampScheduled = ScheduledDate;
            }
            return value;
        }
    }
}
