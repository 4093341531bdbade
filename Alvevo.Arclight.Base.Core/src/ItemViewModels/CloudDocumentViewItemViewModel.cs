/*
 * Wraps a cloud document view definition for list screens and tracks paging state for it. There
 * are two paging styles: a numeric load-more offset, and a fetch-more date cursor that moves back
 * as orders, tasks or trips arrive. Both cursors start at the same construction-time timestamp.
 * DateTime.MinValue in FetchMoreOldestDate and -1 in LoadMoreOffset mean nothing more is left to
 * fetch.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CloudDocumentViewItemViewModel
    {
        /// <summary>
        /// Sentinel for the offset, not a page count; offsets count up from 0, so -1 can only
        /// appear after LoadMoreOffsetReachedLimit has set it.
        /// </summary>
        public const int LoadMoreLimit = -1;
        public DateTime FetchMoreOldestDate { get; set; }
        public DateTime FetchMoreStartingDate { get; set; }
        public int LoadMoreOffset { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string ObjectType { get; set; }
        /// <summary>
        /// Only assigned in the constructor, so it stays null when the constructor receives a null
        /// view.
        /// </summary>
        internal IList<WpCloudDocumentViewStatus> Statuses { get; }
        public IList<WpCloudDocumentViewAnnotation> Annotations { get; set; }
        public IList<WpCloudDocumentViewAnnotation> Filters { get; set; }
        public IList<WpCloudDocumentViewSortBy> Sorts { get; set; }
        public IList<WpCloudDocumentViewWidget> Widgets { get; set; }
        public ObservableCollection<BaseFilter> BoFilters { get; set; }

        public List<string> GetStatusSlugs() =>
            Statuses.Select(x => x.Slug).ToList();

        /// <summary>
        /// Captured once, when the field initializer runs before the constructor body, so both date
        /// cursors and IsFetchMoreInitialDate compare against the same local-time instant.
        /// </summary>
        private readonly DateTime _fetchMoreInitialDate = DateTime.Now;

        public CloudDocumentViewItemViewModel(WpCloudDocumentView wpCloudDocumentView)
        {
            FetchMoreOldestDate = _fetchMoreInitialDate;
            FetchMoreStartingDate = _fetchMoreInitialDate;

            // With a null view, only the two date cursors are set; Code, Name and every list stay
            // null.
            if (wpCloudDocumentView == null)
            {
                return;
            }

            Code = wpCloudDocumentView.Code;
            Name = wpCloudDocumentView.Name;
            ObjectType = wpCloudDocumentView.ObjectType;
            // Each null list from the source becomes an empty list, so callers can enumerate these
            // without null checks once a view was supplied.
            Statuses = wpCloudDocumentView.Statuses ?? new List<WpCloudDocumentViewStatus>();
            Annotations = wpCloudDocumentView.Annotations ?? new List<WpCloudDocumentViewAnnotation>();
            Filters = wpCloudDocumentView.Filters ?? new List<WpCloudDocumentViewAnnotation>();
            Sorts = wpCloudDocumentView.Sorts ?? new List<WpCloudDocumentViewSortBy>();
            Widgets = wpCloudDocumentView.Widgets ?? new List<WpCloudDocumentViewWidget>();
        }

        public bool IsInitialOffset() =>
            LoadMoreOffset == 0;

        public bool IsLoadMoreOffsetReachedLimit() =>
            LoadMoreOffset == LoadMoreLimit;

        public void IncreaseLoadMoreOffset() =>
            LoadMoreOffset += 1;

        public void LoadMoreOffsetReachedLimit() =>
            LoadMoreOffset = LoadMoreLimit;

        public void SetFetchMoreOldestDateToRechedLimit() =>
            FetchMoreOldestDate = DateTime.MinValue;

        /// <summary>
        /// A null or empty batch leaves the cursor unchanged. A short batch marks the end. A full
        /// batch moves the cursor to its oldest CreatedAt, which is the next request's boundary;
        /// e.g. fetchLimit 20 with 15 orders gives MinValue, while 20 orders give the oldest
        /// order's time.
        /// </summary>
        public void SetFetchMoreOldestDateBasedOnOrders(IList<WpOrder> orders, int fetchLimit)
        {
            if (orders != null && orders.Any())
            {
                // indicate that there there's no orders to fetch anymore.
                if (orders.Count < fetchLimit)
                {
                    FetchMoreOldestDate = DateTime.MinValue;
                    return;
                }

                FetchMoreOldestDate = orders.Min(x => x.CreatedAt);
            }
        }

        /// <summary>
        /// The cursor only moves earlier, never later, and is then always truncated to midnight and
        /// stepped back one day, even when no tasks came. E.g. a cursor at day D 14:00 with the
        /// earliest task at D-2 09:30 becomes D-3 00:00.
        /// </summary>
        public void SetFetchMoreStartingDateBasedOnTasks(IList<Models.WordPress.Tasks.WpTask> tasks)
        {
            if (tasks != null && tasks.Any())
            {
                if (DateTime.Compare(FetchMoreStartingDate, tasks.Min(x => x.CreatedAt)) > 0)
                {
                    FetchMoreStartingDate = tasks.Min(x => x.CreatedAt);
                }
            }

            FetchMoreStartingDate = FetchMoreStartingDate.Date.AddDays(-1);
        }

        /// <summary>
        /// Unlike the task variant, a non-empty batch only pulls the cursor back to the earliest
        /// scheduled start and keeps its time of day. An empty or null batch instead jumps a whole
        /// week back from midnight of the current cursor date.
        /// </summary>
        public void SetFetchMoreStartingDateBasedOnTrips(IList<Models.Laravel.LvTrip> trips)
        {
            if (trips != null && trips.Any())
            {
                if (DateTime.Compare(FetchMoreStartingDate, trips.Min(x => x.StartedAtScheduled)) > 0)
                {
                    FetchMoreStartingDate = trips.Min(x => x.StartedAtScheduled);
                }

                return;
            }

            FetchMoreStartingDate = FetchMoreStartingDate.Date.AddDays(-7);
        }

        /// <summary>
        /// True only after a short order batch or SetFetchMoreOldestDateToRechedLimit has set
        /// MinValue.
        /// </summary>
        public bool IsFetchMoreReachedLimit() =>
            FetchMoreOldestDate == DateTime.MinValue;

        public bool IsFetchMoreInitialDate() =>
            FetchMoreOldestDate == _fetchMoreInitialDate;
    }
}
