/*
 * Runs an invoice task by setting up the shared "MainCart" as an invoice, making the visited
 * customer the session's selected customer and opening the catalog page on that cart. Persistence
 * goes through the task repository: local upserts, deletes and cloud posts all convert the task
 * with ToWpTask and key it by the session's supplier. Completion and pending-upload checks look
 * the task up by supplier, current user, visitee, journey-plan flag, scheduled day and task type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    public class InvoiceTaskExecutor : BaseTaskExecutor<InvoiceTask>
    {
        private readonly IMvxNavigationService _navigation;
        private readonly IUserRepository _userRepository;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;
        private readonly IBranchRepository _branchRepository;
        private readonly IUserDialogs _dialog;
        private readonly ICartService _cart;

        public InvoiceTaskExecutor(
            IMvxNavigationService navigation,
            IUserRepository userRepository,
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository,
            IBranchRepository branchRepository,
            IUserDialogs dialog,
            ICartService cart)
        {
            _navigation = navigation;
            _userRepository = userRepository;
            _session = session;
            _settings = settings;
            _taskRepository = taskRepository;
            _branchRepository = branchRepository;
            _dialog = dialog;
            _cart = cart;
        }

        public override string SuccessfulMessage =>
            AppResource.SuccessfullySaved;

        /// <summary>
        /// The label comes from the first enabled task whose type is "delivery". When there is no
        /// such task, or its label is null, the TakeOrder resource text is shown instead.
        /// </summary>
        public override string GetTaskName()
        {
            var task = _taskRepository.GetAvailableEnabledTask()
                .FirstOrDefault(t => t.TaskType == "delivery");
            return task?.TaskLabel ?? AppResource.TakeOrder;
        }

        protected override async Task CommitToCloud(InvoiceTask task)
        {
            // The cloud post passes the session's current user id along with the WpTask form.
            await _taskRepository.PostTaskToCloudAsync(_session.Supplier, _session.CurrentUser.Id, task.ToWpTask());
        }

        protected override void CommitToLocalDatabase(InvoiceTask task)
        {
            _taskRepository.UpsertTaskToLocalDatabase(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        protected override void UncommitFromLocalDatabase(InvoiceTask task)
        {
            _taskRepository.DeleteTask(_session.Supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);
        }

        /// <summary>
        /// Only the date part of ScheduledDate is passed, so a task scheduled at 14:30 is looked up
        /// as midnight of that day. A missing ScheduledDate falls back to the date of its type's
        /// default value.
        /// </summary>
        protected override bool IsCompleted(InvoiceTask task)
        {
            return _taskRepository.IsTaskCompleted(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                task.IsPartOfJourneyPlan,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType);
        }

        protected override bool IsPendingUpload(InvoiceTask task)
        {
            return _taskRepository.IsTaskPendingUpload(
                _session.Supplier,
                _session.CurrentUser.Id,
                task.VisiteeId,
                task.IsPartOfJourneyPlan,
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType);
        }

        protected override async Task<bool> PerformAsync(InvoiceTask task)
        {
            // The document type is set on the cart named "MainCart" before navigation. The catalog
            // parameter below names the same cart, so the two strings must stay in step.
            _cart.UpdateCartDocumentType("Invoice", "MainCart");

            // Set customer
            if (_session.SelectedCustomer?.Id != task.VisiteeId)
            {
                var user = _userRepository.GetUser(_session.Supplier, task.VisiteeId);
                _session.SetSelectedCustomer(user);
            }

            // Navigate to next page
            var parameter = new CatalogParameter { CartName = "MainCart" };
            await _navigation.Navigate<BoCatalogViewModel, CatalogParameter>(parameter);

            // Always reports false once the catalog navigation call has returned, whatever was
            // done on that page.
            return false;
        }
    }
}
