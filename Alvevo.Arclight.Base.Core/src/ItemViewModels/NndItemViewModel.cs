/*
 * Holds bindable state for a named group (Name, Slug) and its collection of selectable entries,
 * each of which flips its own IsSelected through a bound command. Every setter skips equal values
 * and otherwise raises a property-changed notification through BaseItemViewModel, so bound views
 * refresh only on real changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class NndItemViewModel : BaseItemViewModel
    {
        private ObservableCollection<NndTypeItemViewModel> _items;
        public ObservableCollection<NndTypeItemViewModel> Items
        {
            get => this._items;
            set
            {
				// object.Equals on an ObservableCollection compares references, so assigning a
				// different collection with the same entries still notifies. Adding to or removing
				// from the current collection does not pass through this setter and relies on the
				// collection's own change events.
				if (object.Equals(Items, value))
				{
                    return;
				}

                this._items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _slug;
        public string Slug
        {
            get => _slug;
            set
            {
                if (string.Equals(_slug, value, StringComparison.Ordinal))
                {
                    return;
                }

                _slug = value;
                RaisePropertyChanged(() => Slug);
            }
        }
    }

    public class NndTypeItemViewModel : BaseItemViewModel
    {
        private bool _isSelected;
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
                // ToggleSelectionCommand hands out a new Command on each read, so it is announced
                // alongside IsSelected to let a binding pick up a fresh instance.
                RaisePropertyChanged(() => ToggleSelectionCommand);
                RaisePropertyChanged(() => IsSelected);
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Each execution flips IsSelected, for example from false to true, which runs the setter
        /// and its notifications. The command parameter is ignored.
        /// </summary>
        public ICommand ToggleSelectionCommand => new Command(this.ToggleSelection);

        private void ToggleSelection(object obj)
        {
            this.IsSelected = !this.IsSelected;
        }
    }
}
