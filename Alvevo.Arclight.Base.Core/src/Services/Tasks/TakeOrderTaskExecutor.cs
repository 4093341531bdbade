/*
 * Runs the take-order task for a visit by preparing the shared cart and opening the back-office
 * catalog for the visited customer. PerformAsync picks the cart's document type from the user's
 * permission and the ordering settings. It then makes the visitee the session's selected customer
 * if needed and awaits navigation to the catalog on the "MainCart" cart. No local or cloud write
 * happens here: the commit overrides are empty and CommitToCloud returns a completed task. The
 * completion check, the pending-upload check and the task name all branch on the Version2
 * journey-plan setting.
 */
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Linq;
using System.Collections.Generic;
using System;
using MvvmCross.ViewModels;
using System.Security.Cryptography;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Tasks
{
    public class TakeOrderTaskExecutor : BaseTaskExecutor<TakeOrderTask>
    {
        private readonly IMvxNavigationService _navigation;
        private readonly IUserRepository _userRepository;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;
        private readonly ICartService _cart;

        public TakeOrderTaskExecutor(
            IMvxNavigationService navigation,
            IUserRepository userRepository,
            ISessionService session,
            ISettingsService settings,
            ITaskRepository taskRepository,
            ICartService cart)
        {
            _navigation = navigation;
            _userRepository = userRepository;
            _session = session;
            _taskRepository = taskRepository;
            _cart = cart;
            _settings = settings;

        }

        public override string SuccessfulMessage { get { return AppResource.SuccessfullySaved; } }

        protected override void CommitToLocalDatabase(TakeOrderTask task)
        {
        }

        protected override void UncommitFromLocalDatabase(TakeOrderTask task)
        {
        }

        protected override Task CommitToCloud(TakeOrderTask task)
        {
            return Task.CompletedTask;
        }

        public override string GetTaskName()
        {
            // Under Version2 the cloud-configured label is ignored and the fixed resource string
            // is always used.
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2) {
                return AppResource.TakeOrder;
            }

            var tasks = _taskRepository.GetAvailableEnabledTask();
            // Without Version2 the label comes from the enabled "take_order" task. A null label,
            // or no such task, falls back to AppResource.TakeOrder.
            var cloudSettingsTask = tasks.FirstOrDefault(t => t.TaskType == "take_order");            
            
            return cloudSettingsTask?.TaskLabel ?? AppResource.TakeOrder;

        }

        protected override bool IsCompleted(TakeOrderTask task)
        {
            // Version2 also passes JourneyPlanId and JourneyPlanTaskId, so the task is matched to
            // its own journey-plan entry and not only to customer, day and type.
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2) {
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
            // ScheduledDate is reduced to its date, and a null date becomes DateTime.MinValue, so
            // this check is per calendar day.
            return _taskRepository.IsTaskCompleted(
                _session.Supplier, 
                _session.CurrentUser.Id,
                task.VisiteeId, 
                task.IsPartOfJourneyPlan, 
                task.ScheduledDate.GetValueOrDefault().Date,
                task.TaskType);
        }

        protected override bool IsPendingUpload(TakeOrderTask task)
        {
            // Uses the same Version2 split as IsCompleted, so the two checks look at the same
            // records.
            if (_settings.CloudSettings.SettingsJourneyPlan.Version2) {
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

        protected override async Task<bool> PerformAsync(TakeOrderTask task)
        {
            // The invoice permission takes precedence over the quotation setting. For example, a
            // user without "create_invoices" and with EnableQuotationCreate off gets "Sales
            // Order".
            string documentType = _session.CurrentUser.Can("create_invoices")
                ? "Invoice"
                : _settings.CloudSettings.Ordering.EnableQuotationCreate
                ? "Quotation"
                : "Sales Order";

            // "MainCart" must match the CartName passed to the catalog below, so the catalog opens
            // the cart whose type was just set.
            _cart.UpdateCartDocumentType(documentType, "MainCart");


            // When no customer is selected, the ?. gives null, which differs from the visitee id,
            // so the customer is loaded and selected.
            if (_session.SelectedCustomer?.Id != task.VisiteeId)
            {
                var customer = _userRepository.GetUser(_session.Supplier, task.VisiteeId);                
                _session.SetSelectedCustomer(customer);
            }

            await _navigation
                .Navigate<BoCatalogViewModel, CatalogParameter>(new CatalogParameter { CartName = "MainCart"});

            // Returns false whatever happens in the catalog, so this executor never reports
            // completion through PerformAsync.
            return false;

        }
    }
}
