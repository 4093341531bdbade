/*
 * Holds the five filters that narrow a list: a single-choice sort, two multi-choice filters for
 * status and payment method, a date range and a values range. Each backing field starts with a new
 * default instance, so none is null until a caller assigns null. Each setter replaces the whole
 * filter object and raises a change notification only when the new object is not equal to the
 * current one.
 */
using System.Reactive.Linq;
using System.Numerics;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class FilterItemViewModel : BaseItemViewModel
    {
        ListSelectionFilter sorts = new ListSelectionFilter();
        public ListSelectionFilter Sorts
        {
            get => sorts;
            set
            {
                // Uses the static object.Equals, so assigning the same instance, or one the filter
                // type treats as equal, returns early without notifying. Two nulls also count as
                // equal.
                if (Equals(sorts, value))
                    return;

                sorts = value;
                RaisePropertyChanged(() => Sorts);
            }
        }

        /// <summary>
        /// Status and payment-method filters are separate instances of the same type, so changes to
        /// one never reach the other.
        /// </summary>
        MultiSelectionFilter _statusFilter = new MultiSelectionFilter();
        public MultiSelectionFilter StatusFilter
        {
            get => _statusFilter;
            set
            {
                if (Equals(_statusFilter, value))
                    return;

                _statusFilter = value;
                RaisePropertyChanged(() => StatusFilter);
            }
        }

        MultiSelectionFilter _paymentMethodFilter = new MultiSelectionFilter();
        public MultiSelectionFilter PaymentMethodFilter
        {
            get => _paymentMethodFilter;
            set
            {
                if (Equals(_paymentMethodFilter, value))
                    return;

                _paymentMethodFilter = value;
                RaisePropertyChanged(() => PaymentMethodFilter);
            }
        }

        DateRangeFilter _dateRangeFilter = new DateRangeFilter();
        public DateRangeFilter DateRangeFilter
        {
            get => _dateRangeFilter;
            set
            {
                if (Equals(_dateRangeFilter, value))
                    return;

                _dateRangeFilter = value;
                RaisePropertyChanged(() => DateRangeFilter);
            }
        }

        ValuesRangeFilter valuesRangeFilter = new ValuesRangeFilter();
        public ValuesRangeFilter ValuesRangeFilter
        {
            get => valuesRangeFilter;
            set
            {
                if (Equals(valuesRangeFilter, value))
                    return;

                valuesRangeFilter = value;
                RaisePropertyChanged(() => ValuesRangeFilter);
            }
        }
    }
}
