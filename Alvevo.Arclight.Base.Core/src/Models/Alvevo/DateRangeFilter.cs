/*
 * Holds a start and end date chosen through date-picker dialogs, with a display string kept beside
 * each. Each select command runs an async picker. An accepted pick marks the filter tampered, sets
 * the time of day and stores the date through its setter, which rewrites the matching string. When
 * a positive day limit is set and the other date exists, the pick then moves that other date so
 * the span stays within the limit. Reset returns the filter to its blank state, and Copy builds a
 * separate instance with the same values.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using Alvevo.Arclight.Base.Core.Resources;
using MvvmCross;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class DateRangeFilter : BaseFilter
    {
        #region Properties
        IUserDialogs _dialog;
        /// <summary>
        /// Both select methods call through this without a null check, so the constructor's resolve
        /// must have succeeded before any command runs.
        /// </summary>
        protected IUserDialogs Dialog
        {
            get => _dialog;
            private set
            {
                if (Equals(_dialog, value))
                    return;
                _dialog = value;
                RaisePropertyChanged(() => Dialog);
            }
        }

        DateTime? _startDate;
        public DateTime? StartDate
        {
            get => _startDate;
            // A changed value rewrites StartDateString from the current Format and DefaultText;
            // changing Format or DefaultText later leaves an existing string as it was.
            set
            {
                if (StartDate == value)
                    return;
                _startDate = value;
                RaisePropertyChanged(() => StartDate);
                StartDateString = UpdateDateString(StartDate);
                RaisePropertyChanged(() => StartDate);
            }
        }

        DateTime? _endDate;
        public DateTime? EndDate
        {
            get => _endDate;
            set
            {
                if (EndDate == value)
                    return;
                _endDate = value;
                RaisePropertyChanged(() => EndDate);
                EndDateString = UpdateDateString(EndDate);
                RaisePropertyChanged(() => EndDate);
            }
        }

        string _startDateString;
        public string StartDateString
        {
            get => _startDateString;
            set
            {
                if (String.Equals(_startDateString, value, StringComparison.Ordinal))
                    return;
                _startDateString = value;
                RaisePropertyChanged(() => StartDateString);
            }
        }

        string _endDateString;
        public string EndDateString
        {
            get => _endDateString;
            set
            {
                if (String.Equals(_endDateString, value, StringComparison.Ordinal))
                    return;
                _endDateString = value;
                RaisePropertyChanged(() => EndDateString);
            }
        }

        /// <summary>
        /// Each read builds a new Command around the async picker; Execute returns before the
        /// dialog closes.
        /// </summary>
        public ICommand SelectStartDateCommand =>
            new Command(async () => await SelectStartDateAsync());

        public ICommand SelectEndDateCommand =>
            new Command(async () => await SelectEndDateAsync());


        /// <summary>
        /// Field initialisers run before the constructor body, so the constructor can copy this
        /// into both strings; UpdateDateString also returns it for a null date.
        /// </summary>
        string _defaultText = AppResource.Select;
        public string DefaultText
        {
            get => _defaultText;
            set
            {
                if (String.Equals(_defaultText, value, StringComparison.Ordinal))
                    return;
                _defaultText = value;
                RaisePropertyChanged(() => DefaultText);
            }
        }

        string _format = "dd/MM/yyyy";
        public string Format
        {
            get => _format;
            set
            {
                if (String.Equals(_format, value, StringComparison.Ordinal))
                    return;
                _format = value;
                RaisePropertyChanged(() => Format);
            }
        }

        int _daysBetweenStartDateAndEndDate;
        /// <summary>
        /// Maximum span in days enforced by the select methods; zero or a negative value turns the
        /// check off.
        /// </summary>
        public int DaysBetweenStartDateAndEndDate
        {
            get => _daysBetweenStartDateAndEndDate;
            set
            {
                if (_daysBetweenStartDateAndEndDate == value)
                    return;
                _daysBetweenStartDateAndEndDate = value;
                RaisePropertyChanged(() => DaysBetweenStartDateAndEndDate);
            }
        }
        #endregion

        #region Constructors
        public DateRangeFilter()
        {
            // IUserDialogs must be registered with the MvvmCross IoC provider before a filter is
            // constructed.
            Dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
            StartDateString = DefaultText;
            EndDateString = DefaultText;
            Type = GetType().Name;
        }
        #endregion

        #region Methods
        public override void Reset()
        {
            IsTampered = false;
            StartDate = null;
            EndDate = null;
            // A date that was already null makes its setter return early without touching the
            // string, so the strings are reset here as well.
            StartDateString = DefaultText;
            EndDateString = DefaultText;
        }

        async Task SelectStartDateAsync()
        {
            // A cancelled or failed result returns before any state changes.
            IResult<DateTime> startDateResult = await Dialog.GetDateAsync(StartDate, null, EndDate);

            if (!startDateResult.IsSuccessful)
                return;

            IsTampered = true;
            // Date drops the time, so a start picked here sits at local midnight.
            DateTime startDate = startDateResult.Value.Date;
            startDate = DateTime.SpecifyKind(startDate, DateTimeKind.Local);
            StartDate = startDate;

            if (DaysBetweenStartDateAndEndDate <= 0)
                return;

            if (EndDate == null)
                return;

            // Pulls the end back when the range would exceed the limit. For example, a start of
            // 1st with 7 days gives a maximum of the 8th.
            DateTime maxDate = startDate.AddDays(DaysBetweenStartDateAndEndDate);
            // The moved end is midnight of that day, not 23:59:59 like an end picked directly; the
            // setter also refreshes EndDateString.
            if (EndDate > maxDate)
                EndDate = maxDate;
        }

        async Task SelectEndDateAsync()
        {
            IResult<DateTime> endDateResult = await Dialog.GetDateAsync(EndDate, StartDate);
            
            if (!endDateResult.IsSuccessful)
                return;

            IsTampered = true;
            // Picking the 10th stores the 10th at 23:59:59 local, so the end covers the whole day.
            DateTime endDate = endDateResult.Value.Date;
            endDate = endDate.AddHours(23);
            endDate = endDate.AddMinutes(59);
            endDate = endDate.AddSeconds(59);
            endDate = DateTime.SpecifyKind(endDate, DateTimeKind.Local);
            EndDate = endDate;

            if (DaysBetweenStartDateAndEndDate <= 0)
                return;

            if (StartDate == null)
                return;

            // With a 7-day limit and an end of the 10th at 23:59:59, the earliest start is the 3rd
            // at 23:59:59; a start of the 1st moves there and keeps that time.
            DateTime minDate = endDate.AddDays(-DaysBetweenStartDateAndEndDate);
            if (StartDate < minDate)
                StartDate = minDate;
        }

        /// <summary>
        /// An invalid Format makes ToString throw a FormatException.
        /// </summary>
        public string UpdateDateString(DateTime? dateTime)
        {
            if (dateTime.HasValue)
                return dateTime.Value.ToString(Format);

            return DefaultText;
        }

        /// <summary>
        /// Assigning StartDate and EndDate formats their strings with the default Format, since
        /// Format is assigned later; the explicit string assignments after them overwrite that
        /// result. The copy uses the same dialog instance.
        /// </summary>
        public DateRangeFilter Copy() => new DateRangeFilter
        {
            IsTampered = IsTampered,
            IsAvailable = IsAvailable,
            Name = Name,
            Type = Type,
            SequenceNumber = SequenceNumber,
            Dialog = Dialog,
            StartDate = StartDate,
            EndDate = EndDate,
            StartDateString = StartDateString,
            EndDateString = EndDateString,
            DefaultText = DefaultText,
            Format = Format,
            DaysBetweenStartDateAndEndDate = DaysBetweenStartDateAndEndDate,
        };
        #endregion
    }
}
