/*
 * Describes a stock-count task tied to a stock count event. It maps the task to cloud (LvTask) and
 * local (WpTask) records under its own TaskType, with only the event id as task data. The
 * scheduled timestamp is set only for journey-plan tasks.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using FFImageLoading;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(StockCountTaskExecutor))]
    public class StockCountTask : BaseTask
    {
        public string OfflineableStockCountEventId { get; set; }
        public string CartName { get; set; }
        public int? StockCountEventId { get; set; }

        public override LvTask ToLvTask()
        {
            // The cloud payload's task data holds just StockCountEventId, which stays null when no
            // event id has been assigned.
            var data = new WpTaskData()
            {
                StockCountEventId = StockCountEventId
            };
            var dataRequest = new LvTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                TaskData = data,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup
            };

            if (IsPartOfJourneyPlan)
            {
                dataRequest.TimestampScheduled = ScheduledDate;
            }

            return dataRequest;
        }

        public override WpTask ToWpTask()
        {
            // The local record differs from ToLvTask by also setting CustomerUserId to the visitee
            // and OfflineableId to OfflineableStockCountEventId. As a result, the offline event id
            // is kept locally but is not part of the cloud payload.
            var task = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
                OfflineableId = OfflineableStockCountEventId,

                TaskData = new WpTaskData()
                {
                    StockCountEventId = StockCountEventId
                }
            };
            if (IsPartOfJourneyPlan)
            {
                task.TimestampScheduled = ScheduledDate;
            }

            return task;
        }
    }
}
