/*
 * Collects a stock report for a visitee. PerformAsync opens a dedicated screen on the main thread
 * and copies the returned image and percentage onto the task. On upload, any locally captured
 * image file is sent to the media endpoint first. The returned media id and URL then replace the
 * file path before the task is posted, so the posted Wp form refers to uploaded media. Local
 * commit and undo write or delete the Wp form keyed by supplier, visitor and visitee. The
 * completion and pending-upload queries use one legacy signature with no Version2 switch.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using MvvmCross.Commands;
using Humanizer;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class ReportForwardStockTaskExecutor : BaseTaskExecutor<ReportForwardStockTask>
    {
        private readonly IFetchService _fetch;
        private readonly IMvxNavigationService _navigation;
        private readonly ISessionService _session;
        private readonly IMainThread _mainThread;
        private readonly ITaskRepository _taskRepository;

        public ReportForwardStockTaskExecutor(IFetchService fetch, IMvxNavigationService navigation,
            ISessionService session, IMainThread mainThread, ITaskRepository taskRepository)
        {
            _fetch = fetch;
            _navigation = navigation;
            _session = session;
            _mainThread = mainThread;
            _taskRepository = taskRepository;
        }

        public override string SuccessfulMessage => Resources.AppResource.SuccessfullySaved;

        protected override void CommitToLocalDatabase(ReportForwardStockTask task)
        {
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(ReportForwardStockTask task)
        {
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        protected override async Task CommitToCloud(ReportForwardStockTask task)
        {
            // Must run before the post: ToWpTask is evaluated afterwards, so the payload carries
            // the media id and URL instead of a local path.
            await UploadImageAsync(task);

            // Posted under task.VisitorId, not the session's current user id.
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.VisitorId, task.ToWpTask());
        }

        private async Task UploadImageAsync(ReportForwardStockTask task)
        {
            // No image or a null path skips the upload. A successful upload nulls the path, so
            // calling this again after success does not upload twice.
            if (task.Image?.ImageFilePath == null) return;
            // The whole file is read into memory before uploading; if reading throws, the post in
            // CommitToCloud is never reached.
            var stream = new MemoryStream(File.ReadAllBytes(task.Image.ImageFilePath));
            WpMedia media = await _fetch.UploadMedia(_session.Supplier, "ForwardStock", stream);
            task.Image.Id = media.Id;
            task.Image.ImageUrl = media.SourceUrl;
            task.Image.ImageFilePath = null;
        }

        public override string GetTaskName()
        {
            var availableTask = _taskRepository.GetAvailableEnabledTask();
            // Looks up the report_stock_share_of_shelf type, the same key ShouldPerformTask
            // checks. Without a match or label, the localized ReportForwardStock text is returned.
            var task = availableTask.FirstOrDefault(a => a.TaskType == "report_stock_share_of_shelf");
            return task?.TaskLabel ?? Resources.AppResource.ReportForwardStock;
        }

        /// <summary>
        /// Passes the task's IsPartOfJourneyPlan in a single signature; a null ScheduledDate is
        /// queried as the date of DateTime.MinValue.
        /// </summary>
        protected override bool IsCompleted(ReportForwardStockTask task)
        {
            return _taskRepository.IsTaskCompleted(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                task.IsPartOfJourneyPlan,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType
            );
        }

        /// <summary>
        /// Uses exactly the same arguments as IsCompleted, so both queries agree on which stored
        /// task they mean.
        /// </summary>
        protected override bool IsPendingUpload(ReportForwardStockTask task)
        {
            return _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                task.IsPartOfJourneyPlan,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType
            );
        }


        protected override async Task<bool> PerformAsync(ReportForwardStockTask task)
        {
            return await ObtainImageAndPercentageAsync(task);
        }

        private async Task<bool> ObtainImageAndPercentageAsync(ReportForwardStockTask task)
        {
            // Navigation runs on the main thread and awaits the screen's result. It passes the
            // task label as title, the visitee id, the scheduled date (default if null) and the
            // journey plan flag.
            var result = await _mainThread.InvokeOnMainThreadAsync(async () => await _navigation
                .Navigate<ReportForwardStockViewModel, ReportForwardStockParameter, ReportForwardStockTask>(
                    new ReportForwardStockParameter
                    {
                        Title = task.TaskLabel,
                        UserId = task.VisiteeId,
                        VisitDate = task.ScheduledDate.GetValueOrDefault(),
                        IsUserToVisit = task.IsPartOfJourneyPlan
                    }));

            // A null result returns false and leaves Image and Percentage untouched.
            if (result == null) return false;

            // The image fields are copied into a new object rather than sharing the returned one,
            // so later changes by UploadImageAsync affect only this task's copy.
            task.Image = new WpTaskDataImage
            {
                Id = result.Image.Id,
                ImageFilePath = result.Image.ImageFilePath,
                ImageUrl = result.Image.ImageUrl
            };
            task.Percentage = result.Percentage;

            return true;
        }


        /// <summary>
        /// Decides by task type alone, with no visitee or task state passed to the repository.
        /// </summary>
        public override bool ShouldPerformTask()
        {
            return _taskRepository.ShouldPerformTask("report_stock_share_of_shelf");
        }

        private readonly ISettingsService _setting;

        private readonly IDeviceService _device;

        private readonly IDraftOrderRepository _draftOrderRepository;


        public ReportForwardStockTaskExecutor(
            ISessionService session,
            ISettingsService setting,
            ITaskRepository taskRepository,
            IDeviceService device,
            IDraftOrderRepository draftOrderRepository,
            IFetchService fetch
            )
        {
            _session = session;
            _taskRepository = taskRepository;
            _setting = setting;
            _device = device;
            _draftOrderRepository = draftOrderRepository;
            _fetch = fetch;
        }
    }
}
