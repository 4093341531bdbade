/*
 * Builds the local-database record for a forward-stock report, putting the image and the
 * percentage into the share-of-shelf block of the task data. The journey-plan ids and upload flags
 * are copied across, and the scheduled time is added only when the task belongs to a journey plan.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using System.Collections.Generic;
using DynamicData;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    /// <summary>
    /// Forward-stock report. The executor posts this task object itself to the cloud; this mapping
    /// is the local record.
    /// </summary>
    [TaskExecutor(typeof(ReportForwardStockTaskExecutor))]
    public class ReportForwardStockTask : BaseTask
    {
        /// <summary>
        /// Passed into the record as is, so a null image stays null.
        /// </summary>
        public WpTaskDataImage Image { get; set; }
        /// <summary>
        /// A null percentage is stored as 0 in the local record.
        /// </summary>
        public decimal? Percentage { get; set; }

        public override WpTask ToWpTask()
        {
            // A missing CompletedAt becomes default(DateTime). Only the StockShareOfShelf part of
            // WpTaskData is filled here.
            var ret = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                RepresentativeId = VisitorId,
                CustomerUserId = VisiteeId,
                TaskData = new WpTaskData()
                {
                    StockShareOfShelf = new WpTaskDataStockShareOfShelf()
                    {
                        Image = Image,
                        Percentage = Percentage.GetValueOrDefault()
                    }
                },
                IsUploaded = IsUploaded,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsFromCloud = ShouldSuppressPopup
            };
            // Tasks outside a journey plan get no scheduled timestamp from this method.
            if (IsPartOfJourneyPlan)
            {
                ret.TimestampScheduled = ScheduledDate;
            }
            return ret;
        }
    }
}
