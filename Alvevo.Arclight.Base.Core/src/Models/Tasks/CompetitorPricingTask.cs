/*
 * Defines the price-check task and its executor. The executor opens CompetitorPricingViewModel
 * with the task itself as the navigation parameter, checks that line items exist afterwards, and
 * then stamps the device id. The filled task is stored locally as a WpTask but posted to the cloud
 * as an LvTask. Both shapes use the literal type "price_check" rather than TaskType. Completion
 * and pending-upload lookups also key on the journey plan and journey plan task ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using DynamicData;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(CompetitorPricingTaskExecutor))]
    public class CompetitorPricingTask : BaseTask
    {
        public List<ProductCheckItemViewModel> ProductCheckItemViewModels { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// Holds the rule id and line items that both upload shapes are built from; the private
        /// setter means it changes only through SetTaskData.
        /// </summary>
        public LvTaskProductData TaskData { get; private set; }
        /// <summary>
        /// Separate from TaskData.TaskRuleId; ToWpTask reads the rule id from TaskData, not from
        /// this property.
        /// </summary>
        public int TaskRuleId { get; set; }

        /// <summary>
        /// Sends TaskData as it is, under the fixed type "price_check"; a null CompletedAt becomes
        /// default(DateTime).
        /// </summary>
        public override LvTask ToLvTask()
        {
            var value = new LvTask(CompletedAt.GetValueOrDefault(), "price_check", VisiteeId)
            {
                RepresentativeId = VisitorId,
                TaskData = TaskData,
                IsUploaded = IsUploaded,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsFromCloud = ShouldSuppressPopup,
                DeviceId = DeviceId,
            };
            if (IsPartOfJourneyPlan)
            {
                value.TimestampScheduled = ScheduledDate;
            }
            return value;
        }

        /// <summary>
        /// TaskData must be non-null here. Its rule id and line items are copied into a fresh
        /// WpTaskData, and the line items go into a new list, so adding to or removing from
        /// TaskData.LineItems later does not change this WpTask's list.
        /// </summary>
        public override WpTask ToWpTask()
        {
            var value = new WpTask(CompletedAt.GetValueOrDefault(), "price_check", VisiteeId)
            {
                RepresentativeId = VisitorId,
                TaskData = new WpTaskData(),
                IsUploaded = IsUploaded,
                JourneyPlanId = JourneyPlanId,
                JourneyPlanTaskId = JourneyPlanTaskId,
                IsFromCloud = ShouldSuppressPopup,
                DeviceId = DeviceId,
            };
            value.TaskData.TaskRuleId = TaskData.TaskRuleId;
            value.TaskData.LineItems = new List<LvTaskLineItemData>();
            value.TaskData.LineItems.AddRange(TaskData.LineItems);
            if (IsPartOfJourneyPlan)
            {
                value.TimestampScheduled = ScheduledDate;
            }
            return value;
        }

        public void SetTaskData(LvTaskProductData data)
        {
            TaskData = data;
        }
    }

    public class CompetitorPricingTaskExecutor : BaseTaskExecutor<CompetitorPricingTask>
    {
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;
        private readonly IMvxNavigationService _navigation;
        private readonly IDeviceService _device;

        public CompetitorPricingTaskExecutor(
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository,
            IMvxNavigationService navigation,
            IDeviceService device)
        {
            _session = session;
            _settings = settings;
            _taskRepository = taskRepository;
            _navigation = navigation;
            _device = device;
        }

        public override string SuccessfulMessage
        {
            get { return AppResource.SuccessfullySaved; }
        }

        public override string GetTaskName()
        {
            return AppResource.PriceCheck;
        }

        /// <summary>
        /// Delegates to the repository with the task's type, its visitee user and the task itself,
        /// passing false as the final argument.
        /// </summary>
        public override bool ShouldPerformTask(ITask task)
        {
            return _taskRepository.ShouldPerformTask(task.TaskType, task.VisiteeUser, task, false);
        }

        /// <summary>
        /// Local storage and deletion use the WpTask shape, while CommitToCloud posts the LvTask
        /// shape through the overload that takes no user id.
        /// </summary>
        protected override void CommitToLocalDatabase(CompetitorPricingTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(CompetitorPricingTask task)
        {
            var wpTask = task.ToWpTask();
            _taskRepository.DeleteTask(_session.Supplier, wpTask, task.VisitorId, task.VisiteeId);
        }

        protected override async Task CommitToCloud(CompetitorPricingTask task)
        {
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, task.ToLvTask());
        }

        /// <summary>
        /// Besides supplier, user, visitee, type and the date part of ScheduledDate, matching also
        /// passes the journey plan and journey plan task ids.
        /// </summary>
        protected override bool IsCompleted(CompetitorPricingTask task)
        {
            return _taskRepository.IsTaskCompleted(
                _session.Supplier,
                _session.CurrentUser.Id,
                customerUserId: task.VisiteeId,
                isUserToVisit: task.IsPartOfJourneyPlan,
                journeyPlanId: task.JourneyPlanId,
                journeyPlanTaskId: task.JourneyPlanTaskId,
                fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date,
                taskType: task.TaskType
            );
        }

        protected override bool IsPendingUpload(CompetitorPricingTask task)
        {
            return _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                customerUserId: task.VisiteeId,
                isUserToVisit: task.IsPartOfJourneyPlan,
                journeyPlanId: task.JourneyPlanId,
                journeyPlanTaskId: task.JourneyPlanTaskId,
                fromTimestamp: task.ScheduledDate.GetValueOrDefault().Date,
                taskType: task.TaskType
            );
        }

        /// <summary>
        /// Returns true only when the page reports success, at least one line item exists, and the
        /// device id has been stamped.
        /// </summary>
        protected override async Task<bool> PerformAsync(CompetitorPricingTask task)
        {
            return await ObtainDataAsync(task);
        }

        private async Task<bool> ObtainDataAsync(CompetitorPricingTask task)
        {
            // The task instance itself is the parameter, so anything the page stores on it is
            // visible here after the await.
            var obtainedData = await _navigation.Navigate<CompetitorPricingViewModel, CompetitorPricingTask, bool>(task);
            // Example: the page returns true but the line item list is null or empty, so the
            // result is false; the page returns false, so the && short-circuits and the result is
            // false without reading TaskData or taking a device id.
            if (obtainedData && task.TaskData.LineItems.IsNullOrEmpty())
            {
                return false;
            }
            return obtainedData && ObtainDeviceId(task);
        }

        /// <summary>
        /// Always succeeds; it only records the current device id on the task, which both upload
        /// shapes copy.
        /// </summary>
        private bool ObtainDeviceId(CompetitorPricingTask task)
        {
            task.DeviceId = _device.GetId();
            return true;
        }
    }
}
