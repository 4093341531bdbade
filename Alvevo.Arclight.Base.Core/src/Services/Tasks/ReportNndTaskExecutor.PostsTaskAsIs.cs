/*
 * Handles a task whose perform step always succeeds, so the flow goes straight to saving. The task
 * is stored locally in its ToWpTask form under the visitor and visitee ids and sent to the cloud
 * as the task object under the session supplier. The completion and pending-upload checks always
 * pass the journey plan id and plan-task id, with no settings-based branch.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    /// <summary>
    /// Brand availability report. There is no screen step or media upload; the task object is
    /// posted as it is.
    /// </summary>
    public class ReportNndTaskExecutor : BaseTaskExecutor<ReportNndTask>
    {
        public override string SuccessfulMessage => Resources.AppResource.SuccessfullySaved;

        /// <summary>
        /// Always the SalesRequest resource text; no enabled-task label is looked up.
        /// </summary>
        public override string GetTaskName()
            => Resources.AppResource.SalesRequest;

        /// <summary>
        /// Enabled by the "product_availability_brand_reporting" setting, a key distinct from the
        /// cloud type string.
        /// </summary>
        public override bool ShouldPerformTask()
            => _taskRepository.ShouldPerformTask(@"product_availability_brand_reporting");

        /// <summary>
        /// Returns the repository's task without awaiting it, so a failed post surfaces at the
        /// caller's await.
        /// </summary>
        protected override Task CommitToCloud(ReportNndTask task)
            => _taskRepository.PostTaskToCloudAsync(_session.Supplier, task);
        
        protected override void CommitToLocalDatabase(ReportNndTask task)
        {
            var model = task.ToWpTask();
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, model, task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// Deletes by the same ToWpTask form and visitor/visitee pair that the upsert used.
        /// </summary>
        protected override void UncommitFromLocalDatabase(ReportNndTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.DeleteTask(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// A missing ScheduledDate becomes DateTime.MinValue before its Date is passed on;
        /// IsPendingUpload below uses the same arguments.
        /// </summary>
        protected override bool IsCompleted(ReportNndTask task) => _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, scheduledDate: task.ScheduledDate.GetValueOrDefault().Date, taskType: task.TaskType);

        protected override bool IsPendingUpload(ReportNndTask task) => _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, scheduledDate: task.ScheduledDate.GetValueOrDefault().Date, taskType: task.TaskType);

        /// <summary>
        /// Always succeeds immediately, so the task goes straight to saving.
        /// </summary>
        protected override Task<bool> PerformAsync(ReportNndTask task) => Task.FromResult(true);
    }
}
