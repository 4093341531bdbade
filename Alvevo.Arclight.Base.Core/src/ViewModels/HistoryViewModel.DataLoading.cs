/*
 * Loads order history into the shared _sourceCache from a local query (DataLoad) and an awaited
 * fetch (LoadData), and adds task history by timestamp. DataLoad records the earliest creation
 * time among local orders whose status belongs to the selected document view. LoadData reads that
 * field, compares it with the earliest fetched order and stores the older one on the view as
 * FetchMoreOldestDate. DataLoad must therefore run first for the comparison to use current local
 * results. Both loads finish by refreshing the select-all selection UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Task = System.Threading.Tasks.Task;


namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
    {
        /// <summary>
        /// Null when no local order matches the selected view's statuses or no view is selected;
        /// written only by DataLoad.
        /// </summary>
        private DateTime? localOrderDateTimeMin;
        private DateTime? fetchOrderDateTimeMin;

        private void DataLoad(int? userId = null)
        {
            IList<WpOrder> histories = _historyStrategy.GetOrdersBasedOnFilters(CurrentSupplier, userId, Filters, SearchText);
            IEnumerable<string> statuses = null;
            IEnumerable<WpOrder> historyBasedOnDocumentView = null;
            // Reset first so an empty result leaves no minimum from an earlier load.
            localOrderDateTimeMin = null;
            if (histories.Count > 0)
            {
                if (SelectedDocumentView != null)
                {
                    statuses = SelectedDocumentView.Statuses.Select(x => x.Slug);
                    historyBasedOnDocumentView = histories.Where(x => statuses.Contains(x.StatusSlug));
                }

                // With no selected view this sequence is still null, so the else branch is only
                // reached when statuses has been set.
                if (historyBasedOnDocumentView.IsNullOrEmpty())
                {
                    localOrderDateTimeMin = null;
                }
                else
                {
                    // Local matching orders created at 10:00 and 08:00 give 08:00.
                    localOrderDateTimeMin = histories.Where(x => statuses.Contains(x.StatusSlug)).Min(x => x.CreatedAt);
                }
            }

            _sourceCache.AddOrUpdate(histories);

            UpdateUiForSelectAllDocumentSelection();
        }

        async Task LoadData()
        {
            var code = SelectedDocumentView?.Code;

            var histories = await _historyStrategy.FetchOrdersBasedOnFilters(
                this,
                CurrentSupplier, Filters, SearchText, code, IsTripRelatedDocumentView);

            if (histories.Count > 0)
            {
                // IsFilterApplied becomes true only for a tampered "Date Range" filter that has a
                // start date.
                var dateRangeFilter = Filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range" && x.IsTampered);
                IsFilterApplied = dateRangeFilter?.StartDate != null;

                fetchOrderDateTimeMin = histories.Min(x => x.CreatedAt);
                if (SelectedDocumentView == null)
                {
                    // No view to carry the paging start date.
                }
                else if (localOrderDateTimeMin == null)
                {
                    SelectedDocumentView.FetchMoreOldestDate = fetchOrderDateTimeMin.Value;
                }
                else
                {
                    var localOrderDateTime = localOrderDateTimeMin.Value;
                    var fetchOrderDateTime = fetchOrderDateTimeMin.Value;
                    // Keeps the older minimum; local 08:00 and fetched 09:00 give 08:00, and equal
                    // times take the fetched value.
                    SelectedDocumentView.FetchMoreOldestDate =
                        DateTime.Compare(localOrderDateTime, fetchOrderDateTime) < 0
                            ? localOrderDateTime
                            : fetchOrderDateTime;
                }
            }

            _sourceCache.AddOrUpdate(histories);

            UpdateUiForSelectAllDocumentSelection();
        }

        async Task LoadTaskHistoryInBackground(DateTime? startDate = null, DateTime? endDate = null)
        {
            await FetchCacheAndGetTaskHistoryBasedOnRepresentativeIdAsync(CurrentSupplier, startDate, endDate);
            // Missing bounds default to the start of today and the current time.
            var taskHistoryBasedOnTimestamp = _taskHistoryService.GetTasksBasedOnTimestamp(
                startDate ?? DateTime.Today, endDate ?? DateTime.Now,
                CurrentUser.Id, Session.Supplier);
            RunInForeground(() => { _sourceCache.AddOrUpdate(taskHistoryBasedOnTimestamp); }, false);
        }
    }
}
