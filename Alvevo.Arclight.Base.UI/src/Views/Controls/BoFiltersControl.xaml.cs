/*
 * Keeps an editable working copy of the bound filters so changes can be applied or thrown away.
 * Setting Filters deep-copies each filter into FiltersCopy, recomputes IsFilterTampered and
 * returns to the default presentation. Apply copies the working set back into Filters and runs
 * ApplyCommand, while Cancel rebuilds the working set from Filters. Tapping a
 * list-multiple-selection filter switches to a second presentation that edits a copy of that
 * filter held in ListMultipleSelectionContext. Apply or Cancel in that mode saves or cancels the
 * copy and leaves the mode; Apply also puts the copy back into FiltersCopy at the position of the
 * entry with the same Name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BoFiltersControl : ContentView
{
    /// <summary>
    /// Setting this runs FilterInputPropertyChanged, which rebuilds FiltersCopy; with TwoWay
    /// binding, the assignment in ApplyClicked also flows back to the binding source.
    /// </summary>
    public static readonly BindableProperty FiltersProperty =
        BindableProperty.Create("Filters",
           typeof(ObservableCollection<BaseFilter>), typeof(BoFiltersControl),
    new ObservableCollection<BaseFilter>(), BindingMode.TwoWay, propertyChanged: FilterInputPropertyChanged);


    public static readonly BindableProperty CancelCommandProperty =
        BindableProperty.Create("CancelCommand",
       typeof(ICommand), typeof(BoFiltersControl), null, BindingMode.TwoWay);

    public static readonly BindableProperty ApplyCommandProperty =
        BindableProperty.Create("ApplyCommand",
       typeof(ICommand), typeof(BoFiltersControl), null, BindingMode.TwoWay);

    /// <summary>
    /// OneWayToSource means the control pushes this flag out to the bound source and never reads it
    /// back.
    /// </summary>
    public static readonly BindableProperty IsFilterTamperedProperty =
        BindableProperty.Create("IsFilterTampered",
       typeof(bool), typeof(BoFiltersControl), false, BindingMode.OneWayToSource);

    public static readonly BindableProperty IsResetVisibleProperty =
        BindableProperty.Create("IsResetVisible",
        typeof(bool), typeof(BoFiltersControl), true, BindingMode.OneWayToSource);

    /// <summary>
    /// The working set that the UI edits; Filters only changes when Apply copies this back.
    /// </summary>
    public static readonly BindableProperty FiltersCopyProperty =
    BindableProperty.Create("FiltersCopy",
       typeof(ObservableCollection<BaseFilter>), typeof(BoFiltersControl),
    new ObservableCollection<BaseFilter>(), BindingMode.TwoWay);

    private bool _isDefaultPresentation;
    private ListMultipleSelectionFilter _listMultipleSelectionContext;

    public ObservableCollection<BaseFilter> Filters
    {
        get => (ObservableCollection<BaseFilter>)GetValue(FiltersProperty);
        set => SetValue(FiltersProperty, value);
    }

    public ICommand CancelCommand
    {
        get => (ICommand)GetValue(CancelCommandProperty);
        set => SetValue(CancelCommandProperty, value);
    }

    /// <summary>
    /// Forwards straight to the reset button's command instead of going through a BindableProperty.
    /// </summary>
    public ICommand ResetAllCommand
    {
        get => btResetAll.Command;
        set => btResetAll.Command = value;
    }

    public bool ResetAllVisible
    {
        get => btResetAll.IsVisible;
        set => btResetAll.IsVisible = value;
    }

    public ICommand ApplyCommand
    {
        get => (ICommand)GetValue(ApplyCommandProperty);
        set => SetValue(ApplyCommandProperty, value);
    }

    public bool IsFilterTampered
    {
        get => (bool)GetValue(IsFilterTamperedProperty);
        set => SetValue(IsFilterTamperedProperty, value);
    }

    public bool IsResetVisible
    {
        get => (bool)GetValue(IsResetVisibleProperty);
        set => SetValue(IsResetVisibleProperty, value);
    }

    public ObservableCollection<BaseFilter> FiltersCopy
    {
        get => (ObservableCollection<BaseFilter>)GetValue(FiltersCopyProperty);
        set => SetValue(FiltersCopyProperty, value);
    }

    private static void FilterInputPropertyChanged(BindableObject bindable, object oldValue,
        object newValue)
    {
        var control = (BoFiltersControl) bindable;
        var inputEvent = (ObservableCollection<BaseFilter>) newValue;
        control.FiltersCopy = control.CopyFilters(inputEvent);
        // Must run after FiltersCopy is replaced, because CheckIfTampered reads FiltersCopy.
        control.IsFilterTampered = control.CheckIfTampered();
        // A new filter set also closes any open list-multiple-selection editor.
        control.IsDefaultPresentation = true;
    }

    private void ResetAllVisiblePropertyChanged(BindableObject bindable, object oldValue,
        object newValue)
    {
        // Any exception from setting visibility is logged through PrintingService instead of being
        // thrown.
        try
        {
            btResetAll.IsVisible = (bool) newValue;
        }
        catch (Exception e)
        {
            PrintingService.PrintDebugInfo(e);
        }
    }

    /// <summary>
    /// When false, the list-multiple-selection editor is shown and Apply and Cancel act on
    /// ListMultipleSelectionContext instead of the whole set.
    /// </summary>
    public bool IsDefaultPresentation
    {
        get => _isDefaultPresentation;
        set
        {
            _isDefaultPresentation = value;
            OnPropertyChanged();
        }
    }

    public ListMultipleSelectionFilter ListMultipleSelectionContext
    {
        get => _listMultipleSelectionContext;
        set
        {
            _listMultipleSelectionContext = value;
            OnPropertyChanged();
        }
    }

    public BoFiltersControl()
    {
        IsDefaultPresentation = true;
        InitializeComponent();
    }

    /// <summary>
    /// The switch takes the first case that matches, so a subclass of a type listed earlier is
    /// copied by that type's Copy. An item that matches no case is dropped: an input of [DateRange,
    /// Toggle, other] gives a two-item copy.
    /// </summary>
    private ObservableCollection<BaseFilter> CopyFilters(
        ObservableCollection<BaseFilter> filters)
    {
        var copy = new ObservableCollection<BaseFilter>();
        foreach (var current in filters)
            switch (current)
            {
                case DateRangeFilter dateRangeFilter:
                    copy.Add(dateRangeFilter.Copy());
                    break;

                case MultiSelectionFilter multiSelectionFilter:
                    copy.Add(multiSelectionFilter.Copy());
                    break;

                case ListMultipleSelectionFilter listMultipleSelectionFilter:
                    copy.Add(listMultipleSelectionFilter.Copy());
                    break;

                case ListSelectionFilter listSelectionFilter:
                    copy.Add(listSelectionFilter.Copy());
                    break;

                case ValuesRangeFilter valuesRangeFilter:
                    copy.Add(valuesRangeFilter.Copy());
                    break;

                case ToggleFilter toggleFilter:
                    copy.Add(toggleFilter.Copy());
                    break;

                case ToggleMultiSelectionFilter toggleMultiSelectionFilter:
                    copy.Add(toggleMultiSelectionFilter.Copy());
                    break;
            }

        return copy;
    }

    private void ResetTapped(object sender, EventArgs e)
    {
        // Resets only the working set, so Filters stays as it was until Apply.
        foreach (var baseFilter in FiltersCopy) baseFilter.Reset();

        IsFilterTampered = false;
    }

    private void CancelClicked(object sender, EventArgs e)
    {
        Cancel();
    }

    public void Cancel()
    {
        if (IsDefaultPresentation)
        {
            // In the default mode, cancelling throws away edits by copying Filters again.
            FiltersCopy = CopyFilters(Filters);
            IsFilterTampered = CheckIfTampered();
        }
        else
        {
            // In the editor mode, cancelling only drops the edited copy and goes back to the full
            // list.
            IsDefaultPresentation = true;
            ListMultipleSelectionContext.Cancel();
            ListMultipleSelectionContext = null;
        }
    }

    private void ApplyClicked(object sender, EventArgs e)
    {
        if (IsDefaultPresentation)
        {
            // Copies again so Filters and FiltersCopy never share filter instances, and later
            // edits do not reach Filters.
            Filters = CopyFilters(FiltersCopy);
            IsFilterTampered = CheckIfTampered();
            Execute(ApplyCommand);
        }
        else
        {
            IsDefaultPresentation = true;
            ListMultipleSelectionContext.Save();
            // The match is by Name, and the copy goes back at the same index to keep the order.
            // For example, a match at index 2 is removed and the new copy is inserted at 2.
            var toBereplaced =
                FiltersCopy.FirstOrDefault(x => x.Name == ListMultipleSelectionContext.Name);
            var index = FiltersCopy.IndexOf(toBereplaced);
            FiltersCopy.Remove(toBereplaced);
            // Inserts a copy so the editor's object is not shared with the working set.
            FiltersCopy.Insert(index, ListMultipleSelectionContext.Copy());
            ListMultipleSelectionContext = null;
        }
    }

    private bool CheckIfTampered()
    {
        // True if any working filter reports being tampered; an empty set gives false.
        return FiltersCopy.Any(x => x.IsTampered);
    }

    private static void Execute(ICommand command)
    {
        // A null command is ignored; otherwise it runs only if CanExecute(null) allows it.
        if (command == null) return;
        if (command.CanExecute(null)) command.Execute(null);
    }

    private void ListMultipleSelection_Tapped(object sender, EventArgs e)
    {
        IsDefaultPresentation = false;
        // Edits a copy so that changes stay out of FiltersCopy until Apply puts them back.
        var context =
            ((sender as VisualElement).BindingContext as ListMultipleSelectionFilter).Copy();
        ListMultipleSelectionContext = context;
    }
}
