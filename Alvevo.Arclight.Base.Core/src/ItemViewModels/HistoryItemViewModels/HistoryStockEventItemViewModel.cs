/*
 * Builds one history row for a stock count event. The constructor copies the event's id, start
 * time, display status and branch id into notifying properties, and adds branch name, location
 * code and customer id only when the event carries a branch. Rows sort by start time and are
 * identified by the event id.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels
{
    public class HistoryStockEventItemViewModel : HistoryItemViewModel
    {
        private WpStockCountEvent _stockCountEvent;
        private WpBranch _branch;
        private int _id;
        private int _branchId;
        private string _branchName;
        private string _branchCode;
        private int? _customerId;
        private DateTime _startedAt;
        private string _status;
        private string _statusCode;
        /// <summary>
        /// stockCountEvent must not be null; its members are read directly.
        /// </summary>
        public HistoryStockEventItemViewModel(WpStockCountEvent stockCountEvent)
        {
            StockCountEvent = stockCountEvent;
            Branch = stockCountEvent.Branch;
            Id = stockCountEvent.Id;
            StartedAt = stockCountEvent.StartedAt;
            Status = stockCountEvent.Status;
            // Overwrites the raw status from the line above, so the displayed status is the text
            // produced by GetStatusString.
            Status = stockCountEvent.GetStatusString();
            // BranchId comes from the event itself, so it is set even when no branch object is
            // attached.
            BranchId = stockCountEvent.BranchId;
            var branch = stockCountEvent.Branch;
            // Without a branch, BranchName, BranchCode and CustomerId keep their defaults (null),
            // and no notifications are raised for them.
            if (branch != null)
            {
                BranchName = branch.Name;
                BranchCode = branch.LocationCode;
                CustomerId = branch.CustomerId;
            }
        }

        #region Public Properties

        public WpStockCountEvent StockCountEvent
        {
            get { return _stockCountEvent; }
            set
            {
                if (Equals(_stockCountEvent, value))
                {
                    return;
                }
                _stockCountEvent = value;
                RaisePropertyChanged(() => StockCountEvent);
            }
        }

        public WpBranch Branch
        {
            get { return _branch; }
            set
            {
                if (Equals(_branch, value))
                {
                    return;
                }
                _branch = value;
                RaisePropertyChanged(() => Branch);
            }
        }

        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                {
                    return;
                }
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public int BranchId
        {
            get { return _branchId; }
            set
            {
                if (_branchId == value)
                {
                    return;
                }
                _branchId = value;
                RaisePropertyChanged(() => BranchId);
            }
        }

        public string BranchName
        {
            get { return _branchName; }
            set
            {
                if (string.Equals(_branchName, value))
                {
                    return;
                }
                _branchName = value;
                RaisePropertyChanged(() => BranchName);
            }
        }

        public string BranchCode
        {
            get { return _branchCode; }
            set
            {
                if (string.Equals(_branchCode, value))
                {
                    return;
                }
                _branchCode = value;
                RaisePropertyChanged(() => BranchCode);
            }
        }

        public int? CustomerId
        {
            get { return _customerId; }
            set
            {
                // Compares through the getter with object.Equals, so two nulls or two equal values
                // count as the same and nothing is raised.
                if (Equals(CustomerId, value))
                {
                    return;
                }
                _customerId = value;
                RaisePropertyChanged(() => CustomerId);
            }
        }

        public DateTime StartedAt
        {
            get { return _startedAt; }
            set
            {
                if (DateTime.Equals(_startedAt, value))
                {
                    return;
                }
                _startedAt = value;
                RaisePropertyChanged(() => StartedAt);
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value))
                {
                    return;
                }
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public string StatusCode
        {
            get { return _statusCode; }
            set
            {
                if (string.Equals(_statusCode, value))
                {
                    return;
                }
                _statusCode = value;
                RaisePropertyChanged(() => StatusCode);
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// History rows for stock events are ordered by when counting started.
        /// </summary>
        public override DateTime GetDateForSorting() => StartedAt;

        /// <summary>
        /// The event id serves as the row id used by the history list.
        /// </summary>
        public override int GetId() => Id;

        #endregion Public Methods
    }
}
