/*
 * A view-model for one scheduled customer visit: the visited and uploaded flags, the planned visit
 * date, the trip and the check-in time. Each settable property stores into its backing field and
 * raises a change notification only when the new value differs. Derived read-only properties
 * (debtor code text, local check-in date and time, trip name visibility) have no fields of their
 * own, so the setters they depend on also raise notifications for them.
 */
using System;
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ScheduledCustomerItemViewModel : BaseItemViewModel
    {
        #region Private fields

        WpUser _user;
        int _journeyPlanId;
        bool _isFirstToday;
        bool _isFirstItem;
        bool _isVisited;
        bool _isUploaded;
        string _companyName;
        int _customerUserId;
        DateTime _shouldVisitDate;
        DateTime? _checkedInUtcDateTime;
        bool _isEnabled;
        bool _shouldBeVisited;
        int? _tripId;
        string _tripName;

        #endregion

        #region Properties

        /// <summary>
        /// Compared with object.Equals, so whether assigning another WpUser counts as a change
        /// depends on WpUser's equality. DebtorCodeBranchString is read from User, so it is
        /// notified here too.
        /// </summary>
        public WpUser User
        {
            get => _user;
            set
            {
                if (Equals(_user, value))
                {
                    return;
                }

                _user = value;

                RaisePropertyChanged(nameof(DebtorCodeBranchString));
                RaisePropertyChanged(nameof(User));
            }
        }

        public int JourneyPlanId
        {
            get => _journeyPlanId;
            set
            {
                if (_journeyPlanId == value)
                {
                    return;
                }

                _journeyPlanId = value;
                RaisePropertyChanged(nameof(JourneyPlanId));
            }
        }

        public bool IsFirstToday
        {
            get => _isFirstToday;
            set
            {
                if (_isFirstToday == value)
                {
                    return;
                }

                _isFirstToday = value;
                RaisePropertyChanged(nameof(IsFirstToday));
            }
        }

        public bool IsFirstItem
        {
            get => _isFirstItem;
            set
            {
                if (_isFirstItem == value)
                {
                    return;
                }

                _isFirstItem = value;
                RaisePropertyChanged(nameof(IsFirstItem));
            }
        }

        public bool IsVisited
        {
            get => _isVisited;
            set
            {
                if (_isVisited == value)
                {
                    return;
                }

                _isVisited = value;
                RaisePropertyChanged(nameof(IsVisited));
            }
        }

        public bool IsUploaded
        {
            get => _isUploaded;
            set
            {
                if (_isUploaded == value)
                {
                    return;
                }

                _isUploaded = value;
                RaisePropertyChanged(nameof(IsUploaded));
            }
        }

        public string CompanyName
        {
            get => _companyName;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "Acme" to "ACME" counts as a
                // change and raises the notification.
                if (string.Equals(_companyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _companyName = value;
                RaisePropertyChanged(nameof(CompanyName));
            }
        }

        public int CustomerUserId
        {
            get => _customerUserId;
            set
            {
                if (_customerUserId == value)
                {
                    return;
                }

                _customerUserId = value;
                RaisePropertyChanged(nameof(CustomerUserId));
            }
        }

        public DateTime ShouldVisitDate
        {
            get => _shouldVisitDate;
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs only in Kind is
                // treated as unchanged.
                if (DateTime.Equals(_shouldVisitDate, value))
                {
                    return;
                }

                _shouldVisitDate = value;
                RaisePropertyChanged(nameof(ShouldVisitDate));
            }
        }

        public DateTime? CheckedInUtcDateTime
        {
            get => _checkedInUtcDateTime;
            set
            {
                // All four check-in properties below are computed from this value, so each is
                // notified before the property itself.
                if (Equals(CheckedInUtcDateTime, value))
                {
                    return;
                }

                _checkedInUtcDateTime = value;

                RaisePropertyChanged(nameof(CheckedInLocalDateTime));
                RaisePropertyChanged(nameof(CheckedInDate));
                RaisePropertyChanged(nameof(CheckedInTime));
                RaisePropertyChanged(nameof(HasCheckedInTime));
                RaisePropertyChanged(nameof(CheckedInUtcDateTime));
            }
        }

        /// <summary>
        /// SpecifyKind marks the stored value as UTC, so ToLocalTime applies the local offset
        /// whatever Kind it arrived with. For example, 08:30 UTC at a local offset of +02:00 gives
        /// 10:30 on the same day. With no check-in, GetValueOrDefault gives DateTime.MinValue, so
        /// this value is not null; HasCheckedInTime is what tells whether a check-in exists.
        /// </summary>
        public DateTime? CheckedInLocalDateTime =>
            DateTime.SpecifyKind(CheckedInUtcDateTime.GetValueOrDefault(), DateTimeKind.Utc).ToLocalTime();

        public DateTime? CheckedInDate => CheckedInLocalDateTime?.Date;

        public TimeSpan? CheckedInTime => CheckedInLocalDateTime?.TimeOfDay;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public bool HasCheckedInTime => CheckedInUtcDateTime != null;

        public bool ShouldBeVisited
        {
            get => _shouldBeVisited;
            set
            {
                if (_shouldBeVisited == value)
                {
                    return;
                }

                _shouldBeVisited = value;
                RaisePropertyChanged(nameof(ShouldBeVisited));
            }
        }

        /// <summary>
        /// Reads User with no null check, so User must be set first. With both codes present,
        /// "C100" and "02" give "C100 ∙ 02". If only one is present, that code is returned alone.
        /// If both are empty, DebtorBranchCode is returned as it stands.
        /// </summary>
        public string DebtorCodeBranchString =>
            User.DebtorCode.IsNullOrEmpty() || User.DebtorBranchCode.IsNullOrEmpty()
                ? User.DebtorCode.IsNullOrEmpty()
                    ? User.DebtorBranchCode
                    : User.DebtorCode
                : $"{User.DebtorCode} ∙ {User.DebtorBranchCode}";

        public int? TripId
        {
            get => _tripId;
            set
            {
                if (Equals(TripId, value))
                {
                    return;
                }

                _tripId = value;
                RaisePropertyChanged(nameof(TripId));
            }
        }

        public string TripName
        {
            get => _tripName;
            set
            {
                if (string.Equals(_tripName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tripName = value;
                // Visibility is derived from TripName, so it is notified whenever the name
                // changes, including a change from null to "".
                RaisePropertyChanged(nameof(IsTripNameVisible));
                RaisePropertyChanged(nameof(TripName));
            }
        }

        public bool IsTripNameVisible => !string.IsNullOrEmpty(TripName);

        #endregion
    }
}
