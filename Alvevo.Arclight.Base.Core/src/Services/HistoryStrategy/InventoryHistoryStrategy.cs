/*
 * Supplies the inventory behaviour of the history screen. Initialize prepares the view model with
 * the stock document groups and the filters. ToItemViewModel turns each fetched record into a list
 * row: orders become order rows with a status colour, two annotations and a representative name,
 * and every other record becomes a stock count event row. The fetch methods pass the supplier and
 * statuses to the order repository, keyed on the current session user, except document-number
 * lookups while a customer is selected, which use the view model's queried user. SelectItemAsync
 * opens a page based on the row type and the active group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Services.HistoryStrategy
{
    /// <summary>
    /// Shared history logic comes from BaseHistoryStrategy; this class overrides only the
    /// inventory-specific steps.
    /// </summary>
    public class InventoryHistoryStrategy : BaseHistoryStrategy
    {
        /// <summary>
        /// Some methods use these private copies and others use the base properties OrderRepository
        /// and Session; both are set from the same constructor arguments.
        /// </summary>
        private readonly IOrderRepository _orderRepository;
        private readonly ISessionService _session;

        public InventoryHistoryStrategy(
            ICheckoutAddonService checkoutAddonService,
            IMvxNavigationService navigation,
            IOrderRepository orderRepository,
            IOrderIntegrityService orderIntegrity,
            ISettingsService settings,
            ISessionService session,
            IUserRepository userRepository,
            IFilterService filterService,
            ITripService tripService,
            ITripAnnotationService tripAnnotationService)
            : base(
                checkoutAddonService,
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
            _session = session;
        }

        public override void Initialize(HistoryViewModel viewModel)
        {
            // Inventory history opens with no customer selected, so
            // FetchOrderBasedOnDocumentNumber takes the session-user branch until this flag
            // changes.
            viewModel.HasSelectedCustomer = false;
            viewModel.TitleProxy = AppResource.History;
            
            InitializeDocumentGroups(viewModel);
            InitializeFilters(viewModel);
        }

        public override HistoryItemViewModel ToItemViewModel(
            IHistoryData historyDataItem,
            CloudDocumentViewItemViewModel selectedDocument,
            IList<WpUser> representatives,
            string currencySymbol,
            bool hasSelectedCustomer,
            ObservableCollection<BaseFilter> filters)
        {
            // Only WpOrder records get the order row; every other record falls through to the
            // stock event row below.
            if (historyDataItem is WpOrder wpOrder)
            {
                var annotations = selectedDocument.Annotations;
                var statuses = selectedDocument.Statuses;
                var status = wpOrder.StatusSlug;
                var statusColor = OrderIntegrity.GetStatusColor(statuses, status);
                // Indices 0 and 1 pick the first and second annotation slots of the selected
                // document, each giving a label and a colour.
                var (firstLabel, firstColor) = GenerateAnnotation(0, annotations, wpOrder);
                var (secondLabel, secondColor) = GenerateAnnotation(1, annotations, wpOrder);
                var representativeName = OrderIntegrity.GetRepresentativeNameFromOrder(wpOrder, representatives);
                // Rows are marked as history exactly when no customer is selected, e.g.
                // hasSelectedCustomer false gives isHistory true.
                var isHistory = !hasSelectedCustomer;
                var isBulkStatusChange = IsBulkStatusChange;

                return new HistoryOrderItemViewModel(
                    wpOrder,
                    representativeName,
                    statusColor,
                    firstLabel,
                    secondLabel,
                    firstColor,
                    secondColor,
                    isHistory,
                    currencySymbol,
                    isBulkStatusChange);
            }

            // The as cast gives null for any record that is not a WpStockCountEvent, and that null
            // is passed to the constructor.
            return new HistoryStockEventItemViewModel(historyDataItem as WpStockCountEvent);
        }

        /// <summary>
        /// These three names, in this order, are the inventory document groups the base class
        /// builds from.
        /// </summary>
        protected override List<string> GetDocumentGroupConfigList()
        {
            return new List<string>
            {
                "Stock Out",
                "Stock In",
                "Stock Count"
            };
        }

        public override async Task<IList<WpOrder>> FetchAndCacheAsync(HistoryViewModel viewModel, Supplier supplier, DateTime fetchMoreOldestDate, IList<string> statuses, int limitQty)
        {
            var userId = _session.CurrentUser.Id;
            // The oldest loaded date and limitQty are passed through so that each call fetches the
            // next batch of the current user's orders.
            return await _orderRepository.FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(supplier, fetchMoreOldestDate, userId, statuses, limitQty);
        }

        public override async Task<IList<WpOrder>> FetchOrderBasedOnOrderId(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string orderId)
        {
            int userId = _session.CurrentUser.Id;
            return await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(supplier, userId, statuses, orderId);
        }

        public override async Task<IList<WpOrder>> FetchOrderBasedOnDocumentNumber(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string documentNumber)
        {
            IList<WpOrder> orders;
            // With a customer selected, the lookup runs against that customer's orders. Otherwise
            // it runs against the orders of the signed-in representative.
            if (viewModel.HasSelectedCustomer)
            {
                int userId = viewModel.UserToQuery.Id;
                orders = await OrderRepository.FetchAndCacheCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(supplier, userId, statuses, documentNumber);
            }
            else
            {
                int userId = Session.CurrentUser.Id;
                orders = await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(supplier, userId, statuses, documentNumber);
            }
            return orders;
        }

        public override async Task SelectItemAsync(HistoryViewModel viewModel, HistoryItemViewModel item)
        {
            // Stock events are handed to the base handler, and the early return ensures the cast
            // below only sees order rows.
            if (item is HistoryStockEventItemViewModel stockItem)
            {
                await SelectStockCountEventAsync(stockItem);
                return;
            }

            // The direct cast throws InvalidCastException if the item is neither a stock event row
            // nor an order row.
            var orderParameter = new OrderParameter(((HistoryOrderItemViewModel)item).Order, true, false);

            // The comparison uses the localized AppResource.StockCount name. Every other group
            // opens the inventory order detail page, and the Stock Count group opens the general
            // order detail page with true as its extra argument.
            if (viewModel.SelectedDocumentViewGroup.Name != AppResource.StockCount)
            {
                await Navigation.OpenInventoryOrderDetailPageAsync(orderParameter);
            }
            else
            {
                await Navigation.GoToOrderDetailPageAsync(orderParameter, true);
            }
        }

        public override bool FilterPredicate(WpOrder wpOrder, List<string> selectedDocumentStatuses, ObservableCollection<BaseFilter> filters, string searchText)
        {
            // An order is kept only if it passes the base status and filter checks first and then
            // the search-text check, which is called with true.
            if (!base.FilterPredicate(wpOrder, selectedDocumentStatuses, filters, searchText))
            {
                return false;
            }

            if (!SearchTextPredicate(wpOrder, searchText, true))
            {
                return false;
            }

            return true;
        }

        protected override async Task<IList<WpOrder>> FetchOrdersBasedOnFilters(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, DateTime? startDate, DateTime? endDate, string orderId)
        {
            var userId = Session.CurrentUser.Id;
            // The start and end dates may be null, and the final argument is always null here.
            return await OrderRepository.FetchAndCacheRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(supplier, userId, statuses, startDate, endDate, orderId, null);
        }
    }
}
