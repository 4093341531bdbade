/*
 * Performs a check-out by taking the current position from the cart service and then stamping the
 * device id on the task, and posts the result to the cloud as a WpTask under the session supplier
 * and current user. Completion and pending-upload checks match on supplier, current user, visitee,
 * journey-plan flag, task type and the date part of ScheduledDate, with a null date becoming
 * default(DateTime).
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.Extensions;
using MvvmCross.Navigation;
using Acr.UserDialogs;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class CheckOutTaskExecutor : BaseTaskExecutor<CheckOutTask>
    {
        public override string SuccessfulMessage
        {
            get { return AppResource.SuccessfullySaved; }
        }

        protected override async Task CommitToCloud(CheckOutTask task)
        {
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
        }

        protected override bool IsCompleted(CheckOutTask task)
        {
            return _taskRepository.IsTaskCompleted(
                _session.Supplier,
                _session.CurrentUser.Id,
                relatedVisiteeId: task.VisiteeId,
                isPartOfJp: task.IsPartOfJourneyPlan,
                jpTaskDate: task.ScheduledDate.GetValueOrDefault().Date,
                type: task.TaskType
            );
        }

        protected override bool IsPendingUpload(CheckOutTask task)
        {
            return _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                relatedVisiteeId: task.VisiteeId,
                isPartOfJp: task.IsPartOfJourneyPlan,
                jpTaskDate: task.ScheduledDate.GetValueOrDefault().Date,
                type: task.TaskType
            );
        }

        protected override async Task<bool> PerformAsync(CheckOutTask task)
        {
            // The device id is taken only when a location was obtained; a null position makes
            // PerformAsync return false.
            return await ObtainLocationAsync(task) && await ObtainDeviceId(task);
        }

        private async Task<bool> ObtainLocationAsync(CheckOutTask task)
        {
            // The position is written to the task before the null test, even when it is null.
            return (task.Location = await _cart.GetLocationAsync()) != null;
        }

        /// <summary>
        /// Synchronous work wrapped in a completed Task so it can be awaited in the same chain as
        /// the location step; it always yields true.
        /// </summary>
        private Task<bool> ObtainDeviceId(CheckOutTask task)
        {
            task.DeviceId = _device.GetId();
            return Task.FromResult(true);
        }
    }
}
