/*
 * Declares the strategy behind a history screen, whose view model is passed into most calls. The
 * asynchronous Fetch methods retrieve orders by date window, order id, document number or filters,
 * and the fetch-by-date method also caches what it retrieves. The synchronous Get methods query
 * orders by filters, by day offset or by an initial count threshold. The remaining members are
 * predicates for orders, stock counts and tasks, a converter from history data to row view models,
 * and selection handling.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core.Services.HistoryStrategy
{
    public interface IHistoryStrategy
    {
        void Initialize(HistoryViewModel viewModel);

        IList<WpUser> GetRepresentatives();

        /// <summary>
        /// Orders are fetched from fetchMoreOldestDate for the given statuses, and limitQty caps
        /// how many are requested.
        /// </summary>
        Task<IList<WpOrder>> FetchAndCacheAsync(
            HistoryViewModel viewModel,
            Supplier supplier,
            DateTime fetchMoreOldestDate,
            IList<string> statuses,
            int limitQty);

        Task<IList<WpOrder>> FetchOrderBasedOnOrderId(HistoryViewModel viewModel, Supplier supplier, IList<string> statuses, string orderId);

        Task<IList<WpOrder>> FetchOrderBasedOnDocumentNumber(
            HistoryViewModel viewModel,
            Supplier supplier,
            IList<string> statuses,
            string documentNumber);

        Task<IList<WpOrder>> FetchOrdersBasedOnFilters(
            HistoryViewModel viewModel,
            Supplier supplier,
            ObservableCollection<BaseFilter> filters,
            string searchText,
            string documentType,
            bool shouldFetchTrips);

        /// <summary>
        /// Unlike the Fetch methods, this takes an optional user id and returns its result
        /// synchronously.
        /// </summary>
        IList<WpOrder> GetOrdersBasedOnFilters(Supplier supplier, int? userId, ObservableCollection<BaseFilter> filters, string searchText);

        IList<WpOrder> GetOrdersBasedOnDayOffset(
            int loadMoreDayOffset,
            int? userId,
            Supplier supplier,
            List<string> statuses,
            string searchText);

        /// <summary>
        /// Returns an int paired with the orders. The inputs include a day offset, a threshold on
        /// consecutive loads and a threshold on how many orders the UI should hold.
        /// </summary>
        Tuple<int, IList<WpOrder>> GetOrdersMore(
            int loadMoreDayOffset,
            int loadMoreConsecutiveLoadsThreshold,
            int orderCountThresholdForUI,
            int? userId,
            Supplier supplier,
            List<string> statuses,
            string searchText);

        IList<WpOrder> GetOrdersInitial(
            int orderCountThresholdForInitialLoad,
            int? userId,
            Supplier supplier,
            List<string> statuses,
            string searchText);

        /// <summary>
        /// Orders are checked against statuses, filters and search text in one call.
        /// </summary>
        bool FilterPredicate(WpOrder wpOrder, List<string> statuses, ObservableCollection<BaseFilter> filters, string searchText);

        /// <summary>
        /// Stock-count events take only search text, with no statuses or filters.
        /// </summary>
        bool FilterStockCountPredicate(Models.WordPress.StockCount.WpStockCountEvent wpStockCountEvent, string searchText);

        bool FilterActivityPredicate(Models.WordPress.Tasks.WpTask wpTask, string searchText);

        /// <summary>
        /// Builds a row view model from any IHistoryData item. The selected document,
        /// representatives, currency symbol, customer flag and filters are all passed in.
        /// </summary>
        HistoryItemViewModel ToItemViewModel(
            IHistoryData historyDataItem,
            CloudDocumentViewItemViewModel selectedDocument,
            IList<WpUser> representatives,
            string currencySymbol,
            bool hasSelectedCustomer,
            ObservableCollection<BaseFilter> filters);

        Task SelectItemAsync(HistoryViewModel viewModel, HistoryItemViewModel item);

        Task SetSelectAllItems(HistoryViewModel viewModel, bool isSelectedAll);

        Task AdditionalLoadAsync(HistoryViewModel viewModel);

        void SelectAllCurrentHistoryDocumentSelectionItems(HistoryViewModel historyViewModel, bool value);

        void ComputeSelectedDocumentsCountForUi(HistoryViewModel historyViewModel);
    }
}
