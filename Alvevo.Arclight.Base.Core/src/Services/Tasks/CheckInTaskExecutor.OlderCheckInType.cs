/*
 * Performs a check-in in two steps: it takes the current position from the cart service, then asks
 * for an optional remark on a remark page for the visitee. The task is stored, deleted and posted
 * as a WpTask under the session supplier and current user. Completion and pending-upload checks
 * each query the repository twice, once for the task's own type and once for
 * TaskConstants.TaskTypes.CheckInBackwardCompatibility, and count a match on either. This way
 * records of both check-in types count for the same visitee and day.
 */
using System.Linq;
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
    public class CheckInTaskExecutor : BaseTaskExecutor<CheckInTask>
    {
        public override string SuccessfulMessage
        {
            get { return AppResource.SuccessfullySaved; }
        }

        /// <summary>
        /// Returns the check-in task name.
        /// </summary>
        public override string GetTaskName()
        {
            return AppResource.CheckIn;
        }

        protected override async Task CommitToCloud(CheckInTask task)
        {
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
        }

        protected override void CommitToLocalDatabase(CheckInTask task)
        {
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(CheckInTask task)
        {
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// Both lookups share supplier, current user, visitee, journey-plan flag and the date part
        /// of ScheduledDate, where a null date becomes default(DateTime); only the type differs.
        /// Both queries always run before their results are combined.
        /// </summary>
        protected override bool IsCompleted(CheckInTask task)
        {
            var task1 = _taskRepository.IsTaskCompleted(
                supplier: _session.Supplier,
                visitorId: _session.CurrentUser.Id,
                relatedVisiteeId: task.VisiteeId,
                isPartOfJp: task.IsPartOfJourneyPlan,
                jpTaskDate: task.ScheduledDate.GetValueOrDefault().Date,
                type: task.TaskType
            );
            var task2 = _taskRepository.IsTaskCompleted(
                supplier: _session.Supplier,
                visitorId: _session.CurrentUser.Id,
                relatedVisiteeId: task.VisiteeId,
                isPartOfJp: task.IsPartOfJourneyPlan,
                jpTaskDate: task.ScheduledDate.GetValueOrDefault().Date,
                type: TaskConstants.TaskTypes.CheckInBackwardCompatibility
            );
            return task1 || task2;
        }

        protected override bool IsPendingUpload(CheckInTask task)
        {
            var task1 = _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                relatedVisiteeId: task.VisiteeId,
                isPartOfJp: task.IsPartOfJourneyPlan,
                jpTaskDate: task.ScheduledDate.GetValueOrDefault().Date,
                type: task.TaskType
            );
            var task2 = _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                relatedVisiteeId: task.VisiteeId,
                isPartOfJp: task.IsPartOfJourneyPlan,
                jpTaskDate: task.ScheduledDate.GetValueOrDefault().Date,
                type: TaskConstants.TaskTypes.CheckInBackwardCompatibility
            );
            return task1 || task2;
        }

        protected override async Task<bool> PerformAsync(CheckInTask task)
        {
            // The && short-circuits: if no location is obtained, the remark page is never shown
            // and PerformAsync returns false.
            return await ObtainLocationAsync(task)
                && await ObtainRemarkAsync(task);
        }

        private async Task<bool> ObtainLocationAsync(CheckInTask task)
        {
            // The result is assigned to task.Location before the null test, so a null position is
            // also written onto the task.
            return (task.Location = await _cart.GetLocationAsync()) != null;
        }

        /// <summary>
        /// Looks up the visitee to show on the page. Whatever the page returns is stored as Remark,
        /// and the step always returns true, so the remark never stops the check-in.
        /// </summary>
        private async Task<bool> ObtainRemarkAsync(CheckInTask task)
        {
            var customer = _userRepository.GetUser(_session.Supplier, task.VisiteeId);
            var remark = await _navigation.Navigate<RemarkViewModel, RemarkParameter, string>(
                new RemarkParameter(customer, AppResource.CheckIn, AppResource.OptionalLeaveBehindRemark)
            );
            task.Remark = remark;
            return true;
        }
    }
}
