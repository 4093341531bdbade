/*
 * Drives the stock-availability report task for a visit. PerformAsync opens ReportNndViewModel
 * with the visit's details and stores the list the screen returns on the task as its brands. The
 * local commit, local uncommit and cloud commit overrides each convert the task with ToWpTask and
 * hand it to the task repository under the session's supplier. The completion and pending-upload
 * checks ask the repository by user, visitee, journey-plan flag, scheduled day and task type. The
 * task name and ShouldPerformTask both key on the "report_stock_availability" task type.
 */
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using MvvmCross.Commands;
using System.Reactive.Disposables;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class ReportNndTaskExecutor : BaseTaskExecutor<ReportNndTask>
    {
        private readonly IMvxNavigationService _navigation;
        private readonly ISessionService _session;
        private readonly ITaskRepository _taskRepository;

        public ReportNndTaskExecutor(
            IMvxNavigationService navigation,
            ISessionService session,
            ITaskRepository taskRepository)
        {
            _navigation = navigation;
            _session = session;
            _taskRepository = taskRepository;
        }

        public override string SuccessfulMessage { get { return AppResource.SuccessfullySaved; } }

        protected override void CommitToLocalDatabase(ReportNndTask task)
        {
            // The visitor and visitee ids are passed beside the converted task, so the stored
            // record is tied to both people of the visit.
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(ReportNndTask task) {
            // Takes the same arguments as CommitToLocalDatabase, so it targets the record that an
            // earlier commit of this task wrote.
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        protected override async Task CommitToCloud(ReportNndTask task)
        {
            // The cloud post identifies the poster by the session's current user id, not by the
            // task's VisitorId.
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
        }

        public override string GetTaskName()
        {
            var tasks = _taskRepository.GetAvailableEnabledTask();
            // A null label, or no enabled task of this type, falls back to the
            // AppResource.ReportNnd string.
            var cloudSettingsTask = tasks.FirstOrDefault(t => t.TaskType == "report_stock_availability");

            return cloudSettingsTask?.TaskLabel ?? AppResource.ReportNnd;
        }

        protected override bool IsCompleted(ReportNndTask task)
        {
            // A null ScheduledDate becomes DateTime.MinValue through GetValueOrDefault. Taking
            // .Date drops the time, so the check matches on the calendar day.
            return _taskRepository.IsTaskCompleted(
                _session.Supplier, 
                _session.CurrentUser.Id, 
                task.VisiteeId,
                task.IsPartOfJourneyPlan, 
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType);
        }

        protected override bool IsPendingUpload(ReportNndTask task)
        {
            return _taskRepository.IsTaskPendingUpload(
                    _session.Supplier,
                    _session.CurrentUser.Id,
                    task.VisiteeId,
                    task.IsPartOfJourneyPlan,
                    task.ScheduledDate.GetValueOrDefault().Date,
                    task.TaskType);
        }

        protected override async Task<bool> PerformAsync(ReportNndTask task)
        {
            return await ObtainBrandsAsync(task);
        }

        private async Task<bool> ObtainBrandsAsync(ReportNndTask task)
        {
            // Awaits the screen's result. A null result means the user left without producing a
            // brand list.
            var brands = await _navigation.Navigate<ReportNndViewModel, ReportNndParameter, IList<Models.WordPress.Tasks.WpTaskDataStockAvailability>>(
                new ReportNndParameter {Title = task.TaskLabel, UserId = task.VisiteeId, VisitDate = task.ScheduledDate.GetValueOrDefault(), IsUserToVisit = task.IsPartOfJourneyPlan});

            // On null the task is left unchanged and false is returned.
            if (brands == null)
                return false;

            task.Brands = brands;
            return true;
        }

        public override bool ShouldPerformTask() {
            return _taskRepository.ShouldPerformTask("report_stock_availability");
        }

        private readonly ISettingsService _settings;


        /// <summary>
        /// Only the session, repository and settings are set here and _navigation stays unassigned.
        /// PerformAsync therefore needs an instance built by the first constructor.
        /// </summary>
        public ReportNndTaskExecutor(
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository
            )
        {
            _session = session;
            _taskRepository = taskRepository;
            _settings = settings;
        }
    }
}
