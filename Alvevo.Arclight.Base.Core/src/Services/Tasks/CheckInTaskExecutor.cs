/*
 * Runs a check-in that also records the device id and announces local changes. PerformAsync
 * gathers a remark, from configured options when the repository has any, then asks for
 * confirmation, reads a GPS fix and stamps the device id onto the task. Local commit and undo
 * write or delete the Wp form of the task. Each then sends a CheckedIn or UndoCheckedIn message
 * through MessagingCenter carrying that task. The cloud post, status queries and task name switch
 * on the journey plan Version2 setting. With it on, the Lv form and journey plan ids are used;
 * with it off, a backward-compatible Wp form is used.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class CheckInTaskExecutor : BaseTaskExecutor<CheckInTask>
    {
        private readonly ISettingsService _settings;
        private readonly IDeviceService _device;
        private readonly IUserDialogs _dialog;
        private readonly ILocationService _location;
        private readonly ISessionService _session;
        private readonly ITaskRepository _taskRepository;

        public CheckInTaskExecutor(ISettingsService settings, IDeviceService device, IUserDialogs dialog,
            ILocationService location,
            ISessionService session, ITaskRepository taskRepository)
        {
            _settings = settings;
            _device = device;
            _dialog = dialog;
            _location = location;
            _session = session;
            _taskRepository = taskRepository;
        }

        public override string SuccessfulMessage => Resources.AppResource.SuccessfullyCheckedIn;

        protected override void CommitToLocalDatabase(CheckInTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);

            // Sent only after the upsert returns. Subscribers must register for an object sender
            // and a WpTask argument under this exact message name to receive it.
            MessagingCenter.Send<object, WpTask>(this, "CheckedIn", wpTask);
        }

        protected override async Task CommitToCloud(CheckInTask task)
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                await _taskRepository.PostTaskToCloudAsync(
                    _session.Supplier,
                    task.ToLvTask()
                );
                return;
            }

            // With Version2 off, ToWpTaskBackwardCompatibility is posted instead of ToWpTask, so
            // the cloud payload can differ from the row stored locally.
            await _taskRepository.PostTaskToCloudAsync(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.ToWpTaskBackwardCompatibility()
            );
        }

        protected override void UncommitFromLocalDatabase(CheckInTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.DeleteTask(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);

            // Sent after the delete with the same ToWpTask conversion used for CheckedIn, so a
            // subscriber can match the undo to the earlier check-in message.
            MessagingCenter.Send<object, WpTask>(this, "UndoCheckedIn", wpTask);
        }


        protected override bool IsCompleted(CheckInTask task)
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
                    task.TaskType
                );
            }

            // The legacy branch passes the task's real IsPartOfJourneyPlan flag, so planned and
            // unplanned check-ins are still looked up separately without Version2.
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
        /// Mirrors IsCompleted branch for branch, so completion and pending-upload use the same
        /// lookup keys.
        /// </summary>
        protected override bool IsPendingUpload(CheckInTask task)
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
                task.IsPartOfJourneyPlan,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType
            );
        }


        public override string GetTaskName()
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                return Resources.AppResource.CheckIn;
            }

            // Without Version2, the label comes from the first enabled task of type check_in. If
            // there is none, or its label is null, the localized CheckIn text is returned.
            var availableTask = _taskRepository.GetAvailableEnabledTask();
            var checkInTask = availableTask.FirstOrDefault(t => t.TaskType == "check_in");
            return checkInTask?.TaskLabel ?? Resources.AppResource.CheckIn;
        }


        protected override async Task<bool> PerformAsync(CheckInTask task)
        {
            // A failed remark ends the check-in at once with false, before confirmation or
            // location.
            if (!await ObtainRemarkAsync(task)) return false;

            if (!await _dialog.ConfirmAsync(
                Resources.AppResource.CheckInQuestion)
            )
            {
                return false;
            }

            var locationSuccessful = await ObtainLocationAsync(task);
            if (!locationSuccessful)
            {
                _dialog.ShowToast(Resources.AppResource.UnableToGetYourLocation);
            }

            // ObtainDeviceId runs first in the && and always returns true, so the device id is
            // stamped even when location failed. The result therefore equals locationSuccessful.
            return ObtainDeviceId(task) && locationSuccessful;
        }

        private bool ObtainDeviceId(CheckInTask task)
        {
            task.DeviceId = _device.GetId();
            return true;
        }

        private async Task<bool> ObtainLocationAsync(CheckInTask task)
        {
            // Waits at most five seconds for a fix; on failure task.Location is left unchanged.
            var locationResult = await _location.GetLocationAsync(TimeSpan.FromSeconds(5));
            if (!locationResult.IsSuccessful) return false;

            task.Location = new Models.WordPress.Tasks.WpGpsCoordinates
            {
                Latitude = locationResult.Value.Latitude,
                Longitude = locationResult.Value.Longitude
            };

            return true;
        }

        private async Task<bool> ObtainRemarkAsync(CheckInTask task)
        {
            var remarkOptions = _taskRepository.GetCheckInRemarksOptions();
            var isCustomRemarkAllowed = _taskRepository.IsCustomRemarkAllowed();
            // If the repository returns null or an empty list of options, the free-text remark
            // dialog opens. Otherwise the option list is shown with the custom-remark flag, true
            // and the en-US culture string.
            var remarkResult = remarkOptions.IsNullOrEmpty()
                ? await _dialog.GetRemarkAsync(false)
                : await _dialog.GetRemarkAsync(remarkOptions, isCustomRemarkAllowed, true, "en-US");

            if (!remarkResult.IsSuccessful) return false;

            task.Remark = remarkResult.Value;
            return true;
        }

        private readonly IMvxNavigationService _navigation;

        private readonly IUserRepository _userRepository;

        private readonly ICartService _cart;


        public CheckInTaskExecutor(
            IMvxNavigationService navigation,
            IUserRepository userRepository,
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository,
            IUserDialogs dialog,
            ICartService cart)
        {
            _navigation = navigation;
            _userRepository = userRepository;
            _session = session;
            _settings = settings;
            _taskRepository = taskRepository;
            _dialog = dialog;
            _cart = cart;
        }


        /// <summary>
        /// Always returns false, whatever the task or session state.
        /// </summary>
        public bool ShouldConcludeTaskFromPreviousDay()
        {
            return false;
        }


        /// <summary>
        /// Delegates entirely to the repository, passing the task type, the visitee user and the
        /// task itself.
        /// </summary>
        public override bool ShouldPerformTask(ITask task)
        {
            return _taskRepository.ShouldPerformTask(task.TaskType, task.VisiteeUser, task);
        }
    }
}
