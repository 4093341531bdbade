/*
 * Holds a stock-count-advanced task and maps it to two upload shapes under the fixed type string
 * "stock_count_advanced": ToLvTask for the cloud and ToWpTask for local storage. TaskData can only
 * be replaced through SetTaskData.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Utils;
using DynamicData;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(StockCountAdvancedTaskExecutor))]
    public class StockCountAdvancedTask : BaseTask
    {
        public List<ProductCheckItemViewModel> ProductCheckItemViewModels { get; set; }
        public string DeviceId { get; set; }
        public LvTaskProductData TaskData { get; private set; }

        public int TaskRuleId { get; set; }

        /// <summary>
        /// TaskData is passed by reference, so the cloud payload shares the task's own product data
        /// object. ScheduledDate is copied only for journey-plan tasks.
        /// </summary>
        public override LvTask ToLvTask()
        {
            var dataRequest = new LvTask(CompletedAt.GetValueOrDefault(), "stock_count_advanced", VisiteeId)
            {
                RepresentativeId = VisitorId,
                TaskData = TaskData,
                IsUploaded = IsUploaded,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsFromCloud = ShouldSuppressPopup,
                DeviceId = DeviceId
            };

            if (IsPartOfJourneyPlan)
            {
                dataRequest.TimestampScheduled = ScheduledDate;
            }

            return dataRequest;
        }

        public override WpTask ToWpTask()
        {
            var wpTask = new WpTask(CompletedAt.GetValueOrDefault(), "stock_count_advanced", VisiteeId)
            {
                RepresentativeId = VisitorId,
                TaskData = new WpTaskData(),
                IsUploaded = IsUploaded,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsFromCloud = ShouldSuppressPopup,
                DeviceId = DeviceId
            };
            // Unlike ToLvTask, the local record gets a fresh WpTaskData. It takes the rule id from
            // TaskData rather than from the TaskRuleId property, and a new list filled with
            // TaskData's line items, so adding to or removing from this list leaves
            // TaskData.LineItems as it was.
            wpTask.TaskData.TaskRuleId = TaskData.TaskRuleId;
            wpTask.TaskData.LineItems = new List<LvTaskLineItemData>();
            wpTask.TaskData.LineItems.AddRange(TaskData.LineItems);
            if (IsPartOfJourneyPlan)
            {
                wpTask.TimestampScheduled = ScheduledDate;
            }

            return wpTask;
        }

        public void SetTaskData(LvTaskProductData data)
        {
            TaskData = data;
        }
    }
}
