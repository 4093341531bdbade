/*
 * Task model for a combined take-count and take-order task that converts itself into two payload
 * forms. ToLvTask puts only the stock count event id into task data. ToWpTask puts both the order
 * id and the stock count event id there and also sets CustomerUserId. Both use a default timestamp
 * when CompletedAt is null. Both set the scheduled timestamp only for journey plan tasks.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    /// <summary>
    /// The attribute names TakeCountTakeOrderTaskExecutor as the executor for this task type.
    /// </summary>
    [TaskExecutor(typeof(TakeCountTakeOrderTaskExecutor))]
    public class TakeCountTakeOrderTask : BaseTask
    {
        public int? OrderId { get; set; }
        public int? StockCountEventId { get; set; }
        public override LvTask ToLvTask()
        {
            var data = new WpTaskData { StockCountEventId = StockCountEventId };

            // IsFromCloud is filled from ShouldSuppressPopup, not from a separate cloud flag.
            LvTask task = new(
                CompletedAt ?? default, TaskType, VisiteeId
            )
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

            if (IsPartOfJourneyPlan) task.TimestampScheduled = ScheduledDate;

            return task;
        }
        public override WpTask ToWpTask()
        {
            WpTask task = new(CompletedAt ?? default, TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                DeviceId = DeviceId,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
                TaskData = new WpTaskData { OrderId = OrderId, StockCountEventId = StockCountEventId }
            };
            if (IsPartOfJourneyPlan) task.TimestampScheduled = ScheduledDate;

            return task;
        }
    }
}
