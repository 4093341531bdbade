/*
 * Binds the order-prompting catalog page to its view model in code once the XAML has loaded. Each
 * visual property or command of the filter bar, search entry, list view and floating location
 * panel is bound by name to a view model member. No binding sets a source, so all of them resolve
 * against the BindingContext the page holds, and a new context rebinds them together. The names
 * come from nameof, so renaming a view model member breaks the build instead of silently leaving a
 * binding empty.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Controls;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage= true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPromptingCatalogPage : BaseContentPage<OrderPromptingCatalogViewModel>
    {
        public OrderPromptingCatalogPage()
        {
            // This must run first because it creates the named elements from XAML, and each
            // SetBinding below would hit a null field without it.
            InitializeComponent();

            // The same Title member also feeds the filter bar's title below, so both always show
            // the same text.
            this.SetBinding(Page.TitleProperty, nameof(OrderPromptingCatalogViewModel.Title));

            boFilters.SetBinding(BoFiltersControl.IsMenuVisibleProperty, nameof(OrderPromptingCatalogViewModel.IsMenuVisible));
            boFilters.SetBinding(BoFiltersControl.IsPopupVisibleProperty, nameof(OrderPromptingCatalogViewModel.IsPopupVisible));
            boFilters.SetBinding(BoFiltersControl.ShowMenuCommandProperty, nameof(OrderPromptingCatalogViewModel.ShowMenuCommand));
            boFilters.SetBinding(BoFiltersControl.TitleProperty, nameof(OrderPromptingCatalogViewModel.Title));
            boFilters.SetBinding(BoFiltersControl.IsSelectUserVisibleProperty, nameof(OrderPromptingCatalogViewModel.IsSelectUserVisible));
            boFilters.SetBinding(BoFiltersControl.SwitchUsersCommandProperty, nameof(OrderPromptingCatalogViewModel.SwitchUsersCommand));
            boFilters.SetBinding(BoFiltersControl.SelectedUserProperty, nameof(OrderPromptingCatalogViewModel.SelectedUser));
            boFilters.SetBinding(BoFiltersControl.ShowPopupCommandProperty, nameof(OrderPromptingCatalogViewModel.ShowPopupCommand));
            boFilters.SetBinding(BoFiltersControl.CanSelectFromLocationProperty, nameof(OrderPromptingCatalogViewModel.CanSelectFromLocation));
            boFilters.SetBinding(BoFiltersControl.ToggleLocationCommandProperty, nameof(OrderPromptingCatalogViewModel.ToggleLocationCommand));

            // The background and the panel share one flag, so they appear and disappear together,
            // and the filter bar reads the same flag further down.
            FloatPanelBg.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderPromptingCatalogViewModel.IsLocationVisible));
            FloatPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderPromptingCatalogViewModel.IsLocationVisible));

            boFilters.SetBinding(BoFiltersControl.ToggleSearchCommandProperty, nameof(OrderPromptingCatalogViewModel.ToggleSearchCommand));
            // IsSearchVisible also drives the entry's IsEnabled below, so a hidden entry stops
            // taking input as well.
            searchEntry.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderPromptingCatalogViewModel.IsSearchVisible));
            boFilters.SetBinding(BoFiltersControl.IsSearchVisibleProperty, nameof(OrderPromptingCatalogViewModel.IsSearchVisible));
            boFilters.SetBinding(BoFiltersControl.CloseAllCatalogPagesCommandProperty, nameof(OrderPromptingCatalogViewModel.CloseAllCatalogPagesCommand));

            // The list's busy indicator follows IsRefreshing, while a reload itself starts through
            // the filter bar's ReloadCommand.
            listView.SetBinding(SfListView.IsBusyProperty, nameof(OrderPromptingCatalogViewModel.IsRefreshing));
            boFilters.SetBinding(BoFiltersControl.ReloadCommandProperty, nameof(OrderPromptingCatalogViewModel.ReloadCommand));

            boFilters.SetBinding(BoFiltersControl.IsLocationVisibleProperty, nameof(OrderPromptingCatalogViewModel.IsLocationVisible));
            boFilters.SetBinding(BoFiltersControl.SelectFromLocationCommandProperty, nameof(OrderPromptingCatalogViewModel.SelectFromLocationCommand));
            boFilters.SetBinding(BoFiltersControl.FromLocationNameProperty, nameof(OrderPromptingCatalogViewModel.FromLocationName));
            searchEntry.SetBinding(VisualElement.IsEnabledProperty, nameof(OrderPromptingCatalogViewModel.IsSearchVisible));
            boFilters.SetBinding(BoFiltersControl.ToggleSearchModeCommandProperty, nameof(OrderPromptingCatalogViewModel.ToggleSearchModeCommand));
            boFilters.SetBinding(BoFiltersControl.SearchModeDisplayProperty, nameof(OrderPromptingCatalogViewModel.SearchModeDisplay));
            boFilters.SetBinding(BoFiltersControl.ScanBarcodeCommandProperty, nameof(OrderPromptingCatalogViewModel.ScanBarcodeCommand));
            boFilters.SetBinding(BoFiltersControl.IsSearchingProperty, nameof(OrderPromptingCatalogViewModel.IsSearching));

            // Pressing return runs SearchCommand, and because Entry.Text binds two-way by default,
            // SearchText is kept current as the user types and holds the entered text when the
            // command runs.
            searchEntry.SetBinding(Entry.ReturnCommandProperty, nameof(OrderPromptingCatalogViewModel.SearchCommand));
            searchEntry.SetBinding(Entry.TextProperty, nameof(OrderPromptingCatalogViewModel.SearchText));

            // Each binding targets its own property, so the order of these calls after
            // InitializeComponent does not change the result.
            boFilters.SetBinding(BoFiltersControl.DisplayCartLineItemQuantityProperty, nameof(OrderPromptingCatalogViewModel.DisplayCartLineItemQuantity));
        }
    }
}
