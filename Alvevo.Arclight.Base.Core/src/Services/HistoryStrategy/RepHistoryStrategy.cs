/*
 * Supplies the representative version of the order history screen. It decides whose orders to
 * load: the customer passed in, or, with no customer, only orders tied to the current user as
 * representative. It also narrows orders locally, adds a "created by" representative filter, loads
 * a customer's ageing statement, and routes a tapped item to the matching page. Initialize sets
 * UserToQuery and HasSelectedCustomer on the view model, and every method whose name starts with
 * Fetch branches on those values. Ageing data are shown twice, first from local data and then from
 * freshly fetched data, so the screen fills before the network answers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Services.HistoryStrategy
{
    /// <summary>
    /// Builds on BaseHistoryStrategy, which supplies Session, Settings, OrderRepository, Navigation
    /// and the trip services used below. This subclass adds five dependencies for representative
    /// visibility, syncer runs, the ageing report, posts and the personalized catalog.
    /// </summary>
    public class RepHistoryStrategy : BaseHistoryStrategy
    {
        /// <summary>
        /// Used only in CreateFilters, to limit the created-by options to representatives the
        /// current user may see.
        /// </summary>
        readonly IUserIntegrityService _userIntegrity;
        /// <summary>
        /// Read by GetLastSyncTime for the latest successful "Debtor Syncer" run, and refreshed in
        /// UpdateAdditionalInformationAsync before the second post update.
        /// </summary>
        readonly ISyncerRunRepository _syncerRunRepository;
        readonly IAgeingReportService _ageingReport;
        readonly IPostRepository _postRepository;
        readonly IPersonalizedCatalogRepository _personalizedCatalog;

        public RepHistoryStrategy(ICheckoutAddonService checkoutAddonService, IMvxNavigationService navigation,
            IUserIntegrityService userIntegrityService, IPersonalizedCatalogRepository personalizedCatalogRepository, 
            ISyncerRunRepository syncerRunRepository, IAgeingReportService ageingReport, IPostRepository postRepository, 
            IOrderRepository orderRepository, IOrderIntegrityService orderIntegrity, ISettingsService settings, 
            ISessionService session, IUserRepository userRepository, IFilterService filterService, 
            ITripService tripService, ITripAnnotationService tripAnnotationService) : base(checkoutAddonService, navigation,
            session, settings, orderIntegrity, orderRepository, userRepository, filterService, tripService, tripAnnotationService)
        {
            _userIntegrity = userIntegrityService;
            _personalizedCatalog = personalizedCatalogRepository;
            _syncerRunRepository = syncerRunRepository;
            _ageingReport = ageingReport;
            _postRepository = postRepository;
        }

        /// <summary>
        /// Picks the ageing-report source in UpdateAdditionalInformationAsync: true uses the ageing
        /// service's local and API statement calls, false parses cached and fetched posts. It is
        /// read from cloud settings on every access, so a changed setting applies on the next load.
        /// </summary>
        public bool IsAgeingReportGenerateFromApiEnabled => Settings.CloudSettings.SettingsPayment
            .EnableAgeingReportGenerateFromApi;

        /// <summary>
        /// With no user in the initial parameter, the screen shows all customers and
        /// SelectedCustomer is built from a null user. Otherwise it shows one customer, copies its
        /// credit terms and limit, and queues two background loads. Document groups and filters are
        /// set up in both cases, after the customer fields.
        /// </summary>
        public override void Initialize(HistoryViewModel viewModel)
        {
            var userToQuery = viewModel.InitialParameter?.User;
            viewModel.UserToQuery = userToQuery;

            if (userToQuery == null)
            {
                viewModel.HasSelectedCustomer = false;
                viewModel.SelectedCustomer = SelectedUserItemViewModel.FromWpUser(viewModel, null);
                viewModel.TitleProxy = AppResource.AllCustomerHistory;
            }
            else
            {
                var user = userToQuery;
                var selectedCustomerVm = SelectedUserItemViewModel.FromWpUser(viewModel, user, false, false, false, true, true, true);
                viewModel.IsProductCentricViewAvailable = true;
                viewModel.HasSelectedCustomer = true;
                viewModel.SelectedCustomer = selectedCustomerVm;
                viewModel.TitleProxy = selectedCustomerVm.CompanyName;
                // Selecting another user is disabled when the queried user is already the
                // session's selected customer. A null session customer compares unequal, so
                // selection stays enabled.
                viewModel.AbleToSelectUser = user.Id != Session.SelectedCustomer?.Id;
                viewModel.CreditTerms = user.CreditTermDisplay;
                viewModel.CreditLimit = user.CreditLimit;

                // Both loads go through RunInBackground, so Initialize returns without waiting.
                // The first reads viewModel.SelectedCustomer, so it is queued only after
                // SelectedCustomer is assigned above.
                viewModel.RunInBackground(() => { return UpdateAdditionalInformationAsync(viewModel); });
                viewModel.RunInBackground(() => _personalizedCatalog.FetchAndCacheProductTradeAgreementsAsync(Session.Supplier));
            }

            InitializeDocumentGroups(viewModel);
            InitializeFilters(viewModel);
        }

        public override IList<WpUser> GetRepresentatives() => UserRepository.GetRepresentatives(Session.Supplier);

        /// <summary>
        /// Starts the same two loads as Initialize but does not await them. The returned task is
        /// already complete, so callers carry on while the loads run.
        /// </summary>
        public override Task AdditionalLoadAsync(HistoryViewModel viewModel)
        {
            UpdateAdditionalInformationAsync(viewModel);
            _personalizedCatalog.FetchAndCacheProductTradeAgreementsAsync(Session.Supplier);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The group names depend on the rep flag of ShowDeliveryPickupOrders. A null setting
        /// counts as off and gives the three default groups.
        /// </summary>
        protected override List<string> GetDocumentGroupConfigList()
        {
            if (Settings.CloudSettings.Ordering.ShowDeliveryPickupOrders?.Rep == true)
            {
                return new List<string>() { "Self Pickup", "Delivery" };
            }

            return new List<string>() { "Documents", "Activity", "Stock Count" };
        }

        /// <summary>
        /// Loads one page: up to limitQty orders older than fetchMoreOldestDate with the given
        /// statuses. With a selected customer it asks for that customer's orders; otherwise it asks
        /// for orders where the current user is the representative.
        /// </summary>
        public override async Task<IList<WpOrder>> FetchAndCacheAsync(
            HistoryViewModel viewModel, Supplier supplier, DateTime fetchMoreOldestDate, 
            IList<string> statuses, int limitQty)
        {
            IList<WpOrder> wpOrders;
            
            if (viewModel.HasSelectedCustomer)
            {
                var customerId = viewModel.UserToQuery.Id;
                wpOrders = await OrderRepository.FetchAndCacheCustomerOrdersBeforeDateFromCachedApiV4Async(supplier, 
                    fetchMoreOldestDate, customerId, statuses, limitQty);
            }
            else
            {
                // only show order of its own
                var currentUserId = Session.CurrentUser.Id;
                wpOrders = await OrderRepository.FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(supplier, 
                    fetchMoreOldestDate, representativeId: currentUserId, statuses, limitQty);
            }

            return wpOrders;
        }

        /// <summary>
        /// Uses the same customer-or-own split as FetchAndCacheAsync but looks orders up by orderId
        /// instead of paging by date. The repository returns a list, so the caller gets a list even
        /// for one id.
        /// </summary>
        public override async Task<IList<WpOrder>> FetchOrderBasedOnOrderId(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string orderId)
        {
            IList<WpOrder> wpOrders;
            
            if (viewModel.HasSelectedCustomer)
            {
                var customerId = viewModel.UserToQuery.Id;
                wpOrders = await OrderRepository.FetchAndCacheCustomerOrderBasedOnOrderIdFromCachedApiV4Async(supplier, 
                    customerId, statuses, orderId);
            }
            else
            {
                // only show order of its own
                var currentUserId = Session.CurrentUser.Id;
                wpOrders = await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(supplier, 
                    representativeId: currentUserId, statuses, orderId);
            }

            return wpOrders;
        }

        /// <summary>
        /// Looks orders up by document number, using the same rule: the selected customer's orders,
        /// or else the current user's own orders as representative.
        /// </summary>
        public override async Task<IList<WpOrder>> FetchOrderBasedOnDocumentNumber(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string documentNumber)
        {
            IList<WpOrder> wpOrders;
            if (viewModel.HasSelectedCustomer)
            {
                var customerId = viewModel.UserToQuery.Id;
                wpOrders = await OrderRepository.FetchAndCacheCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(supplier, customerId, statuses, documentNumber);
            }
            else
            {
                var currentUserId = Session.CurrentUser.Id;
                wpOrders = await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(supplier, representativeId: currentUserId, statuses, documentNumber);
            }
            return wpOrders;
        }

        /// <summary>
        /// Fills StatementDocuments, TotalOutstanding and LastSync for the selected customer. When
        /// the API flag is on, it delegates and stops. Otherwise it updates the view model from
        /// posts already stored locally, then fetches posts, replaces cached syncer runs, and
        /// updates again from the fetched posts.
        /// </summary>
        public async Task UpdateAdditionalInformationAsync(HistoryViewModel viewModel)
        {
            var supplier = Session.Supplier;
            var selectedCustomerUserId = viewModel.SelectedCustomer.User.Id;
            const DetailsMode detailsMode = DetailsMode.AgeingReportInternal;

            if (IsAgeingReportGenerateFromApiEnabled)
            {
                await UpdateAgeingReportDataFromApiAsync(viewModel);
                return;
            }

            var posts = _postRepository.GetPosts(supplier, detailsMode, selectedCustomerUserId);
            await UpdatePostRelatedDataAsync(viewModel, posts); // --> locally cached post data

            var fetchedPosts = await _postRepository.FetchAndCachePostsAsync(supplier, posts, detailsMode, selectedCustomerUserId);

            // save syncer runs
            await _syncerRunRepository.FetchAndReplaceAllCacheSyncerRunsAsync(Session.Supplier, DateTime.Today);

            // This update runs after the syncer runs are replaced, so GetLastSyncTime inside it
            // reads the replaced runs rather than the earlier cache.
            await UpdatePostRelatedDataAsync(viewModel, fetchedPosts); // --> fetched cached post data
        }

        /// <summary>
        /// Only the first post with category AgeingReportInternal counts; other posts are ignored.
        /// Without one, only LastSync changes, to the latest successful syncer run start, and
        /// StatementDocuments and TotalOutstanding keep their previous values.
        /// </summary>
        async Task UpdatePostRelatedDataAsync(HistoryViewModel viewModel, IList<WpPost> posts)
        {
            const DetailsMode detailsMode = DetailsMode.AgeingReportInternal;

            var post = posts.FirstOrDefault(a => a.Category == detailsMode);
            if (post == null)
            {
                var manuallySyncedTime = GetLastSyncTime(DateTime.MinValue);
                viewModel.LastSync = manuallySyncedTime;
            }
            else
            {
                // The rendered post content is the text the ageing service turns into statement
                // documents, and the total outstanding is computed from those items.
                var text = post.Content.Rendered;
                var statementItems = await _ageingReport.GetStatementDocumentsAsync(text);

                var totalOutstanding = _ageingReport.GetTotalOutstanding(statementItems);
                // LastSync becomes the later of the post's modification time and the latest
                // successful syncer run start.
                var manuallySyncedTime = GetLastSyncTime(post.ModifiedAt);

                viewModel.StatementDocuments = statementItems;
                viewModel.TotalOutstanding = totalOutstanding;
                viewModel.LastSync = manuallySyncedTime;
            }
        }
        /// <summary>
        /// Shows statement documents from the local database first, then replaces them with the API
        /// result. A null API result leaves the local values on screen. Both calls use UserToQuery,
        /// which Initialize sets only when a customer was passed in.
        /// </summary>
        async Task UpdateAgeingReportDataFromApiAsync(HistoryViewModel viewModel)
        {
            var localStatementDocuments = _ageingReport.GetStatementDocumentsFromLocalDatabase(viewModel.UserToQuery);
            SetViewModelAgeingReportPropertyFromOrdersApi(viewModel, localStatementDocuments);

            var apiStatementDocuments = await _ageingReport.FetchAndCacheStatementDocumentsFromApiAsync(
                viewModel.UserToQuery);
            if (apiStatementDocuments == null) // no need to reload from remote for BO and Rep
            {
                return;
            }
            SetViewModelAgeingReportPropertyFromOrdersApi(viewModel, apiStatementDocuments);
        }

        void SetViewModelAgeingReportPropertyFromOrdersApi(HistoryViewModel viewModel,
            IList<StatementDocument> statementItems)
        {
            // On this path LastSync comes from the ageing service's per-user record, not from
            // syncer runs, so GetLastSyncTime is not used.
            var manuallySyncedTime = _ageingReport.GetLastSyncTimeFromApi(viewModel.UserToQuery.Id);
            var outstanding = _ageingReport.GetTotalOutstanding(statementItems);
            viewModel.StatementDocuments = statementItems;
            viewModel.TotalOutstanding = outstanding;
            viewModel.LastSync = manuallySyncedTime;
        }

        /// <summary>
        /// Returns the later of postModifiedTime and the latest successful "Debtor Syncer" start.
        /// With no run found, MinValue stands in. Example: post at 10:00 and run at 09:30 gives
        /// 10:00; MinValue passed with no run gives MinValue. Equal times return the sync time,
        /// which is the same value.
        /// </summary>
        DateTime GetLastSyncTime(DateTime postModifiedTime)
        {
            var supplier = Session.Supplier;
            var syncerRun = _syncerRunRepository.GetLatestSuccessfulSyncerRunStartTime(supplier, "Debtor Syncer");
            var syncTime = syncerRun ?? DateTime.MinValue;
            return postModifiedTime > syncTime
                ? postModifiedTime
                : syncTime;
        }

        /// <summary>
        /// An order passes only if the base predicate, the search text, the BO/Rep visibility rule
        /// and the created-by filter all accept it. The checks run in that order and stop at the
        /// first rejection. IsRep is resolved from the IoC container on each call.
        /// </summary>
        public override bool FilterPredicate(WpOrder wpOrder, List<string> selectedDocumentStatuses,
            ObservableCollection<BaseFilter> filters, string searchText)
        {
            if (!base.FilterPredicate(wpOrder, selectedDocumentStatuses, filters, searchText)) return false;
            if (!SearchTextPredicate(wpOrder, searchText)) return false;

            var user = Session.CurrentUser;
            var createdByEmail = wpOrder.CreatedByEmail;

            if (!OrderIntegrity.IsVisibleToCurrentUserInBoRep(user, wpOrder, MvvmCross.Mvx.IoCProvider.Resolve<IAppConfigurationService>().IsRep)) return false;

            var createdByFilter = filters.OfType<ListMultipleSelectionFilter>()
                .FirstOrDefault(x => x.Name == AppResource.CreatedBy);
            // A missing created-by filter, or one with every option selected, lets any creator
            // pass. Otherwise the order's CreatedByEmail must exactly match a selected option
            // code, and CreateFilters sets those codes to representative emails.
            if (createdByFilter != null && !createdByFilter.IsAllSelected)
            {
                var selectedEmails = createdByFilter.SelectionOptions.Where(s => s.IsSelected).Select(x => x.Code).ToList();
                if (!selectedEmails.Contains(createdByEmail))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the created-by filter only when the selected document view declares a
        /// "representative_multi_select" filter. Its options are the representatives visible to the
        /// current user, with the full name as label and the email as code, sorted by name.
        /// </summary>
        protected override ObservableCollection<BaseFilter> CreateFilters(CloudDocumentViewItemViewModel selectedDoc, HistoryViewModel viewModel)
        {
            var filters = base.CreateFilters(selectedDoc, viewModel);
            if (selectedDoc.Filters.Select(x => x.DisplayType).Contains("representative_multi_select"))
            {
                var user = Session.CurrentUser;
                var allReps = viewModel.Representatives;
                var visibleReps = _userIntegrity.GetRepresentativesVisibleTo(user, allReps);
                var repsSelectionOptions = visibleReps.Select(i => 
                    new FilterOptionItemViewModel(i.GetFullName(), i.Email)).OrderBy(i => i.Name).ToList();

                filters.Add(new ListMultipleSelectionFilter(name: AppResource.CreatedBy,
                    isAvailable: true,
                    repsSelectionOptions,
                    sequenceNumber: 2));
                // Sorting by SequenceNumber moves the new filter (sequence 2) into place among the
                // base filters. A new collection is built, so the returned instance differs from
                // the one the base created.
                filters = new ObservableCollection<BaseFilter>(filters.OrderBy(x => x.SequenceNumber));
            }

            return filters;
        }

        /// <summary>
        /// Stock count events open their own flow, and task items do nothing. Every other item is
        /// handled as an order item and routed by its status slug.
        /// </summary>
        public override async Task SelectItemAsync(HistoryViewModel viewModel, HistoryItemViewModel item)
        {
            if (item is HistoryStockEventItemViewModel stockEventItemViewModel)
            {
                await SelectStockCountEventAsync(stockEventItemViewModel);
                return;
            }

            if (item is HistoryTaskItemViewModel)
            {
                // there is nothing to do
                return;
            }
            
            var historyOrderItemViewModel = item as HistoryOrderItemViewModel;
            var clickOrder = historyOrderItemViewModel.Order;

            var orderStatusSlug = clickOrder.StatusSlug;

            // The checks run in priority order: a payment or loan payment status opens payment
            // details; then "request-for-approval" opens line-item approval, but only for users
            // with the approve_prices permission. Users without it see such orders on the normal
            // detail page.
            var isPaymentOrderStatus = WpOrderStatuses.PaymentAndLoanPaymentStatusSlugs.Contains(orderStatusSlug);
            var doesOrderRequireApproval = orderStatusSlug == "request-for-approval";
            var doesUserHaveApprovePricesRole = Session.CurrentUser.Can("approve_prices");

            // navigate to payment detail if status has indicated this is a payment order
            if (isPaymentOrderStatus)
            {
                var parameters = new PaymentDetailsParameter(clickOrder);
                await Navigation.GoToPaymentDetailPageAsync(parameters);
            }
            else if (doesOrderRequireApproval && doesUserHaveApprovePricesRole)
            {
                await Navigation.Navigate<OrderLineItemsApprovalViewModel, OrderParameter>(new OrderParameter(clickOrder));
            }
            else
            {
                // when from inventory screen
                var isInventoryOrder = WpOrderStatuses.InventoryStatusSlugs.Contains(orderStatusSlug);
                // The detail page receives a flag telling whether the status is one of the
                // inventory slugs.
                await Navigation.GoToOrderDetailPageAsync(new OrderParameter(clickOrder, isInventoryOrder));
            }
        }

        /// <summary>
        /// Queries the local order repository rather than the server. Only filters the user has
        /// changed (IsTampered) count; an unchanged filter behaves as if missing, and null is
        /// passed for its values.
        /// </summary>
        public override IList<WpOrder> GetOrdersBasedOnFilters(Supplier supplier, int? userId, ObservableCollection<BaseFilter> filters, string searchText)
        {
            var statusFilter = filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name == "Status" && x.IsTampered);
            // With no changed status filter, statuses is null. A changed filter with nothing
            // selected gives every option code; otherwise the selected codes are used. Example:
            // options A, B, C with B selected gives [B]; with none selected it gives [A, B, C].
            var statuses = statusFilter == null || statusFilter.SelectionOptions.All(x => !x.IsSelected)
                ? statusFilter?.SelectionOptions.Select(x => x.Code).ToList()
                : statusFilter.SelectionOptions.Where(x => x.IsSelected).Select(x => x.Code).ToList();

            var dateRangeFilter = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range" && x.IsTampered);
            var fromDate = dateRangeFilter?.StartDate;
            var toDate = dateRangeFilter?.EndDate;

            var createdByFilter = filters.OfType<ListMultipleSelectionFilter>().FirstOrDefault(
                x => x.Name == AppResource.CreatedBy && x.IsTampered);
            // The selected option codes here are representative emails, and the value is null when
            // the created-by filter is missing or unchanged.
            var createdByEmails = createdByFilter?.SelectionOptions.Where(x => x.IsSelected).Select(x => x.Code).ToList();

            return OrderRepository.GetOrdersBasedOnFilter(supplier, userId, statuses, fromDate, toDate, createdByEmails, searchText);
        }

        /// <summary>
        /// Fetches from the server with the same customer-or-own split as the other fetch methods.
        /// Only the representative branch passes documentType. When asked, it then attaches trip
        /// data to the result.
        /// </summary>
        public override async Task<IList<WpOrder>> FetchOrdersBasedOnFilters(HistoryViewModel viewModel, Supplier supplier, 
            ObservableCollection<BaseFilter> filters, string searchText, string documentType, bool shouldFetchTrips)
        {
            var statusFilter = filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name == "Status" && x.IsTampered);
            // A missing or unchanged status filter gives null. If not every option is selected,
            // the selected codes are used. If all are selected, the codes of unselected options
            // are used. Example: options A and B with only B selected gives [B]; with both
            // selected it gives an empty list.
            var statuses = statusFilter is not { IsAllSelected: true }
                ? statusFilter?.SelectionOptions.Where(x => x.IsSelected).Select(x => x.Code).ToList()
                : statusFilter?.SelectionOptions.Where(x => !x.IsSelected).Select(x => x.Code).ToList();

            var dateRangeFilter = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range" && x.IsTampered);
            var fromDate = dateRangeFilter?.StartDate;
            var toDate = dateRangeFilter?.EndDate;

            var createdByFilter = filters.OfType<ListMultipleSelectionFilter>().FirstOrDefault(x => x.Name == AppResource.CreatedBy && x.IsTampered);
            var createdByEmails = createdByFilter?.SelectionOptions.Where(x => x.IsSelected).Select(x => x.Code).ToList();

            IList<WpOrder> result;
            if (viewModel.HasSelectedCustomer)
            {
                var customerId = viewModel.UserToQuery.Id;
                result = await OrderRepository.FetchAndCacheCustomerOrderBasedOnFiltersFromCachedApiV4Async(supplier, customerId, statuses, fromDate, toDate, searchText);
            }
            else
            {
                var representativeId = Session.CurrentUser.Id;
                result = await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(supplier, representativeId, statuses, fromDate, toDate, searchText, documentType);
            }

            // Trips are fetched for the current user with a limit of 30 and then written onto the
            // orders. This runs after the order fetch because the annotation needs the result
            // list.
            if (shouldFetchTrips)
            {
                var trips = await TripService.FetchAndCacheTripsAndDriversAsync(supplier, Session.CurrentUser.Id, limit: 30);
                TripAnnotationService.AnnotateOrdersWithTrip(supplier, result, trips);
            }
            
            return result;
        }

        /// <summary>
        /// Takes explicit statuses and dates instead of filter objects. orderId goes into the
        /// argument position that the public overload fills with searchText. The representative
        /// branch passes no document type.
        /// </summary>
        protected override async Task<IList<WpOrder>> FetchOrdersBasedOnFilters(HistoryViewModel viewModel, 
            Supplier supplier, IList<string> statuses, DateTime? startDate, DateTime? endDate, string orderId)
        {
            if (viewModel.HasSelectedCustomer)
            {
                var customerId = viewModel.UserToQuery.Id;
                return await OrderRepository.FetchAndCacheCustomerOrderBasedOnFiltersFromCachedApiV4Async(supplier, customerId, statuses, startDate, endDate, orderId);
            }
            else
            {
                var representativeId = Session.CurrentUser.Id;
                return await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(supplier, representativeId, statuses, startDate, endDate, orderId);
            }
        }
    }
}
