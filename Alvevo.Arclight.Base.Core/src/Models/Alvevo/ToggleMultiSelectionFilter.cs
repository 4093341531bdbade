/*
 * An on/off filter that also holds selectable options and a select-all toggle. Turning the filter
 * off clears every option. ToggleChecked, ToggleSelection and SelectAllToggle keep IsAllSelected
 * true whenever the next select-all press should select everything. Reset reselects every option,
 * and Copy clones the options one by one.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class ToggleMultiSelectionFilter : BaseFilter
    {
        private IEnumerable<FilterOptionItemViewModel> _optionsSelections = new List<FilterOptionItemViewModel>();

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                RaisePropertyChanged(() => ToggleFilterCommand);
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public ICommand ToggleFilterCommand => new Command(ToggleChecked);

        public ICommand SelectAllToggleCommand => new Command(() => SelectAllToggle());

        public ICommand ToggleSelectionCommand => new Command<FilterOptionItemViewModel>((x) => ToggleSelection(x));

        public IEnumerable<FilterOptionItemViewModel> SelectionOptions
        {
            get => _optionsSelections;
            set
            {
                // Static Equals falls back to reference equality for lists, so assigning the same
                // instance again raises nothing; a new list also re-announces the three commands.
                if (Equals(SelectionOptions, value))
                    return;

                _optionsSelections = value;
                RaisePropertyChanged(() => ToggleFilterCommand);
                RaisePropertyChanged(() => SelectAllToggleCommand);
                RaisePropertyChanged(() => ToggleSelectionCommand);
                RaisePropertyChanged(() => SelectionOptions);
            }
        }

        public ToggleMultiSelectionFilter() 
        {
            Type = GetType().Name;

        }

        /// <summary>
        /// Applies the current IsAllSelected to every option and then flips it: when it is true,
        /// all options become selected and it turns false, so the next press clears them.
        /// </summary>
        private void SelectAllToggle()
        {
            foreach (var item in SelectionOptions)
            { 
                item.IsSelected = IsAllSelected;
            }

            IsAllSelected = !IsAllSelected;
        }

        private void ToggleChecked()
        {
            IsChecked = !IsChecked;
            IsTampered = IsChecked;
            if (!IsChecked)
            {
                IsAllSelected = true;
                foreach (var item in SelectionOptions)
                {
                    item.IsSelected = false;
                }
            }
        }

        private void ToggleSelection(FilterOptionItemViewModel item)
        {
            item.IsSelected = !item.IsSelected;
            // Any option still unselected leaves IsAllSelected true. With three options and one
            // unselected, selecting that one makes all three selected and sets IsAllSelected to
            // false.
            if (SelectionOptions.FirstOrDefault(x => x.IsSelected == false) != null)
            {
                IsAllSelected = true;
            }
            else
            {
                IsAllSelected = false;
            }
        }

        /// <summary>
        /// Selects every option but leaves IsAllSelected unchanged.
        /// </summary>
        public override void Reset()
        {
            foreach (var item in SelectionOptions)
            {
                item.IsSelected = true;
            }
            IsTampered = false;
            IsChecked = false;
        }

        public ToggleMultiSelectionFilter Copy()
        {
            // Each option goes through its own Copy into a new list, and IsChecked is set through
            // its setter, so the copied selections stay as they are.
            return new ToggleMultiSelectionFilter
            {
                IsTampered = IsTampered,
                IsAvailable = IsAvailable,
                Name = Name,
                Type = Type,
                SequenceNumber = SequenceNumber,
                SelectionOptions = SelectionOptions.Select(x => x.Copy()).ToList(),
                IsChecked = IsChecked,
                IsAllSelected = IsAllSelected
            };
        }
    }
}
