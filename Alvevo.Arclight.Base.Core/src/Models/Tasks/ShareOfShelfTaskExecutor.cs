/*
 * Runs a share-of-shelf task by supplying the per-type steps that BaseTaskExecutor overrides.
 * PerformAsync opens the share-of-shelf screen for the task and, when the screen returns true and
 * line items exist, stamps the device id. For local storage the task is converted with ToWpTask
 * and then upserted or deleted under the session supplier and the visitor and visitee ids. The
 * cloud upload posts the ToLvTask form instead. The completion and pending-upload checks ask the
 * repository about the current user, keyed by visitee, journey plan ids, scheduled day and task
 * type.
 */
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Navigation;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    public class ShareOfShelfTaskExecutor : BaseTaskExecutor<ShareOfShelfTask>
    {
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;
        private readonly IMvxNavigationService _navigation;
        private readonly IDeviceService _device;

        public ShareOfShelfTaskExecutor(ISessionService session, ISettingsService settings, ITaskRepository taskRepository,
            IMvxNavigationService navigation, IDeviceService device)
        {
            _session = session;
            _settings = settings;
            _taskRepository = taskRepository;
            _navigation = navigation;
            _device = device;
        }

        public override string SuccessfulMessage => AppResource.SuccessfullySaved;

        public override string GetTaskName() => AppResource.ShareOfShelf;

        public override bool ShouldPerformTask(ITask task) =>
        _taskRepository.ShouldPerformTask(task.TaskType, task.VisiteeUser, task, true);

        protected override void CommitToLocalDatabase(ShareOfShelfTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(ShareOfShelfTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.DeleteTask(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);
        }

        protected override async Task CommitToCloud(ShareOfShelfTask task)
        {
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.ToLvTask());
        }

        /// <summary>
        /// Only the day part of ScheduledDate takes part in the check. When ScheduledDate is null,
        /// the day of default(DateTime) is passed rather than failing. IsPendingUpload builds the
        /// same key.
        /// </summary>
        protected override bool IsCompleted(ShareOfShelfTask task) =>
            _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType);

        protected override bool IsPendingUpload(ShareOfShelfTask task) =>
            _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, task.ScheduledDate.GetValueOrDefault().Date, task.TaskType);


        protected override async Task<bool> PerformAsync(ShareOfShelfTask task)
        {
            return await ObtainDataAsync(task);
        }

        /// <summary>
        /// Returns false when the screen returns false. It also returns false when the screen
        /// returns true but the task's line items are null or empty, so an empty submission gives
        /// the same false as a declined screen.
        /// </summary>
        private async Task<bool> ObtainDataAsync(ShareOfShelfTask task)
        {
            bool result = await _navigation.Navigate<ShareOfShelfViewModel, ShareOfShelfTask, bool>(task);
            if (result && task.TaskData.LineItems.IsNullOrEmpty())
            {
                return false;
            }

            // The && short-circuits, so the device id is written only after the screen returned
            // true and the line-item check passed.
            return result && ObtainDeviceId(task);
        }

        private bool ObtainDeviceId(ShareOfShelfTask task)
        {
            // ObtainDeviceId always returns true; returning a bool lets it join the && chain
            // above.
            task.DeviceId = _device.GetId();
            return true;
        }
    }
}
