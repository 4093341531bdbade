/*
 * Runs a note task: it opens the note page, then stores the returned text and the device id on the
 * task so the commit methods can save it. The journey plan's Version2 setting chooses between two
 * variants for the label lookup, the cloud post and the completion and pending-upload queries.
 * Under Version2 the cloud receives an LvTask, and the queries also match the journey plan id and
 * the journey-plan task id. Local storage and deletion always use the WpTask form, keyed by
 * supplier, visitor and visitee, whatever the setting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    public class NoteTaskExecutor : BaseTaskExecutor<NoteTask>
    {
        private readonly IDeviceService _device;
        private readonly IMvxNavigationService _navigation;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;

        public NoteTaskExecutor(
            IDeviceService deviceService,
            IMvxNavigationService navigation,
            ISessionService session,
            ISettingsService settingsService,
            ITaskRepository taskRepository)
        {
            _device = deviceService;
            _navigation = navigation;
            _session = session;
            _settings = settingsService;
            _taskRepository = taskRepository;
        }

        public override string SuccessfulMessage => AppResource.SuccessfullySaved;

        /// <summary>
        /// Under Version2 the fixed Notes resource text is used. Otherwise the label of the first
        /// enabled "send_notes" task is shown, falling back to the same resource when there is no
        /// such task or its label is null.
        /// </summary>
        public override string GetTaskName()
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                return AppResource.Notes;
            }

            var task = _taskRepository
                .GetAvailableEnabledTask()
                .FirstOrDefault(t => t.TaskType == "send_notes");

            return task?.TaskLabel ?? AppResource.Notes;
        }

        /// <summary>
        /// The repository decides from the "send_notes" task type alone whether the note step runs.
        /// </summary>
        public override bool ShouldPerformTask()
        {
            return _taskRepository.ShouldPerformTask("send_notes");
        }

        /// <summary>
        /// The Version2 path posts by supplier only. The older path also passes the current user's
        /// id with the WpTask form.
        /// </summary>
        protected override async Task CommitToCloud(NoteTask task)
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.ToLvTask());
            }
            else
            {
                await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
            }
        }

        protected override void CommitToLocalDatabase(NoteTask task)
        {
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// ScheduledDate is reduced to its date part, so a note scheduled at 09:15 is looked up as
        /// midnight of that day. A missing date falls back to the default value's date.
        /// </summary>
        protected override bool IsCompleted(NoteTask task)
        {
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
                    task.TaskType);
            }

            return _taskRepository.IsTaskCompleted(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                task.IsPartOfJourneyPlan,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType);
        }

        protected override bool IsPendingUpload(NoteTask task)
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
                    task.TaskType);
            }

            return _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                task.IsPartOfJourneyPlan,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType);
        }

        protected override async Task<bool> PerformAsync(NoteTask task)
        {
            // The result comes straight from ObtainNoteAsync.
            return await ObtainNoteAsync(task);
        }

        private async Task<bool> ObtainNoteAsync(NoteTask task)
        {
            var parameter = new NoteTaskParameter
            {
                Title = task.TaskLabel,
                UserId = task.VisiteeId,
                VisitDate = task.ScheduledDate.GetValueOrDefault(),
                IsUserToVisit = task.IsPartOfJourneyPlan
            };

            // The note page returns the typed text. A null or empty result gives false and leaves
            // the task's note and device id unchanged.
            var noteContent = await _navigation.Navigate<NoteTaskViewModel, NoteTaskParameter, string>(parameter);
            if (string.IsNullOrEmpty(noteContent))
            {
                return false;
            }

            // The device id is recorded only after non-empty text has come back. Because
            // ObtainDeviceId always returns true, a non-empty note always makes this method return
            // true.
            var hasObtainedDeviceId = ObtainDeviceId(task);

            task.NoteContent = noteContent;
            return hasObtainedDeviceId;
        }

        private bool ObtainDeviceId(NoteTask task)
        {
            task.DeviceId = _device.GetId();
            return true;
        }

        protected override void UncommitFromLocalDatabase(NoteTask task)
        {
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }
    }
}
