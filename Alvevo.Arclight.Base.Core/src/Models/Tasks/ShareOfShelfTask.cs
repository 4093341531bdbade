/*
 * Holds share of shelf data and converts it into the cloud and local payloads. Both payloads are
 * tagged with the fixed type share_of_shelf_advanced rather than TaskType. TaskData can only be
 * set through SetTaskData, and ToWpTask reads its members, so SetTaskData must run before a local
 * save.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using DynamicData;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(ShareOfShelfTaskExecutor))]
    public class ShareOfShelfTask : BaseTask
    {
        public List<ProductCheckItemViewModel> ProductCheckItemViewModels { get; set; }
        public string DeviceId { get; set; }
        
        public LvTaskProductData TaskData { get; private set; }
        public int TaskRuleId { get; set; }

        public override LvTask ToLvTask()
        {
            var ret = new LvTask(CompletedAt.GetValueOrDefault(), @"share_of_shelf_advanced", VisiteeId)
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
                ret.TimestampScheduled = ScheduledDate;
            }
            return ret;
        }

        public override WpTask ToWpTask()
        {
            // TaskData is dereferenced below, so a null TaskData throws NullReferenceException
            // here rather than producing an empty record.
            var ret = new WpTask(CompletedAt.GetValueOrDefault(), @"share_of_shelf_advanced", VisiteeId)
            {
                RepresentativeId = VisitorId,
                TaskData = new WpTaskData(),
                IsUploaded = IsUploaded,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsFromCloud = ShouldSuppressPopup,
                DeviceId = DeviceId
            };
            ret.TaskData.TaskRuleId = TaskData.TaskRuleId;
            // The record gets a new list that copies the line items, so adding to or removing from
            // the record's list leaves TaskData.LineItems unchanged.
            ret.TaskData.LineItems = new List<LvTaskLineItemData>();
            ret.TaskData.LineItems.AddRange(TaskData.LineItems);
            if (IsPartOfJourneyPlan)
            {
                ret.TimestampScheduled = ScheduledDate;
            }
            return ret;
        }

        /// <summary>
        /// Stores the reference as given. Null is accepted here, but ToWpTask then throws.
        /// </summary>
        public void SetTaskData(LvTaskProductData data)
        {
            TaskData = data;
        }
    }
}
