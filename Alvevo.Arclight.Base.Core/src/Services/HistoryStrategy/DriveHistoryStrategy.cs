/*
 * Sets up the order history screen either for one chosen customer or for all customers, and routes
 * each fetch to a customer-scoped or representative-scoped repository call. Initialize writes
 * HasSelectedCustomer and UserToQuery on the view model, and every fetch method reads them, so
 * Initialize has to run before any fetch. In the all-customers case the current session user's Id
 * is sent instead. FilterPredicate narrows orders by search text and creator email.
 * SelectItemAsync picks a destination page from the order's status slug.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using SkiaSharp;

namespace Alvevo.Arclight.Base.Core.Services.HistoryStrategy
{
	/// <summary>
	/// History strategy that adds customer or representative scoping, creator-email filtering and
	/// status-based navigation to BaseHistoryStrategy.
	/// </summary>
	public class DriveHistoryStrategy : BaseHistoryStrategy
	{
		/// <summary>
		/// Used only to refresh product trade agreements in the background, from Initialize and
		/// AdditionalLoadAsync.
		/// </summary>
		private readonly IPersonalizedCatalogRepository _personalizedCatalog;

		public DriveHistoryStrategy(
			ICheckoutAddonService checkoutAddonService,
			IMvxNavigationService navigation,
			IPersonalizedCatalogRepository personalizedCatalogRepository,
			IOrderRepository orderRepository,
			IOrderIntegrityService orderIntegrity,
			ISettingsService settings,
			ISessionService session,
			IUserRepository userRepository,
			IFilterService filterService,
			ITripService tripService,
			ITripAnnotationService tripAnnotationService
		) : base(
			checkoutAddonService,
			navigation,
			session,
			settings,
			orderIntegrity,
			orderRepository,
			userRepository,
			filterService,
			tripService,
			tripAnnotationService
		)
		{
			_personalizedCatalog = personalizedCatalogRepository;
		}

		/// <summary>
		/// Chooses the mode from the initial parameter's User, then builds document groups and
		/// filters.
		/// </summary>
		public override void Initialize(HistoryViewModel viewModel)
		{
			// A null InitialParameter or a null User both lead to the all-customers branch.
			var userToQuery = viewModel.InitialParameter?.User;
			viewModel.UserToQuery = userToQuery;
			if (userToQuery is null)
			{
				viewModel.HasSelectedCustomer = false;
				viewModel.SelectedCustomer = SelectedUserItemViewModel.FromWpUser(viewModel, null);
				viewModel.TitleProxy = AppResource.AllCustomerHistory;
			}
			else
			{
				var user = userToQuery;
				var selectedUser = viewModel.SelectedCustomer = SelectedUserItemViewModel.FromWpUser(
					viewModel,
					user
				);
				viewModel.IsProductCentricViewAvailable = true;
				viewModel.HasSelectedCustomer = true;
				viewModel.SelectedCustomer = selectedUser;
				viewModel.TitleProxy = selectedUser.CompanyName;
				// Selecting another user is turned off only when the queried user is already the
				// session's selected customer; with no selected customer in the session, the
				// comparison is against null and gives true.
				viewModel.AbleToSelectUser = user.Id != Session.SelectedCustomer?.Id;

				// Runs through RunInBackground so Initialize does not wait for the trade-agreement
				// download.
				viewModel.RunInBackground(async () =>
				{
					await _personalizedCatalog.FetchAndCacheProductTradeAgreementsAsync(
						Session.Supplier, false, false);
				});
			}
			InitializeDocumentGroups(viewModel);
			InitializeFilters(viewModel);
		}

		/// <summary>
		/// Starts the trade-agreement fetch and discards the task, so the returned task completes
		/// without waiting for it.
		/// </summary>
		public override Task AdditionalLoadAsync(HistoryViewModel viewModel)
		{
			_ = _personalizedCatalog.FetchAndCacheProductTradeAgreementsAsync(
				Session.Supplier, false, false);

			return Task.CompletedTask;
		}

		protected override List<string> GetDocumentGroupConfigList()
		{
			// The property pattern matches only when ShowDeliveryPickupOrders is non-null and Rep
			// is true; a null settings object falls back to the default group configs. ToList
			// gives a fresh list on each call.
			return Settings.CloudSettings.Ordering.ShowDeliveryPickupOrders is { Rep: true }
				? ConstantValues.PickupDeliveryDocumentGroupConfigs.ToList()
				: ConstantValues.DocumentGroupConfigs.ToList();
		}

		/// <summary>
		/// Loads the next page of older orders, before fetchMoreOldestDate and capped at limitQty,
		/// for either the queried customer or the current representative.
		/// </summary>
		public override async Task<IList<WpOrder>> FetchAndCacheAsync(
			HistoryViewModel viewModel,
			Supplier supplier,
			DateTime fetchMoreOldestDate,
			IList<string> statuses,
			int limitQty)
		{
			IList<WpOrder> wpOrders;
			if (viewModel.HasSelectedCustomer)
			{
				// UserToQuery is non-null here, because Initialize sets HasSelectedCustomer to
				// true only after it finds a user.
				var userId = viewModel.UserToQuery.Id;
				wpOrders = await OrderRepository.FetchAndCacheCustomerOrdersBeforeDateFromCachedApiV4Async(
					supplier,
					fetchMoreOldestDate,
					userId,
					statuses,
					limitQty);
			}
			else
			{
				var repUserId = Session.CurrentUser.Id;
				wpOrders = await OrderRepository.FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(
					supplier,
					fetchMoreOldestDate,
					repUserId,
					statuses,
					limitQty);
			}

			return wpOrders;
		}

		/// <summary>
		/// Same customer-or-representative split as FetchAndCacheAsync, but looks orders up by
		/// order id.
		/// </summary>
		public override async Task<IList<WpOrder>> FetchOrderBasedOnOrderId(
			HistoryViewModel viewModel,
			Supplier supplier,
			IList<string> statuses,
			string orderId)
		{
			IList<WpOrder> wpOrders;
			if (viewModel.HasSelectedCustomer)
			{
				var userId = viewModel.UserToQuery.Id;
				wpOrders = await OrderRepository.FetchAndCacheCustomerOrderBasedOnOrderIdFromCachedApiV4Async(
					supplier, userId, statuses, orderId);
			}
			else
			{
				var repUserId = Session.CurrentUser.Id;
				wpOrders = await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(
					supplier, repUserId, statuses, orderId);
			}

			return wpOrders;
		}

		/// <summary>
		/// Same split again, this time looking orders up by document number.
		/// </summary>
		public override async Task<IList<WpOrder>> FetchOrderBasedOnDocumentNumber(
			HistoryViewModel viewModel,
			Supplier supplier,
			IList<string> statuses,
			string documentNumber)
		{
			IList<WpOrder> wpOrders;
			if (viewModel.HasSelectedCustomer)
			{
				var userId = viewModel.UserToQuery.Id;
				wpOrders =
					await OrderRepository.FetchAndCacheCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(supplier,
						userId,
						statuses, documentNumber);
			}
			else
			{
				var repUserId = Session.CurrentUser.Id;
				wpOrders = await OrderRepository
					.FetchAndCacheRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(supplier,
						repUserId,
						statuses, documentNumber);
			}

			return wpOrders;
		}

		/// <summary>
		/// The checks run cheapest-first, and the first failing check rejects the order: base
		/// rules, then search text, then creator email, then the CreatedBy filter.
		/// </summary>
		public override bool FilterPredicate(
			WpOrder wpOrder,
			List<string> selectedDocumentStatuses,
			ObservableCollection<BaseFilter> filters,
			string searchText
		)
		{
			if (!base.FilterPredicate(wpOrder, selectedDocumentStatuses, filters, searchText))

				return false;

			if (!SearchTextPredicate(wpOrder, searchText))
				return false;

			var user = Session.CurrentUser;
			var createdByEmail = wpOrder.CreatedByEmail;
			// Orders with a null or empty CreatedByEmail are always rejected, even when the
			// integrity service would accept them.
			if (!OrderIntegrity.ShouldFilterBasedOnCreatedByEmailPredicate(user, createdByEmail)
			    || string.IsNullOrEmpty(createdByEmail))
				return false;

			// The filter is found by its localized display name, so it is found only if that name
			// matches AppResource.CreatedBy.
			var createdByFilter = filters.OfType<ListMultipleSelectionFilter>()
				.FirstOrDefault(x => x.Name == AppResource.CreatedBy);

			if (createdByFilter is not null)
			{
				// When every option is selected the check is skipped. For example, with option
				// codes A selected and B not, an order created by B is rejected.
				if (!createdByFilter.IsAllSelected)
				{
					var createdByCodes = createdByFilter.SelectionOptions.Where(s => s.IsSelected).Select(x => x.Code);
					if (!createdByCodes.Contains(createdByEmail))
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Stock-count events take their own path; every other item is treated as an order.
		/// </summary>
		public override async Task SelectItemAsync(HistoryViewModel viewModel, HistoryItemViewModel item)
		{
			if (item is HistoryStockEventItemViewModel stockEvent)
			{
				await SelectStockCountEventAsync(stockEvent);
				return;
			}

			// A non-stock item that is not a HistoryOrderItemViewModel makes this cast throw
			// InvalidCastException.
			var wpOrder = ((HistoryOrderItemViewModel) item).Order;

			var status = wpOrder.StatusSlug;
			var isCustomerPaymentRequestForApprovalThenPayment = WpOrderStatuses.PaymentAndLoanPaymentStatusSlugs.Contains(status);
			var isVariationApproval = status == "request-for-approval";
			var canApprovePrices = Session.CurrentUser.Can("approve_prices");

			// Payment statuses are checked first, so they win over the approval branch.
			if (isCustomerPaymentRequestForApprovalThenPayment)
			{
				var paymentParameter = new PaymentDetailsParameter(wpOrder);
				await Navigation.GoToPaymentDetailPageAsync(paymentParameter);
			}
			else if (isVariationApproval && canApprovePrices)
			{
				await Navigation.Navigate<OrderLineItemsApprovalViewModel, OrderParameter>(
					new OrderParameter(wpOrder));
			}
			else
			{
				// Inventory statuses tell the detail page that it was opened from inventory
				// history.
				var fromInventoryHistory = WpOrderStatuses.InventoryStatusSlugs.Contains(status);
				var orderParameters = new OrderParameter(wpOrder, fromInventoryHistory);
				await Navigation.GoToOrderDetailPageAsync(orderParameters);
			}
		}

		/// <summary>
		/// Queries orders already cached locally instead of calling the API, limited by the current
		/// user's email as the only billing code.
		/// </summary>
		public override IList<WpOrder> GetOrdersBasedOnFilters(
			Supplier supplier,
			int? userId,
			ObservableCollection<BaseFilter> filters,
			string searchText)
		{
			// A filter counts only if IsTampered is set; an untouched filter leaves statuses or
			// dates null, which are passed on as null.
			var statusFilter =
				filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name == "Status" && x.IsTampered);

			var selectedStatuses = statusFilter?.SelectionOptions.Where(x => x.IsSelected).Select(x => x.Code).ToList();

			var dateFilter = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range" && x.IsTampered);

			var startDate = dateFilter?.StartDate;
			var endDate = dateFilter?.EndDate;
			var billingCodes = new List<string> { Session.CurrentUser.Email };
			return OrderRepository.GetOrdersBasedOnFilter(
				supplier,
				userId,
				selectedStatuses,
				startDate,
				endDate,
				billingCodes,
				searchText);
		}

		/// <summary>
		/// Remote counterpart of GetOrdersBasedOnFilters: it reads the filters the same way but
		/// sends them to the customer or representative API call.
		/// </summary>
		public override async Task<IList<WpOrder>> FetchOrdersBasedOnFilters(
			HistoryViewModel viewModel,
			Supplier supplier,
			ObservableCollection<BaseFilter> filters,
			string searchText,
			string documentType,
			bool shouldFetchTrips
		)
		{
			//compute statuses
			//select code
			var statusFilter =
				filters.OfType<MultiSelectionFilter>().FirstOrDefault(x => x.Name == "Status" && x.IsTampered);

			var selectedStatuses = statusFilter?.SelectionOptions.Where(x => x.IsSelected).Select(x => x.Code).ToList();

			//compute dates
			var dateFilter = filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range" && x.IsTampered);

			var startDate = dateFilter?.StartDate;
			var endDate = dateFilter?.EndDate;

			IList<WpOrder> wpOrders;
			if (viewModel.HasSelectedCustomer)
			{
				var userId = viewModel.UserToQuery.Id;
				wpOrders =
					await OrderRepository.FetchAndCacheCustomerOrderBasedOnFiltersFromCachedApiV4Async(supplier, userId,
						selectedStatuses, startDate, endDate, searchText);
			}
			else
			{
				var repUserId = Session.CurrentUser.Id;
				wpOrders = await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(
					supplier, repUserId,
					selectedStatuses, startDate, endDate, searchText);
			}

			// Without trips, the orders are returned with no annotation.
			if (shouldFetchTrips is false)
				return wpOrders;

			// Trips are fetched for the current user up to the history-page limit, then matched
			// against the same order list that is returned.
			var trips = await TripService.FetchAndCacheTripsAndDriversAsync(supplier, Session.CurrentUser.Id, LvTrip.TripFetchingLimitForHistoryPage);
			TripAnnotationService.AnnotateOrdersWithTrip(supplier, wpOrders, trips);

			return wpOrders;
		}

		/// <summary>
		/// Overload for callers that already have statuses and dates; orderId goes into the same
		/// argument slot that the public overload fills with searchText.
		/// </summary>
		protected override async Task<IList<WpOrder>> FetchOrdersBasedOnFilters(
			HistoryViewModel viewModel,
			Supplier supplier,
			IList<string> statuses,
			DateTime? startDate,
			DateTime? endDate,
			string orderId)
		{
			if (viewModel.HasSelectedCustomer)
			{
				var userId = viewModel.UserToQuery.Id;
				return await OrderRepository.FetchAndCacheCustomerOrderBasedOnFiltersFromCachedApiV4Async(
					supplier, userId, statuses, startDate, endDate, orderId);
			}

			var repUserId = Session.CurrentUser.Id;
			return await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(
				supplier, repUserId, statuses, startDate, endDate, orderId);
		}
	}
}
