/*
 * A multi-choice filter that keeps two lists. SelectionOptions holds the committed options, and
 * DisplaySelectionOptions holds a working list that the user edits. Save copies the working list
 * into the committed list and sets IsTampered whenever not every option is selected. Cancel copies
 * the committed list back and subscribes again. A reactive subscription on each working item's
 * IsSelected stream recomputes the summary values shown for the filter. Search only changes
 * IsVisible on working items, by a case-insensitive substring match.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using ItemViewModels;
using MvvmCross;
using Resources;
using Xamarin.Forms;


public class ListMultipleSelectionFilter : BaseFilter
{
    /// <summary>
    /// Working list that the UI edits; its changes reach SelectionOptions only through Save.
    /// </summary>
    private IEnumerable<FilterOptionItemViewModel> _displaySelectionOptions = new List<FilterOptionItemViewModel>();

    /// <summary>
    /// Committed options; Cancel and Copy rebuild the working list from these.
    /// </summary>
    private IEnumerable<FilterOptionItemViewModel> _selectionOptions = new List<FilterOptionItemViewModel>();

    private IUserDialogs _dialog;

    private bool _isAllSelected;

    /// <summary>
    /// This and the two name fields below are written only by the subscription callback, so they
    /// keep their defaults (0 and null) until an item's IsSelected stream first emits.
    /// </summary>
    private int _totalSelectedCount;

    private IList<string> _allSelectedOptionsNames;

    private string _allSelectedOptionsNamesString;

    private bool _isSearching;

    private string _searchText;

    /// <summary>
    /// Kept so that the previous subscription can be disposed before a new one is made over a
    /// replaced working list.
    /// </summary>
    private IDisposable _displaySelectionSubscription;

    protected IUserDialogs Dialog
    {
        get => _dialog;
        private set
        {
            if (Equals(_dialog, value))
            {
                return;
            }

            _dialog = value;
            RaisePropertyChanged(() => Dialog);
        }
    }

    /// <summary>
    /// Leaves Dialog null and makes no subscription, so the summary values only start updating
    /// after Cancel is called.
    /// </summary>
    public ListMultipleSelectionFilter()
    {
    }

    public ListMultipleSelectionFilter(
        string name,
        bool isAvailable,
        IEnumerable<FilterOptionItemViewModel> selectionOptions,
        int sequenceNumber)
    {
        // Resolved from the MvvmCross IoC container, so that container must already have an
        // IUserDialogs registration.
        Dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
        Type = GetType().Name;
        Name = name;
        IsAvailable = isAvailable;
        // SelectionOptions must be assigned before the working list is built from it, two lines
        // below.
        SelectionOptions = selectionOptions;
        SequenceNumber = sequenceNumber;
        var displaySelectionOptions = SelectionOptions.Select(x => x.Copy());
        // Wrapping the lazy Select in a new List runs Copy() once per option, instead of on every
        // enumeration.
        DisplaySelectionOptions = new List<FilterOptionItemViewModel>(displaySelectionOptions);

        // Must come after DisplaySelectionOptions is assigned, because the subscription enumerates
        // that list.
        SubscribeToDisplaySelectionOptions();
    }

    /// <summary>
    /// Subscribes to the items in the current working list. Cancel calls this again after it
    /// replaces DisplaySelectionOptions, so the summary values follow the new items.
    /// </summary>
    private void SubscribeToDisplaySelectionOptions()
    {
        _displaySelectionSubscription?.Dispose();
        // SelectMany merges the IsSelected streams of every working item, so a toggle on any one
        // item recomputes all four summary values from the whole list.
        _displaySelectionSubscription = DisplaySelectionOptions.ToObservable()
            .SelectMany(x => x.GetIsSelectedObservable())
            .Subscribe(x =>
            {
                // For example, with options A, B and C where A and C are selected, this gives
                // false, a count of 2, names [A, C] and the string "A, C". With all three
                // selected, the string is AppResource.All.
                IsAllSelected = DisplaySelectionOptions.All(a => a.IsSelected);
                TotalSelectedCount = DisplaySelectionOptions.Count(i => i.IsSelected);
                AllSelectedOptionsNames = DisplaySelectionOptions.Where(i => i.IsSelected).Select(n => n.Name).ToList();
                AllSelectedOptionsNamesString = IsAllSelected
                    ? AppResource.All
                    : string.Join(", ", AllSelectedOptionsNames);
            });
    }

    public IEnumerable<FilterOptionItemViewModel> DisplaySelectionOptions
    {
        get => _displaySelectionOptions;
        set
        {
            // object.Equals on list instances compares references, so any new list, such as the
            // one Cancel builds, counts as a change.
            if (Equals(DisplaySelectionOptions, value))
            {
                return;
            }

            _displaySelectionOptions = value;
            // SelectAllCommand builds a new Command on every get, so raising its change makes
            // bindings fetch a fresh instance.
            RaisePropertyChanged(() => SelectAllCommand);
            RaisePropertyChanged(() => DisplaySelectionOptions);
        }
    }

    public IEnumerable<FilterOptionItemViewModel> SelectionOptions
    {
        get => _selectionOptions;
        set
        {
            if (Equals(SelectionOptions, value))
            {
                return;
            }

            // The raised names let bindings re-read the count and the search commands after a
            // Save.
            _selectionOptions = value;
            RaisePropertyChanged(() => TotalOptionsCount);
            RaisePropertyChanged(() => SearchCommand);
            RaisePropertyChanged(() => ClearSearchCommand);
            RaisePropertyChanged(() => SelectionOptions);
        }
    }

    public bool IsAllSelected
    {
        get => _isAllSelected;
        set
        {
            if (_isAllSelected == value)
            {
                return;
            }

            _isAllSelected = value;
            RaisePropertyChanged(() => SelectAllCommand);
            RaisePropertyChanged(() => IsAllSelected);
        }
    }

    /// <summary>
    /// Enumerates the committed list on every access.
    /// </summary>
    public int TotalOptionsCount => SelectionOptions.Count();

    public int TotalSelectedCount
    {
        get => _totalSelectedCount;
        set
        {
            if (_totalSelectedCount == value)
            {
                return;
            }

            _totalSelectedCount = value;
            RaisePropertyChanged(() => TotalSelectedCount);
        }
    }

    public IList<string> AllSelectedOptionsNames
    {
        get => _allSelectedOptionsNames;
        set
        {
            if (Equals(AllSelectedOptionsNames, value))
            {
                return;
            }

            _allSelectedOptionsNames = value;
            RaisePropertyChanged(() => AllSelectedOptionsNames);
        }
    }

    public string AllSelectedOptionsNamesString
    {
        get => _allSelectedOptionsNamesString;
        set
        {
            if (string.Equals(_allSelectedOptionsNamesString, value, StringComparison.Ordinal))
            {
                return;
            }

            _allSelectedOptionsNamesString = value;
            RaisePropertyChanged(() => AllSelectedOptionsNamesString);
        }
    }

    public bool IsSearching
    {
        get => _isSearching;
        set
        {
            if (_isSearching == value)
            {
                return;
            }

            _isSearching = value;
            RaisePropertyChanged(() => IsSearching);
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (string.Equals(_searchText, value, StringComparison.Ordinal))
            {
                return;
            }

            _searchText = value;
            RaisePropertyChanged(() => SearchCommand);
            RaisePropertyChanged(() => SearchText);
        }
    }

    /// <summary>
    /// Selects every working item, then commits the result through Save.
    /// </summary>
    public override void Reset()
    {
        SelectOrDeselectAll(true);
        Save();
    }

    /// <summary>
    /// The constructor builds the new working list from this instance's committed options. The
    /// initializer then runs after it and gives the new instance its own copied committed list.
    /// IsTampered follows this instance's working-list state through IsAllSelected.
    /// </summary>
    public ListMultipleSelectionFilter Copy() => new ListMultipleSelectionFilter(Name, IsAvailable, SelectionOptions, SequenceNumber)
    {
        IsTampered = !IsAllSelected,
        IsAvailable = IsAvailable,
        Type = Type,
        SelectionOptions = SelectionOptions.Select(x => x.Copy()).ToList(),
    };

    /// <summary>
    /// Every get returns a new Command instance.
    /// </summary>
    public ICommand ResetCommand => new Command(() =>
    {
        Reset();
    });

    public ICommand SelectAllCommand => new Command(() =>
    {
        SelectAll();
    });

    /// <summary>
    /// Acts as a toggle: when every item is selected it deselects all of them, and when some or
    /// none are selected it selects all of them.
    /// </summary>
    private void SelectAll()
    {
        if (IsAllSelected)
        {
            SelectOrDeselectAll(false);
        }
        else
        {
            SelectOrDeselectAll(true);
        }
    }

    public void Save()
    {
        var selectionOptions = DisplaySelectionOptions.Select(x => x.Copy());
        // A new List reaches the SelectionOptions setter as a change, which raises
        // TotalOptionsCount and the search command notifications.
        SelectionOptions = new List<FilterOptionItemViewModel>(selectionOptions);
        IsTampered = !IsAllSelected;
    }

    /// <summary>
    /// Discards working edits by rebuilding the list from the committed options. Calling subscribe
    /// again matters, because the old subscription still watches the discarded items.
    /// </summary>
    public void Cancel()
    {
        var displaySelectionOptions = SelectionOptions.Select(x => x.Copy());
        DisplaySelectionOptions = new List<FilterOptionItemViewModel>(displaySelectionOptions);
        SubscribeToDisplaySelectionOptions();
    }

    public ICommand SelectItemCommand => new Command<FilterOptionItemViewModel>(item =>
    {
        SelectItem(item);
    });

    public void SelectItem(FilterOptionItemViewModel selectedItem)
    {
        // Only flips the flag; the summary values update through the IsSelected subscription.
        selectedItem.IsSelected = !selectedItem.IsSelected;
    }

    public void SelectOrDeselectAll(bool selectAll)
    {
        foreach (var item in DisplaySelectionOptions)
        {
            item.IsSelected = selectAll;
        }
    }

    public ICommand SearchCommand => new Command(() =>
    {
        Search();
    });

    private void Search()
    {
        // A null SearchText stays null and counts as not searching. For example, "  Red " becomes
        // "red", which matches an item named "Dark Red".
        var searchText = SearchText?.Trim().ToLower();
        var isSearching = !searchText.IsNullOrEmpty();

        // Visibility is set on the working copies in DisplaySelectionOptions, which are the
        // items shown.
        foreach (var item in DisplaySelectionOptions)
        {
            // When not searching, every item is made visible again.
            item.IsVisible = !isSearching || (isSearching && item.Name.ToLower().Contains(searchText));
        }
    }

    public ICommand ClearSearchCommand => new Command(() =>
    {
        ClearSearch();
    });

    private void ClearSearch()
    {
        // Clearing the text raises SearchCommand's change through the SearchText setter. The loop
        // restores visibility without running Search.
        SearchText = string.Empty;
        foreach (var item in DisplaySelectionOptions)
        {
            item.IsVisible = true;
        }
    }
}
