/*
 * Runs a simple check-in. PerformAsync collects a free-text remark, asks the user to confirm, then
 * reads a GPS fix into the task. The overridden hooks handle local commit and undo, the cloud
 * upload, and the completion and pending-upload queries. Local storage always uses the Wp form of
 * the task from ToWpTask. The cloud post and both queries switch on the journey plan Version2
 * setting. With it on, the Lv form is posted and the journey plan and plan-task ids narrow the
 * lookups; with it off, the Wp form is posted under the current user's id.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class BasicCheckInTaskExecutor : BaseTaskExecutor<BasicCheckInTask>
    {
        private readonly ISettingsService _settings;
        private readonly IUserDialogs _dialog;
        private readonly ILocationService _location;
        private readonly ISessionService _session;
        private readonly ITaskRepository _taskRepository;

        public BasicCheckInTaskExecutor(ISettingsService settings, IUserDialogs dialog, ILocationService location,
            ISessionService session, ITaskRepository taskRepository)
        {
            _settings = settings;
            _dialog = dialog;
            _location = location;
            _session = session;
            _taskRepository = taskRepository;
        }

        public override string SuccessfulMessage => Resources.AppResource.SuccessfullyCheckedIn;

        /// <summary>
        /// Uses the same ToWpTask conversion and the same supplier, visitor and visitee arguments
        /// as UncommitFromLocalDatabase, so the delete there targets what is written here.
        /// </summary>
        protected override void CommitToLocalDatabase(BasicCheckInTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);
        }


        protected override void UncommitFromLocalDatabase(BasicCheckInTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.DeleteTask(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);
        }


        protected override async Task CommitToCloud(BasicCheckInTask task)
        {
            // With Version2 on, the Lv form is posted without a user id and the method returns;
            // otherwise the Wp form is posted together with the current user's id.
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.ToLvTask());
                return;
            }

            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
        }


        protected override bool IsCompleted(BasicCheckInTask task)
        {
            // A missing ScheduledDate becomes default(DateTime), so the lookup uses the date of
            // DateTime.MinValue rather than failing.
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                return _taskRepository.IsTaskCompleted(
                    _session.Supplier,
                    _session.CurrentUser.Id,
                    task.VisiteeId,
                    task.IsPartOfJourneyPlan,
                    task.JourneyPlanId,
                    task.JourneyPlanTaskId,
                    task.ScheduledDate.GetValueOrDefault().Date,
                    task.TaskType
                );
            }

            // The legacy query always passes false for the journey plan flag, so with Version2 off
            // a planned check-in is looked up as if it were unplanned.
            return _taskRepository.IsTaskCompleted(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                false,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType
            );
        }


        /// <summary>
        /// Mirrors IsCompleted branch for branch with the same arguments, so both queries classify
        /// the task the same way.
        /// </summary>
        protected override bool IsPendingUpload(BasicCheckInTask task)
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                return _taskRepository.IsTaskPendingUpload(
                    _session.Supplier,
                    _session.CurrentUser.Id,
                    task.VisiteeId,
                    task.IsPartOfJourneyPlan,
                    task.JourneyPlanId,
                    task.JourneyPlanTaskId,
                    task.ScheduledDate.GetValueOrDefault().Date,
                    task.TaskType
                );
            }

            return _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                false,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType
            );
        }


        public override string GetTaskName()
        {
            return Resources.AppResource.CheckIn;
        }

        /// <summary>
        /// Every task is accepted; no setting or state is consulted.
        /// </summary>
        public override bool CanPerformTask(ITask task)
        {
            return true;
        }


        /// <summary>
        /// The remark result is kept rather than returned on failure, so a cancelled remark still
        /// goes on to confirmation and location. Example: remark cancelled, confirmed, GPS fix
        /// found gives false, with Location already written onto the task.
        /// </summary>
        protected override async Task<bool> PerformAsync(BasicCheckInTask task)
        {
            var isRemarkSuccessful = await ObtainRemarkAsync(task);

            // Declining the confirmation returns false before any location lookup.
            if (!await _dialog.ConfirmAsync(
                Resources.AppResource.CheckInQuestion
                )
            )
            {
                return false;
            }

            var locationSuccessful = await ObtainLocationAsync(task);
            if (!locationSuccessful)
            {
                // The toast only informs the user; the false result still reaches the caller
                // through the final expression.
                _dialog.ShowToast(Resources.AppResource.UnableToGetYourLocation);
            }

            return locationSuccessful && isRemarkSuccessful;
        }

        private async Task<bool> ObtainLocationAsync(BasicCheckInTask task)
        {
            // Waits at most five seconds for a fix; a failed result leaves task.Location
            // unchanged.
            var locationResult = await _location.GetLocationAsync(TimeSpan.FromSeconds(5));
            if (!locationResult.IsSuccessful) return false;

            task.Location = new Models.WordPress.Tasks.WpGpsCoordinates
            {
                Latitude = locationResult.Value.Latitude,
                Longitude = locationResult.Value.Longitude
            };

            return true;
        }


        private async Task<bool> ObtainRemarkAsync(BasicCheckInTask task)
        {
            var remarkResult = await _dialog.GetRemarkAsync(false);
            // A failed or cancelled dialog leaves task.Remark as it was.
            if (!remarkResult.IsSuccessful) return false;

            task.Remark = remarkResult.Value;
            return true;
        }
    }
}
