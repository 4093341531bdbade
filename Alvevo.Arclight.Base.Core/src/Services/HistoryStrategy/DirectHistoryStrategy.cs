/*
 * Provides order-history behaviour for the signed-in user's own orders. Initialize aims the view
 * model at the current user, clears customer selection, sets the title and builds the document
 * groups and filters. The fetch methods then pull orders from the repository by date page, order
 * id, document number or filter values, and fulfillers also get fulfilled orders. Local queries
 * read cached orders using the same fulfiller flag. Selecting an item opens a redemption popup,
 * payment details or order details. Filtering adds name and phone matching on top of the base
 * predicate.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross.Navigation;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.Services.HistoryStrategy
{
    public class DirectHistoryStrategy : BaseHistoryStrategy
    {
        /// <summary>
        /// These fields hold the same services passed to the base constructor; some methods use
        /// them while others use the OrderRepository and Session members instead.
        /// </summary>
        protected readonly IOrderRepository _orderRepository;
        protected readonly ISettingsService _settings;
        protected readonly ISessionService _session;

        public DirectHistoryStrategy(ICheckoutAddonService checkoutAddonService,
                            IMvxNavigationService navigation,
                            IOrderRepository orderRepository,
                            IOrderIntegrityService orderIntegrity,
                            ISettingsService settings,
                            ISessionService session,
                            IUserRepository userRepository,
                            IFilterService filterService,
                            ITripService tripService,
                            ITripAnnotationService tripAnnotationService)
            : base(checkoutAddonService,
                   navigation,
                   session,
                   settings,
                   orderIntegrity,
                   orderRepository,
                   userRepository,
                   filterService,
                   tripService,
                   tripAnnotationService)
        {
            _orderRepository = orderRepository;
            _settings = settings;
            _session = session;
        }

        public override void Initialize(HistoryViewModel viewModel)
        {
            // Later fetches query by UserToQuery.Id, so history starts scoped to the signed-in
            // user.
            viewModel.UserToQuery = _session.CurrentUser;
            // With this false, FetchOrderBasedOnDocumentNumber takes the representative branch
            // until a customer is selected.
            viewModel.HasSelectedCustomer = false;

            viewModel.TitleProxy = AppResource.History;

            InitializeDocumentGroups(viewModel);
            InitializeFilters(viewModel);
        }
        
        protected override List<string> GetDocumentGroupConfigList()
        {
            // The null-conditional makes a missing ShowDeliveryPickupOrders setting count as
            // false, so only an explicit true splits history into two groups.
            var showDeliveryPickup = _settings.CloudSettings.Ordering.ShowDeliveryPickupOrders?.Direct == true;

            if (showDeliveryPickup)
                return new List<string> { "Self Pickup", "Delivery" };
            return new List<string> { "Documents" };
        }
        
        public async override Task<IList<WpOrder>> FetchAndCacheAsync(HistoryViewModel viewModel, Supplier supplier, DateTime fetchMoreOldestDate, IList<string> statuses,
            int limitQty)
        {
            var currentUser = viewModel.UserToQuery;
            var userId = currentUser.Id;

            // This returns one page of the user's orders older than fetchMoreOldestDate, capped at
            // limitQty.
            var orders = await _orderRepository.FetchAndCacheCustomerOrdersBeforeDateFromCachedApiV4Async(supplier, fetchMoreOldestDate, userId, statuses, limitQty);
                
            // Fulfilled orders are fetched without a date or limit, so the merged list can exceed
            // limitQty. Concat puts them first and DistinctBy keeps the first item per Id, so the
            // fulfilled copy wins. For example, fulfilled {5,7} and page {7,9} give 5,7,9, with 7
            // taken from the fulfilled list.
            if (currentUser.Can("fulfill_orders"))
            {
                var fulfilledOrders = await _orderRepository.FetchAndCacheFulfilledOrdersAsync(supplier, userId);
                return fulfilledOrders.Concat(orders).DistinctBy(x => x.Id).ToList();
            }
            
            return orders;
        }

        public override async Task<IList<WpOrder>> FetchOrderBasedOnOrderId(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string orderId)
        {
            var customerId = viewModel.UserToQuery.Id;
            // The lookup is scoped to UserToQuery, so it finds the order only among that
            // customer's orders.
            return await OrderRepository.FetchAndCacheCustomerOrderBasedOnOrderIdFromCachedApiV4Async(supplier, customerId, statuses, orderId);
        }
        
        public override async Task<IList<WpOrder>> FetchOrderBasedOnDocumentNumber(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string documentNumber)
        {
            // With a selected customer, the search covers that customer's orders. Otherwise it
            // covers representative orders of the signed-in user from Session, not UserToQuery.
            return viewModel.HasSelectedCustomer
                ? await OrderRepository.FetchAndCacheCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(supplier, viewModel.UserToQuery.Id, statuses, documentNumber)
                : await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(supplier, Session.CurrentUser.Id, statuses, documentNumber);
        }

        public override IList<WpOrder> GetOrdersBasedOnDayOffset(int loadMoreDayOffset, int? userId, Supplier supplier, List<string> statuses, string searchText)
        {
            // The fulfiller flag comes from the signed-in user even when userId names someone
            // else.
            var isFulfiller = _session.CurrentUser.Can("fulfill_orders");
            return _orderRepository.GetOrdersForToday(supplier, loadMoreDayOffset, userId, statuses, searchText, isFulfiller);
        }

        public async override Task SelectItemAsync(HistoryViewModel viewModel, HistoryItemViewModel item)
        {
	        // The item must be a HistoryOrderItemViewModel; any other type makes the as-cast null,
	        // and reading Order then throws.
	        var order = (item as HistoryOrderItemViewModel).Order;

	        var coupon = order.RedeemedCoupon;
	        
	        // Orders carrying a redeemed coupon show the redemption popup and return without any
	        // navigation.
	        if (coupon != null)
            {
	            await viewModel.ShowRedemptionPopupAsync(coupon);
                return;
            }
	        
            var status = order.StatusSlug;
            
            // Payment and loan payment statuses open payment details; every other status opens
            // order details.
            if (WpOrderStatuses.PaymentAndLoanPaymentStatusSlugs.Contains(status))
            {
                var paymentParameter = new PaymentDetailsParameter(order);
                await Navigation.GoToPaymentDetailPageAsync(paymentParameter);
            }
            else
            {
                // An order can be edited in the detail page only when its status is one of the
                // inventory statuses.
                var isEditable = WpOrderStatuses.InventoryStatusSlugs.Contains(status);

                var orderParameter = new OrderParameter(order, isEditable, true);
                await Navigation.GoToOrderDetailPageAsync(orderParameter, true, false);
            }
        }

        public override bool FilterPredicate(WpOrder wpOrder, List<string> selectedDocumentStatuses, ObservableCollection<BaseFilter> filters, string searchText)
        {
            // The base checks run first; search text is then matched with includeCompany forced to
            // false, whatever the caller wants.
            if (!base.FilterPredicate(wpOrder, selectedDocumentStatuses, filters, searchText))
                return false;

            if (!SearchTextPredicate(wpOrder, searchText, false))
                return false;

            return true;
        }

        public override bool SearchTextPredicate(WpOrder wpOrder, string searchText, bool includeCompany = false)
        {
	        try
	        {
                // Null or padded input is normalised, so "  " becomes empty and defers to the base
                // predicate.
                searchText = (searchText ?? "").Trim();

                if (string.IsNullOrEmpty(searchText))
                    return base.SearchTextPredicate(wpOrder, searchText, includeCompany);
            
                if (wpOrder == null)
                    return base.SearchTextPredicate(wpOrder, searchText, includeCompany);
            
                var coupon = wpOrder.RedeemedCoupon;
            
                // Coupon orders are matched only on the coupon account's name and phone, and never
                // fall through to the base predicate.
                if (coupon != null)
                    return SearchTextViaCoupon(coupon, searchText);

                var wpUser = wpOrder.User;
            
                // Without a user there is no name or phone to compare, so the decision is left to
                // the base predicate.
                if (wpUser == null)
                    return base.SearchTextPredicate(wpOrder, searchText, includeCompany);
            
                var currentUserDisplayName = (wpUser.GetFullName() ?? "").Trim();
            
                // Name and phone are checked case-insensitively, so "ann" matches "Ann Lee". A
                // miss on both still lets the base predicate decide.
                if (!string.IsNullOrEmpty(currentUserDisplayName))
                    if (currentUserDisplayName.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                        return true;

                var phone = (wpUser.Phone ?? "").Trim();
            
                if (!string.IsNullOrEmpty(phone))
                    if (phone.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                        return true;
            
                return base.SearchTextPredicate(wpOrder, searchText, includeCompany);
            }
            catch (Exception ex)
	        {
		        // Any exception is logged and the order is treated as not matching rather than
		        // breaking the filter pass.
		        PrintingService.PrintDebugInfo(ex);
		        return false;
	        }
        }

        private static bool SearchTextViaCoupon(ConsumerRedeemedCouponItem coupon, string searchText)
        {
	        searchText = (searchText ?? "").Trim();

	        var consumer = coupon.Account;

	        // A coupon without an account cannot match any text.
	        if (consumer == null)
		        return false;

	        var consumerDisplayName = (consumer.GetFullName() ?? "").Trim();

	        if (consumerDisplayName.Contains(searchText, StringComparison.OrdinalIgnoreCase))
		        return true;
	        
	        // Unlike the display name, the phone is not trimmed before comparison.
	        var userPhone = consumer.UserPhone ?? "";
	        return userPhone.Contains(searchText, StringComparison.OrdinalIgnoreCase);
        }

        public override IList<WpOrder> GetOrdersBasedOnFilters(Supplier supplier, int? userId, ObservableCollection<BaseFilter> filters, string searchText)
        {
            // The Status filter applies only if the user has changed it (IsTampered); otherwise
            // statuses stay null. A changed filter with nothing selected means every option. For
            // example, options A,B,C with none selected give [A,B,C], while only B selected gives
            // [B].
            var multiSelectionFilter = filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name == "Status" && x.IsTampered);

            List<string> selectedStatuses = multiSelectionFilter == null ? null :
                multiSelectionFilter.SelectionOptions.All(x => !x.IsSelected)
                    ? multiSelectionFilter.SelectionOptions.Select(x => x.Code).ToList()
                    : multiSelectionFilter.SelectionOptions.Where(x => x.IsSelected).Select(x => x.Code).ToList();

            // An unchanged or absent date range leaves both bounds null.
            var dateRangeFilter = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range" && x.IsTampered);
            
            var filterStartDate = dateRangeFilter?.StartDate;
            var filterEndDate = dateRangeFilter?.EndDate;

            // As in GetOrdersBasedOnDayOffset, fulfiller status is taken from the signed-in user,
            // not from userId.
            var isFulfiller = _session.CurrentUser.Can("fulfill_orders");

            return OrderRepository.GetOrdersBasedOnFilter(supplier, userId, selectedStatuses, filterStartDate, filterEndDate, null, searchText, isFulfiller, null);
        }

        protected override async Task<IList<WpOrder>> FetchOrdersBasedOnFilters(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, DateTime? startDate, DateTime? endDate, string orderId)
        {
            // Filter fetches are scoped to UserToQuery, which Initialize sets to the signed-in
            // user.
            var customerId = viewModel.UserToQuery.Id;
            return await OrderRepository.FetchAndCacheCustomerOrderBasedOnFiltersFromCachedApiV4Async(supplier, customerId, statuses, startDate, endDate, orderId);
        }
    }
}
