/*
 * A single-choice filter. Its option names are shown in an Acr.UserDialogs action sheet titled
 * with the filter Name, and the tapped name picks SelectedItem and marks the filter tampered.
 * SelectedItem starts as a placeholder item named DefaultText, and Reset restores such a
 * placeholder.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo;

using ItemViewModels;
using Resources;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using System;
using MvvmCross;
using System.Linq.Expressions;

public class ListSelectionFilter : BaseFilter
{
    private List<FilterOptionItemViewModel> _selectionOptions = new List<FilterOptionItemViewModel>();

    private FilterOptionItemViewModel _selectedItem = new FilterOptionItemViewModel();

    private IUserDialogs _dialog;

    /// <summary>
    /// Placeholder label from the app resources; it names SelectedItem in the constructor and in
    /// Reset.
    /// </summary>
    private string _defaultText = AppResource.Default;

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

    public ListSelectionFilter()
    {
        // Resolved from the MvvmCross IoC container, which must already hold an IUserDialogs
        // registration.
        Dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
        SelectedItem.Name = DefaultText;
        Type = GetType().Name;
    }

    public ICommand OpenListSelectionCommand => new Command(async () => await OpenListSelectionAsync());

    private async Task OpenListSelectionAsync()
    {
        var options = SelectionOptions.Select(x => x.Name).ToArray();
        // The destructive button and the cancellation token are null. The call returns the text of
        // the tapped button, or AppResource.Cancel for the cancel button.
        var selectedSortName = await Dialog.ActionSheetAsync(this.Name, AppResource.Cancel, null, null, options);

        if (selectedSortName != AppResource.Cancel)
        {
            IsTampered = true;
            // Matching is by Name, so when two options share a name, the first one is chosen.
            SelectedItem = SelectionOptions.FirstOrDefault(x => x.Name == selectedSortName);
        }
    }

    public List<FilterOptionItemViewModel> SelectionOptions
    {
        get => _selectionOptions;
        set
        {
            if (Equals(_selectionOptions, value))
            {
                return;
            }

            _selectionOptions = value;

            RaisePropertyChanged(() => SelectionOptions);
        }
    }

    public FilterOptionItemViewModel SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (Equals(_selectedItem, value))
            {
                return;
            }

            _selectedItem = value;
            RaisePropertyChanged(() => SelectedItem);
        }
    }

    public string DefaultText
    {
        get => _defaultText;
        set
        {
            if (_defaultText == value)
            {
                return;
            }

            _defaultText = value;
            RaisePropertyChanged(() => DefaultText);
        }
    } 

    public override void Reset()
    {
        // Replaces SelectedItem with a new placeholder item rather than with any item from
        // SelectionOptions.
        SelectedItem = new FilterOptionItemViewModel(DefaultText);
        IsTampered = false;
    }

    /// <summary>
    /// The parameterless constructor resolves a dialog, and then the initializer replaces it with
    /// this instance's Dialog. The options and the selected item are duplicated through Copy().
    /// </summary>
    public ListSelectionFilter Copy() => new ListSelectionFilter
    {
        IsTampered = IsTampered,
        IsAvailable = IsAvailable,
        Name = Name,
        Type = Type,
        SequenceNumber = SequenceNumber,
        SelectionOptions = SelectionOptions.Select(x => x.Copy()).ToList(),
        SelectedItem = SelectedItem.Copy(),
        Dialog = Dialog,
        DefaultText = DefaultText,
    };
}
