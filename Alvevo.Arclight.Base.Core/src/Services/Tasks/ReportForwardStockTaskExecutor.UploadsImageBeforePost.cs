/*
 * Handles a forward stock task that shows no screen: PerformAsync reports success at once. The
 * cloud commit uploads any newly picked image before posting. The upload writes the media URL and
 * id onto task.Image, so the posted task carries them. Local save and delete use the WpTask form.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Humanizer;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class ReportForwardStockTaskExecutor : BaseTaskExecutor<ReportForwardStockTask>
    {
        public override string GetTaskName()
            => Resources.AppResource.StockForward;

        public override bool ShouldPerformTask()
            => _taskRepository.ShouldPerformTask(@"stock_forward");
        
        protected override async Task CommitToCloud(ReportForwardStockTask task)
        {
            // Only a non-blank NewAttachment path triggers an upload; otherwise Attachment and
            // AttachmentId are posted as they already are.
            if (!string.IsNullOrWhiteSpace(task.Image.NewAttachment))
            {
                var stream = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(task.Image.NewAttachment));
                var imageAsWpAttachment = await _fetch.UploadMedia(_session.Supplier, "stock_forward", stream);
                // This happens before the post below, which sends the task object itself, so the
                // new URL and id go out with it.
                task.Image.Attachment = imageAsWpAttachment.Guid.GuidToUrl();
                task.Image.AttachmentId = imageAsWpAttachment.Id;
            }
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task);
        }

        protected override void CommitToLocalDatabase(ReportForwardStockTask task)
        {
            var model = task.ToWpTask();
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, model, task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(ReportForwardStockTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.DeleteTask(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// Passes the date part of ScheduledDate as scheduledDate; an unset value becomes
        /// DateTime.MinValue.
        /// </summary>
        protected override bool IsCompleted(ReportForwardStockTask task) => _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, scheduledDate: task.ScheduledDate.GetValueOrDefault().Date, taskType: task.TaskType);

        protected override bool IsPendingUpload(ReportForwardStockTask task) => _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, scheduledDate: task.ScheduledDate.GetValueOrDefault().Date, taskType: task.TaskType);

        /// <summary>
        /// No screen is shown, and true is returned at once.
        /// </summary>
        protected override Task<bool> PerformAsync(ReportForwardStockTask task) => Task.FromResult(true);
    }
}
