/*
 * Groups the scheduled customer visits of one date under a selectable entry, for example one day
 * in a list of days. Each setter raises its change notification only when the value actually
 * differs.
 */
using System;
using System.Collections.ObjectModel;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ScheduledCustomerListItemViewModel : BaseItemViewModel
    {
        #region Private fields

        /// <summary>
        /// Starts as an empty collection, so Items is not null unless the setter assigns null.
        /// Adding or removing entries is reported by ObservableCollection itself.
        /// </summary>
        ObservableCollection<ScheduledCustomerItemViewModel> _items =
            new ObservableCollection<ScheduledCustomerItemViewModel>();
        DateTime _scheduledDate;
        bool _isSelected;

        #endregion

        #region Properties

        public ObservableCollection<ScheduledCustomerItemViewModel> Items
        {
            get => _items;
            set
            {
                // Only replacing the whole collection raises this notification. Assigning the same
                // instance again returns early.
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public DateTime ScheduledDate
        {
            get => _scheduledDate;
            set
            {
                if (DateTime.Equals(_scheduledDate, value))
                {
                    return;
                }

                _scheduledDate = value;
                RaisePropertyChanged(nameof(ScheduledDate));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        #endregion
    }
}
