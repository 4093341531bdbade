/*
 * Models a check-in visit task, run by CheckInTaskExecutor through its TaskExecutor attribute,
 * holding the GPS position and optional remark gathered when the task is performed. It converts
 * that state into three upload shapes: an LvTask that packs latitude, longitude and remark into
 * its task data, a WpTask that carries them as top-level GpsCoordinates and Remark fields, and a
 * reduced backward-compatibility WpTask. All three turn a null CompletedAt into default(DateTime)
 * and set TimestampScheduled only for journey-plan tasks.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(CheckInTaskExecutor))]
    public class CheckInTask : BaseTask
    {
        public WpGpsCoordinates Location { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// Location must be non-null here, since its Latitude and Longitude are read without a
        /// guard; ShouldSuppressPopup is carried over as IsFromCloud.
        /// </summary>
        public override LvTask ToLvTask()
        {
            var wpTaskData = new WpTaskData()
            {
                Latitude = Location.Latitude,
                Longitude = Location.Longitude,
                Text = Remark,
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

        /// <summary>
        /// Unlike ToLvTask, position and remark go on the task itself as GpsCoordinates and Remark,
        /// and TaskData is left empty.
        /// </summary>
        public override WpTask ToWpTask()
        {
            var value = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                GpsCoordinates = Location,
                Remark = Remark,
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

        /// <summary>
        /// Builds the reduced shape: no journey plan ids, upload flag or IsFromCloud are copied,
        /// and TaskData is an empty WpTaskDataBackwardCompatibility.
        /// </summary>
        public WpTaskBackwardCompatibility ToWpTaskBackwardCompatibility()
        {
            var value = new WpTaskBackwardCompatibility(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                GpsCoordinates = Location,
                Remark = Remark,
                TaskData = new WpTaskDataBackwardCompatibility(),
            };
            if (IsPartOfJourneyPlan)
            {
                value.TimestampScheduled = ScheduledDate;
            }
            return value;
        }
    }
}
