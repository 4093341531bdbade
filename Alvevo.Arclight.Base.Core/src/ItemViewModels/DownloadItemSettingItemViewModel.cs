/*
 * Models one selectable download option: its name, selection and expansion flags, an optional date
 * window, and the progress, status and status text of its download. Each setter returns early when
 * the value is unchanged and otherwise raises a change notification. Selecting an item copies
 * DefaultStartDate and DefaultEndDate into StartDate and EndDate. Deselecting clears the dates and
 * resets progress and status. Both date setters store a value only while HasDateFilter is true.
 * The string constants are the names the tracking view model switches on to send selection, date
 * and progress updates to one item.
 */
using System;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class DownloadItemSettingItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Each value serves both as an item's Name and as the key callers must pass to reach that
        /// item, so changing a string changes which name matches.
        /// </summary>
        public const string CustomersAgeing = "Ageing";
        public const string Customers = "Customers";
        public const string CustomersInformation = "Customers Information";
        public const string Catalog = "Catalog";
        public const string CatalogProducts = "Products";
        public const string CatalogPriceHistory = "Price History";
        public const string CatalogPriceBook = "Price Book";
        public const string Documents = "Documents";
        public const string DocumentsAllDocuments = "All Documents";
        public const string DocumentsOutstandingDocuments = "Outstanding Documents";
        public const string JourneyPlan = "Journey Plan";

        private DateTime _defaultStartDate;
        private DateTime _defaultEndDate;
        private string _name;
        private bool _isSelected;
        private bool _isExpanded;
        private bool _hasDateFilter;
        private DateTime? _startDate;
        private DateTime? _endDate;
        private float _progress;
        private DownloadTaskStatus _status;
        private string _statusText;

        public DateTime DefaultStartDate
        {
            get { return _defaultStartDate; }
            set
            {
                if (DateTime.Equals(_defaultStartDate, value))
                {
                    return;
                }
                _defaultStartDate = value;
                RaisePropertyChanged(() => DefaultStartDate);
            }
        }

        public DateTime DefaultEndDate
        {
            get { return _defaultEndDate; }
            set
            {
                if (DateTime.Equals(_defaultEndDate, value))
                {
                    return;
                }
                _defaultEndDate = value;
                RaisePropertyChanged(() => DefaultEndDate);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value))
                {
                    return;
                }
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                // Deselecting returns the item to its idle state, so a header average that sums it
                // counts it as zero progress. The date assignments take effect only when
                // HasDateFilter is true.
                if (!_isSelected)
                {
                    StartDate = null;
                    EndDate = null;
                    Progress = 0;
                    Status = DownloadTaskStatus.Waiting;
                    StatusText = string.Empty;
                }
                else
                {
                    // Selecting resets the window to the defaults and discards any range set
                    // earlier. For an item without a date filter, the StartDate and EndDate
                    // setters drop these values.
                    StartDate = DefaultStartDate;
                    EndDate = DefaultEndDate;
                }

                // These notifications fire on every real toggle, even after the nested setters
                // have raised some of them already. Listeners can therefore see IsSelected,
                // StartDate, EndDate and Description more than once per change.
                RaisePropertyChanged(() => IsSelected);
                RaisePropertyChanged(() => StartDate);
                RaisePropertyChanged(() => EndDate);
                RaisePropertyChanged(() => Description);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

        public bool HasDateFilter
        {
            get { return _hasDateFilter; }
            set
            {
                if (_hasDateFilter == value)
                {
                    return;
                }
                _hasDateFilter = value;
                RaisePropertyChanged(() => HasDateFilter);
            }
        }

        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                // object.Equals compares the nullable values, so null over null or an equal date
                // returns before any notification.
                if (object.Equals(StartDate, value))
                {
                    return;
                }

                // Without a date filter the incoming value is discarded and StartDate keeps its
                // old value, yet the notifications below still fire. HasDateFilter therefore has
                // to be set before any date is assigned.
                if (HasDateFilter)
                {
                    _startDate = value;
                    RaisePropertyChanged(() => StartDate);
                    RaisePropertyChanged(() => Description);
                }

                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => StartDate);
            }
        }

        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                if (object.Equals(EndDate, value))
                {
                    return;
                }
                if (HasDateFilter)
                {
                    _endDate = value;
                    RaisePropertyChanged(() => EndDate);
                    RaisePropertyChanged(() => Description);
                }

                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => EndDate);
            }
        }

        /// <summary>
        /// The tracking view model treats a Progress of 1 or more as complete, so callers report a
        /// fraction in which 1 means done.
        /// </summary>
        public float Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value)
                {
                    return;
                }
                _progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }

        public string Description
        {
            get
            {
                // An item whose HasDateFilter has always been false never stores dates, so its
                // Description stays empty.
                if (!StartDate.HasValue || !EndDate.HasValue)
                {
                    return string.Empty;
                }
                // Each end is formatted as a two-digit day, the current culture's abbreviated
                // month name and a two-digit year, and the two are joined by " - ". The time part,
                // such as the 23:59:59 end of a default window, is not shown.
                return StartDate.Value.ToString("dd MMM yy") + " - " + EndDate.Value.ToString("dd MMM yy");
            }
        }

        public DownloadTaskStatus Status
        {
            get { return _status; }
            set
            {
                if (_status == value)
                {
                    return;
                }
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                if (string.Equals(_statusText, value))
                {
                    return;
                }
                _statusText = value;
                RaisePropertyChanged(() => StatusText);
            }
        }

        public DownloadItemSettingItemViewModel()
        {
            // The default start is the earliest representable date until a caller sets a narrower
            // one. The default end is today's date plus 23:59:59, the last whole second of today,
            // computed once from the system date at construction.
            _defaultStartDate = DateTime.MinValue;
            _defaultEndDate = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59);
            // StatusText starts as an empty string rather than null, which is the same value
            // deselection restores.
            _statusText = string.Empty;
        }
    }
}
