/*
 * Runs a share of shelf task: it decides whether the task is offered, opens the share of shelf
 * screen, and saves the task locally in its WpTask form. The screen fills the task's data, and the
 * device id is then stamped whatever the screen returned. Completion and pending checks key on the
 * visitee, the journey plan ids and the scheduled date.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class ShareOfShelfTaskExecutor : BaseTaskExecutor<ShareOfShelfTask>
    {
        private readonly IDraftOrderRepository _draftOrderRepository;
        private readonly IProductRepository _productRepository;
        private readonly IFetchService _fetch;
        public ShareOfShelfTaskExecutor(
            IMvxNavigationService navigation,
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository,
            IDraftOrderRepository draftOrderRepository,
            IProductRepository productRepository,
            IFetchService fetch,
            IDeviceService device)
        {
            _navigation = navigation;
            _session = session;
            _settings = settings;
            _taskRepository = taskRepository;
            _draftOrderRepository = draftOrderRepository;
            _productRepository = productRepository;
            _fetch = fetch;
            _device = device;
        }

        public override string SuccessfulMessage => Resources.AppResource.SuccessfullySaved;

        public override string GetTaskName()
            => Resources.AppResource.ShareOfShelf;

        public override bool ShouldPerformTask()
        {
            // All three must hold: a rep-or-self role, a selected customer flagged as a customer,
            // and the task enabled in cloud settings.
            var ret = _session.CurrentUserRoleIsRepOrSelf
                   && _session.SelectedCustomer.IsCustomer
                   && _settings.CloudSettings.TaskAlvevo.IsTaskEnabled("share_of_shelf_advanced");
            // The product query runs only after the cheaper session and settings checks pass.
            if (ret)
            {
                ret = ret
                    && _productRepository.GetManyByBrands(_session.Supplier, _session.CurrentUser, _settings.CloudSettings.ProductDetails.ShareOfShelfBrands).Count() > 1;
            }
            return ret;
        }

        protected override void CommitToLocalDatabase(ShareOfShelfTask task)
        {

            var model = task.ToWpTask();

            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, model, task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// An unset ScheduledDate becomes DateTime.MinValue after .Date, in this check and the
        /// pending check below.
        /// </summary>
        protected override bool IsCompleted(ShareOfShelfTask task) => _taskRepository.IsTaskCompleted(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date, taskType: task.TaskType);

        protected override bool IsPendingUpload(ShareOfShelfTask task) => _taskRepository.IsTaskPendingUpload(_session.Supplier, _session.CurrentUser.Id, task.VisiteeId, task.IsPartOfJourneyPlan, task.JourneyPlanId, task.JourneyPlanTaskId, fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date, taskType: task.TaskType);

        /// <summary>
        /// The screen fills TaskData and returns true on a save; any other close returns false, so
        /// nothing is saved. ToWpTask dereferences TaskData, so it must be set before the local save.
        /// </summary>
        protected override async Task<bool> PerformAsync(ShareOfShelfTask task)
        {
            var result = await _navigation.Navigate<ShareOfShelfViewModel, ShareOfShelfTask, bool>(task);

            // Set even when the screen returns false.
            task.DeviceId = _device.GetId();

            return result;
        }
    }
}
