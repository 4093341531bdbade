/*
 * Maps a stock report task to the local WpTask record, with its Brands list carried as stock
 * availability data.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using System.Collections.Generic;
using DynamicData;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(ReportNndTaskExecutor))]
    public class ReportNndTask : BaseTask
    {
        public IList<WpTaskDataStockAvailability> Brands { get; set; }
        
        public override WpTask ToWpTask()
        {
            // Brands goes in unchanged as StockAvailability, and CompletedAt falls back to the
            // default DateTime when unset. Journey plan ids and the device id are not copied.
            var ret = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                TaskData = new WpTaskData { StockAvailability = Brands },
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup
            };
            if (IsPartOfJourneyPlan)
            {
                ret.TimestampScheduled = ScheduledDate;
            }
            return ret;
        }
    }
}
