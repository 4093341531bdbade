/*
 * Wraps one advanced product search field together with a user-entered search value and a
 * selection flag. It also exposes an observable of its property changes, filtered to those two
 * properties, so a listener can react when the user edits or toggles the field. Name is derived
 * from the wrapped field, so replacing the field also notifies Name.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ProductAdvanceSearchFieldItemViewModel : BaseItemViewModel
    {
        private WpProductAdvancedSearchField _wpProductAdvancedSearchFields;
        private string _searchValue;
        /// <summary>
        /// Starts as true, so a new field is included until the user deselects it.
        /// </summary>
        private bool _isSelected = true;

        public WpProductAdvancedSearchField WpProductAdvancedSearchFields
        {
            get => _wpProductAdvancedSearchFields;
            set
            {
                if (Equals(_wpProductAdvancedSearchFields, value))
                {
                    return;
                }

                _wpProductAdvancedSearchFields = value;
                // Name is computed from the field and has no setter of its own, so bindings need
                // this extra notification whenever the field object is replaced.
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(WpProductAdvancedSearchFields));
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

        public string Name
        {
            get {
                // Returns an empty string rather than null when no field is set, so bound text
                // shows blank.
                if (WpProductAdvancedSearchFields == null)
                {
                    return string.Empty;
                }

                return WpProductAdvancedSearchFields.Name;
            }
        }

        public string SearchValue
        {
            get => _searchValue;
            set
            {
                if (string.Equals(_searchValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchValue = value;
                RaisePropertyChanged(nameof(SearchValue));
            }
        }

        public virtual IObservable<EventPattern<PropertyChangedEventArgs>> GetObservable()
        {
            // Each subscription attaches its own handler to PropertyChanged and detaches it on
            // dispose. Changes to Name and WpProductAdvancedSearchFields are filtered out, so
            // replacing the field alone emits nothing.
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                ev => PropertyChanged += ev,
                ev => PropertyChanged -= ev)
                .Where(x=> x.EventArgs.PropertyName == nameof(SearchValue)||x.EventArgs.PropertyName == nameof(IsSelected));
        }
    }
}
