/*
 * Represents one branch in a stock-count list. The constructor reads an optional stock-count event
 * to fill in the supervisor id, status and start time. Setters raise every computed property that
 * depends on them, so labels and command states refresh with their inputs. The status strings
 * "started", "pending-started" and "ended" drive which command is enabled and which labels are
 * shown. The two commands hand this row to the parent's commands of the same name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Humanizer;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Stock-count row for one branch; the start and cancel commands forward to the parent view
    /// model, passing this row.
    /// </summary>
    public class StockCountBranchItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// The parent owns the real start and cancel logic; the row commands only forward to it.
        /// </summary>
        StockCountViewModel parent;
        WpBranch branch;
        WpUser supervisor;
        int? supervisorId;
        string stockCountStatus;
        DateTime? stockCountStartTime;
        WpStockCountEvent stockCountEvent;
        IList<WpStockCountEvent> stockCountEvents;

        public StockCountBranchItemViewModel(StockCountViewModel parent, WpBranch branch, WpStockCountEvent stockCountEvent, IList<WpStockCountEvent> relatedStockCountEvents, WpUser supervisor)
        {
            // Branch is required because BranchName and BranchId dereference it without a null
            // check.
            if (branch is null)
                throw new ArgumentNullException(nameof(branch));

            Parent = parent;
            Branch = branch;
            // With a null event, SupervisorId, StockCountStatus and StockCountStartTime all stay
            // null. The row then counts as startable but not cancellable, and DisplayedDate shows
            // Never.
            SupervisorId = stockCountEvent?.SupervisorId;
            Supervisor = supervisor;
            StockCountEvent = stockCountEvent;
            // The status is set after StockCountEvent, so by the time the status notifications
            // fire, HasStockCountEvent already reflects the new event.
            StockCountStatus = stockCountEvent?.Status;
            if (stockCountEvent != null)
            {
                // A "pending-started" event is timed from its offline timestamp, any other status
                // from StartedAt; both are converted to local time.
                StockCountStartTime = stockCountEvent.Status == "pending-started" ?
                    stockCountEvent.OfflineableTimestamp.ToLocalTime() :
                    stockCountEvent.StartedAt.ToLocalTime();
            }

            RelatedStockCountEvents = relatedStockCountEvents;
        }

        /// <summary>
        /// Recreated on each read; CanExecute is evaluated when the new command is built, so
        /// raising this property is what refreshes the button state.
        /// </summary>
        public ICommand StartStockCountCommand => new Command(() => Parent.StartStockCountCommand.Execute(this), () => CanStartStockCount);

        /// <summary>
        /// CanCancelStockCount is the exact complement of CanStartStockCount, so for any status
        /// exactly one of the two commands is enabled.
        /// </summary>
        public ICommand CancelStockCountCommand => new Command(() => Parent.CancelStockCountCommand.Execute(this), () => CanCancelStockCount);

        public StockCountViewModel Parent
        {
            get => parent;
            set
            {
                if (Equals(parent, value))
                    return;

                parent = value;
                RaisePropertyChanged(() => StartStockCountCommand);
                RaisePropertyChanged(() => CancelStockCountCommand);
                RaisePropertyChanged(() => Parent);
            }
        }

        public WpBranch Branch
        {
            get => branch;
            set
            {
                if (Equals(branch, value))
                    return;

                branch = value;
                RaisePropertyChanged(() => BranchName);
                RaisePropertyChanged(() => BranchId);
                RaisePropertyChanged(() => Branch);
            }
        }

        /// <summary>
        /// Because Branch was checked in the constructor, this read is only at risk if Branch is
        /// later set to null through the setter.
        /// </summary>
        public string BranchName => Branch.Name;

        public int BranchId => Branch.Id;

        public WpUser Supervisor
        {
            get => supervisor;
            set
            {
                if (Equals(supervisor, value))
                    return;

                supervisor = value;
                RaisePropertyChanged(() => SupervisorName);
                RaisePropertyChanged(() => Supervisor);
            }
        }

        /// <summary>
        /// Returns null when no supervisor was given, rather than throwing.
        /// </summary>
        public string SupervisorName => Supervisor?.GetFullName();

        public int? SupervisorId
        {
            get => supervisorId;
            set
            {
                // Nullable comparison: null equals null, but null and 5 are unequal, so clearing
                // the id still notifies.
                if (SupervisorId == value)
                    return;

                supervisorId = value;
                RaisePropertyChanged(() => SupervisorId);
            }
        }

        public string StockCountStatus
        {
            get => stockCountStatus;
            set
            {
                if (string.Equals(stockCountStatus, value, StringComparison.Ordinal))
                    return;

                stockCountStatus = value;
                // Every property derived from the status is raised, including both commands, so
                // their CanExecute is rebuilt.
                RaisePropertyChanged(() => IsEnded);
                RaisePropertyChanged(() => CanEnterStockCount);
                RaisePropertyChanged(() => CanStartStockCount);
                RaisePropertyChanged(() => StartStockCountCommand);
                RaisePropertyChanged(() => CanCancelStockCount);
                RaisePropertyChanged(() => CancelStockCountCommand);
                // TimeLabel switches between "started at" and "last stock count" on the status, so
                // it must follow every status change.
                RaisePropertyChanged(() => TimeLabel);
                RaisePropertyChanged(() => StockCountStatus);
            }
        }

        public DateTime? StockCountStartTime
        {
            get => stockCountStartTime;
            set
            {
                // A change from null to a value, or the reverse, counts as a change; equal times
                // raise nothing.
                if (StockCountStartTime == value)
                    return;

                stockCountStartTime = value;
                RaisePropertyChanged(() => DisplayedDate);
                RaisePropertyChanged(() => DisplayedTime);
                RaisePropertyChanged(() => StockCountStartTime);
            }
        }

        /// <summary>
        /// Null when there is no event, which is what HasStockCountEvent tests.
        /// </summary>
        public int? StockCountEventId => StockCountEvent?.Id;

        public WpStockCountEvent StockCountEvent
        {
            get => stockCountEvent;
            set
            {
                if (Equals(stockCountEvent, value))
                    return;

                stockCountEvent = value;
                // Assigning a new event does not update StockCountStatus or StockCountStartTime;
                // those only come from the event in the constructor or must be set separately.
                RaisePropertyChanged(() => StockCountEventId);
                RaisePropertyChanged(() => HasStockCountEvent);
                RaisePropertyChanged(() => CanEnterStockCount);
                RaisePropertyChanged(() => TimeLabel);
                RaisePropertyChanged(() => DisplayedDate);
                RaisePropertyChanged(() => DisplayedTime);
                RaisePropertyChanged(() => StockCountEvent);
            }
        }

        public IList<WpStockCountEvent> RelatedStockCountEvents
        {
            get => stockCountEvents;
            set
            {
                // For a List<T> this is reference equality, so adding items to the same list
                // raises nothing.
                if (Equals(RelatedStockCountEvents, value))
                    return;

                stockCountEvents = value;
                RaisePropertyChanged(() => RelatedStockCountEvents);
            }
        }

        /// <summary>
        /// Only the exact lowercase string "ended" matches; the comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        public bool IsEnded => StockCountStatus == "ended";

        public bool HasStockCountEvent => StockCountEventId.HasValue;

        /// <summary>
        /// "pending-started" allows entry even without an event id; "started" needs one.
        /// </summary>
        public bool CanEnterStockCount =>
            (HasStockCountEvent && StockCountStatus == "started") ||
            StockCountStatus == "pending-started";

        /// <summary>
        /// A null or unknown status counts as startable.
        /// </summary>
        public bool CanStartStockCount => StockCountStatus != "started" && StockCountStatus != "pending-started";

        public bool CanCancelStockCount => StockCountStatus == "started" || StockCountStatus == "pending-started";


        public string TimeLabel
        {
            get
            {
                // Both active statuses show StartedAt. Otherwise an existing event appends its
                // status in title case, so "ended" gives LastStockCount followed by " (Ended)".
                if (StockCountStatus == "started" || StockCountStatus == "pending-started")
                    return AppResource.StartedAt;

                if (HasStockCountEvent)
                    return AppResource.LastStockCount + " (" + StockCountStatus.Humanize(LetterCasing.Title) + ")";

                return AppResource.LastStockCount;
            }
        }

        public string DisplayedDate
        {
            get
            {
                // The month abbreviation comes from the current culture. A null start time formats
                // as DateTime.MinValue through GetValueOrDefault.
                if (HasStockCountEvent)
                    return StockCountStartTime.GetValueOrDefault().ToString("dd MMM yyyy");

                return AppResource.Never;
            }
        }

        public string DisplayedTime
        {
            get
            {
                // Uses a 12-hour clock with an AM/PM designator, so 14:05 shows as "02:05 PM"
                // under an English culture.
                if (HasStockCountEvent)
                    return StockCountStartTime.GetValueOrDefault().ToString("hh:mm tt");

                return string.Empty;
            }
        }
    }
}
