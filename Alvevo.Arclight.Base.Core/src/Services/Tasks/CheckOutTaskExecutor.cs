/*
 * Runs a visit check-out. The user confirms first, then the device id and a GPS position are
 * written onto the task, which is stored locally and posted to the cloud through the task
 * repository. Every repository call is keyed by the session supplier. The journey plan Version2
 * setting splits every persistence path except the local ones: with it, the cloud post sends the
 * ToLvTask form and status lookups add the journey plan and plan-task ids; without it, the
 * ToWpTask form is posted under the current user's id. Local upsert and delete always use the
 * ToWpTask form with the visitor and visitee ids.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Xamarin.Essentials;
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
    /// <summary>
    /// Check-out that records the device id and position after a confirmation, and can be performed
    /// only once per visit.
    /// </summary>
    public class CheckOutTaskExecutor : BaseTaskExecutor<CheckOutTask>
    {
        private readonly IDeviceService _device;
        private readonly IUserDialogs _dialog;
        private readonly ILocationService _location;
        private readonly ISessionService _session;
        /// <summary>
        /// The Version2 flag is read from this service on each call rather than cached in the
        /// executor.
        /// </summary>
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;

        public CheckOutTaskExecutor(IDeviceService device, IUserDialogs dialog, ILocationService location,
            ISessionService session, ISettingsService settingsService, ITaskRepository taskRepository)
        {
            _device = device;
            _dialog = dialog;
            _location = location;
            _session = session;
            _settings = settingsService;
            _taskRepository = taskRepository;
        }

        public override string SuccessfulMessage => Resources.AppResource.SuccessfullyCheckedOut;


        /// <summary>
        /// Stores the same ToWpTask form whichever journey-plan version is active; no message is
        /// broadcast after the upsert.
        /// </summary>
        protected override void CommitToLocalDatabase(CheckOutTask task)
        {
            _taskRepository.UpsertTaskToLocalDatabase(
                _session.Supplier,
                task.ToWpTask(),
                task.VisitorId,
                task.VisiteeId
            );
        }

        /// <summary>
        /// The early return keeps the two posts exclusive: Version2 sends only the supplier and the
        /// ToLvTask form, while the other path also passes the current user's id.
        /// </summary>
        protected override async Task CommitToCloud(CheckOutTask task)
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                await _taskRepository.PostTaskToCloudAsync(
                    _session.Supplier,
                    task.ToLvTask()
                );
                return;
            }

            await _taskRepository.PostTaskToCloudAsync(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.ToWpTask()
            );
        }

        /// <summary>
        /// Deletes using the same ToWpTask form and visitor/visitee pair that CommitToLocalDatabase
        /// stores, so undo mirrors the commit.
        /// </summary>
        protected override void UncommitFromLocalDatabase(CheckOutTask task)
        {
            _taskRepository.DeleteTask(
                _session.Supplier,
                task.ToWpTask(),
                task.VisitorId,
                task.VisiteeId
            );
        }

        /// <summary>
        /// Version2 always uses the resource text. Otherwise the label of the first enabled task
        /// typed "check_out" is used, falling back to the resource text when there is no such task
        /// or its label is null.
        /// </summary>
        public override string GetTaskName()
        {
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                return Resources.AppResource.CheckOut;
            }

            var availableTask = _taskRepository.GetAvailableEnabledTask();
            var task = availableTask.FirstOrDefault(a => a.TaskType == "check_out");
            return task?.TaskLabel ?? Resources.AppResource.CheckOut;
        }

        /// <summary>
        /// Version2 narrows the lookup with JourneyPlanId and JourneyPlanTaskId. In both branches a
        /// missing ScheduledDate becomes DateTime.MinValue before its Date is taken.
        /// </summary>
        protected override bool IsCompleted(CheckOutTask task)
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
        /// Takes the same arguments as IsCompleted in both branches, so the two checks always look
        /// at the same task record.
        /// </summary>
        protected override bool IsPendingUpload(CheckOutTask task)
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

        public override bool CanPerformTask(ITask task)
        {
            // Check-out is blocked both when it is completed and when it is only waiting for
            // upload, so a second check-out is not allowed while offline.
            var isCompleted = IsCompleted(task);
            var isPendingUpload = IsPendingUpload(task);
            // For example, not completed but pending upload gives true && false, so the check-out
            // is refused.
            return !isCompleted && !isPendingUpload;
        }

        /// <summary>
        /// If the user declines, this returns false before any device or location data is written
        /// to the task.
        /// </summary>
        protected override async Task<bool> PerformAsync(CheckOutTask task)
        {
            if (!await _dialog.ConfirmAsync(Resources.AppResource.CheckOutQuestion
            ))
            {
                return false;
            }

            // The location request is started before the device id is read, so the device id
            // lookup happens while the position lookup is still running.
            var locationTask = ObtainLocationAsync(task);
            var isDeviceIdSuccessful = ObtainDeviceId(task);
            // Awaited after the device id is set, so both values are on the task before the result
            // is returned.
            var locationSuccessful = await locationTask;
            // The toast is only a notice: the device id is already on the task, and the result is
            // still false.
            if (!locationSuccessful)
            {
                _dialog.ShowToast(Resources.AppResource.UnableToGetYourLocation);
            }

            // ObtainDeviceId always returns true, so the result equals locationSuccessful.
            return isDeviceIdSuccessful && locationSuccessful;
        }

        private bool ObtainDeviceId(CheckOutTask task)
        {
            task.DeviceId = _device.GetId();
            return true;
        }

        private async Task<bool> ObtainLocationAsync(CheckOutTask task)
        {
            // The position lookup is given 5 seconds before it counts as failed.
            IResult<Location> locationResult = await _location.GetLocationAsync(TimeSpan.FromSeconds(5));
            // On failure task.Location is left untouched, so any earlier value stays on the task.
            if (!locationResult.IsSuccessful) return false;

            // Only latitude and longitude are copied from the returned Location.
            task.Location = new Models.WordPress.Tasks.WpGpsCoordinates
            {
                Latitude = locationResult.Value.Latitude,
                Longitude = locationResult.Value.Longitude
            };

            return true;
        }

        private readonly IMvxNavigationService _navigation;

        private readonly IUserRepository _userRepository;

        private readonly ICartService _cart;


        /// <summary>
        /// Fills the session, settings, repository, device and dialog fields, plus the navigation,
        /// user repository and cart fields.
        /// </summary>
        public CheckOutTaskExecutor(
            IMvxNavigationService navigation,
            IUserRepository userRepository,
            ISettingsService settings,
            ITaskRepository taskRepository,
            ISessionService session,
            IDeviceService device,
            IUserDialogs dialog,
            ICartService cart)
        {
            _navigation = navigation;
            _userRepository = userRepository;
            _settings = settings;
            _taskRepository = taskRepository;
            _session = session;
            _device = device;
            _dialog = dialog;
            _cart = cart;
        }


        /// <summary>
        /// The repository makes the decision from the task's type, its visitee user and the task
        /// itself.
        /// </summary>
        public override bool ShouldPerformTask(ITask task)
        {
            return _taskRepository.ShouldPerformTask(task.TaskType, task.VisiteeUser, task);
        }
    }
}
