/*
 * A multi-choice filter that works directly on a single option list, with no working copy.
 * IsTampered is true when at least one option is deselected. Copy inverts IsTampered when
 * IsTemperedReversed is set.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo;

using System.Collections.Generic;
using System.Windows.Input;
using ItemViewModels;
using Xamarin.Forms;
using System.Linq;

public class MultiSelectionFilter : BaseFilter
{
    private IEnumerable<FilterOptionItemViewModel> _selectionOptions = new List<FilterOptionItemViewModel>();

    public ICommand SelectAllToggleCommand => new Command(() =>
    {
        SelectAllToggle();
    });

    public ICommand ToggleSelectionCommand => new Command<FilterOptionItemViewModel>(x =>
    {
        ToggleSelection(x);
    });

    public IEnumerable<FilterOptionItemViewModel> SelectionOptions
    {
        get => _selectionOptions;
        set
        {
            if (Equals(SelectionOptions, value))
            {
                return;
            }

            _selectionOptions = value;
            RaisePropertyChanged(() => SelectAllToggleCommand);
            RaisePropertyChanged(() => ToggleSelectionCommand);
            RaisePropertyChanged(() => SelectionOptions);
        }
    }

    public MultiSelectionFilter()
    {
        Type = GetType().Name;
    }

    /// <summary>
    /// Uses IsTampered as the value to apply. If some option was deselected, every option is
    /// selected and the flag clears. If all were selected, every option is deselected and the flag
    /// becomes true.
    /// </summary>
    private void SelectAllToggle()
    {
        foreach (var item in SelectionOptions)
        {
            item.IsSelected = IsTampered;
        }

        IsTampered = !IsTampered;
    }

    private void ToggleSelection(FilterOptionItemViewModel item)
    {
        item.IsSelected = !item.IsSelected;

        // A non-null result means at least one option is still deselected.
        if (SelectionOptions.FirstOrDefault(x => !x.IsSelected) != null)
        {
            IsTampered = true;
        }
        else
        {
            IsTampered = false;
        }
    }

    public override void Reset()
    {
        // Selects every option, which matches the untampered state.
        foreach (var item in SelectionOptions)
        {
            item.IsSelected = true;
        }

        IsTampered = false;
    }

    public MultiSelectionFilter Copy() => new MultiSelectionFilter
    {
        IsTampered = IsTemperedReversed ? !IsTampered : IsTampered,
        IsAvailable = IsAvailable,
        Name = Name,
        Type = Type,
        SequenceNumber = SequenceNumber,
        SelectionOptions = SelectionOptions.Select(x => x.Copy()).ToList(),
        IsTemperedReversed = IsTemperedReversed,
    };
}
