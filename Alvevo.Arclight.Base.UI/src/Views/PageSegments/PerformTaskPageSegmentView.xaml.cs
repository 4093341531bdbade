/*
 * Builds the whole perform-task screen in code: a header, a search row and a pull-to-refresh body
 * stacked in one column, with three overlay panels layered over it. Every control is wired by
 * string-path bindings, where nameof only supplies the property name, and these resolve against
 * the BindingContext the view inherits. Visibility, text, spinners and commands therefore all come
 * from properties of one view model. The tree is composed bottom-up: leaf controls are created and
 * bound, added to their section, sections go into the page, and the finished grid is assigned to
 * Content last.
 */
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerformTaskPageSegmentView : BaseSimpleContentView
    {
        /// <summary>
        /// Besides locals, the constructor assigns four members declared outside this file (This,
        /// CheckIn, Camera, TripSummarySelection), so other code in the class can reach those
        /// specific controls once construction finishes.
        /// </summary>
        public PerformTaskPageSegmentView()
        {
            This = this;

            CheckIn = new Label();

            // The label is shown only while CanGenerateTripSummary is true; the same flag also
            // gates the menu grid bound at 141.
            CheckIn.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.CanGenerateTripSummary));

            var checkInTap = new TapGestureRecognizer();

            // No CommandParameter is bound for this tap, so ShowMenuCommand executes with a null
            // parameter.
            checkInTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PerformTaskViewModel.ShowMenuCommand));

            CheckIn.GestureRecognizers.Add(checkInTap);

            CheckIn.SetBinding(Label.TextProperty, nameof(PerformTaskViewModel.Title));

            var leftHeaderIconSection = new StackLayout { Orientation = StackOrientation.Horizontal };

            leftHeaderIconSection.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.IsCustomerAvatarVisible));

            var switchUserSection = new StackLayout { Orientation = StackOrientation.Horizontal };

            switchUserSection.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.CanSwitchUsers));

            var headerHost1Tap = new TapGestureRecognizer();

            headerHost1Tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PerformTaskViewModel.SwitchUsersCommand));

            switchUserSection.GestureRecognizers.Add(headerHost1Tap);

            var selectedUserView = new ContentView();

            // Binding BindingContext rather than a display property makes SelectedUser the context
            // for anything placed inside this ContentView, so its content binds to the user's
            // properties instead of the view model's.
            selectedUserView.SetBinding(BindingContextProperty, nameof(PerformTaskViewModel.SelectedUser));

            var loadingIndicator = new ActivityIndicator();

            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PerformTaskViewModel.IsLoading), BindingMode.TwoWay);

            switchUserSection.Children.Add(selectedUserView);

            switchUserSection.Children.Add(loadingIndicator);

            // In the horizontal header, children appear left to right in the order added below:
            // avatar section, title label, then the switch-user section.
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };

            header.Children.Add(leftHeaderIconSection);

            header.Children.Add(CheckIn);

            header.Children.Add(switchUserSection);

            var inventoryRequest = new StackLayout();

            inventoryRequest.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.IsInventoryRequestVisible));

            var tripSection = new StackLayout();

            tripSection.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.CanReadTrips));

            var lastTripDateTime = new Label();

            lastTripDateTime.SetBinding(Label.TextProperty, nameof(PerformTaskViewModel.LastTripDateTime), BindingMode.TwoWay);

            var tripSummaryButton = new Button { Text = "Trip Summary" };

            tripSummaryButton.SetBinding(Button.CommandProperty, nameof(PerformTaskViewModel.TripSummaryCommand));

            var startEndTripButton = new Button();

            startEndTripButton.SetBinding(Button.CommandProperty, nameof(PerformTaskViewModel.StartEndTripCommand));

            tripSection.Children.Add(lastTripDateTime);

            tripSection.Children.Add(tripSummaryButton);

            tripSection.Children.Add(startEndTripButton);

            var searchSection = new StackLayout { Orientation = StackOrientation.Horizontal };

            searchSection.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.IsSearchBarVisible));

            var removeSearch = new Label { Text = "Clear" };

            var removeSearchTap = new TapGestureRecognizer();

            removeSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PerformTaskViewModel.ClearSearchCommand));

            removeSearch.GestureRecognizers.Add(removeSearchTap);

            // The Clear label appears only when IsClearSearchButtonVisible is true, so
            // ClearSearchCommand can only be tapped while the view model allows it.
            removeSearch.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.IsClearSearchButtonVisible));

            var searchingIndicator = new ActivityIndicator();

            searchingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PerformTaskViewModel.IsSearching), BindingMode.TwoWay);

            var searchTextBox = new SearchBar { HorizontalOptions = LayoutOptions.FillAndExpand };

            // SearchCommand runs when the user submits from the search bar; typing alone only
            // pushes text into SearchText through the TwoWay binding on the next line.
            searchTextBox.SetBinding(SearchBar.SearchCommandProperty, nameof(PerformTaskViewModel.SearchCommand));

            searchTextBox.SetBinding(SearchBar.TextProperty, nameof(PerformTaskViewModel.SearchText), BindingMode.TwoWay);

            searchSection.Children.Add(searchTextBox);

            searchSection.Children.Add(searchingIndicator);

            searchSection.Children.Add(removeSearch);

            // Camera is an empty StackLayout placed last in the body; other code can fill it
            // through the member.
            Camera = new StackLayout();

            var body = new StackLayout();

            body.Children.Add(inventoryRequest);

            body.Children.Add(tripSection);

            body.Children.Add(Camera);

            // RefreshView's pull gesture works on scrollable content, so the body is wrapped in a
            // ScrollView before being handed over.
            var pullToRefreshView = new RefreshView { Content = new ScrollView { Content = body } };

            // Pulling sets IsRefreshing to true, which the TwoWay binding writes into IsReloading
            // while RefreshCommand runs; the spinner stays until the view model sets IsReloading
            // back to false.
            pullToRefreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(PerformTaskViewModel.IsReloading), BindingMode.TwoWay);

            pullToRefreshView.SetBinding(RefreshView.CommandProperty, nameof(PerformTaskViewModel.RefreshCommand));

            var popup = new ContentView();

            popup.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.IsMenuVisible), BindingMode.TwoWay);

            var popupTemplateGrid = new Grid { RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } },
                                               ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto } } };

            popupTemplateGrid.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.CanGenerateTripSummary));

            var btnTripSummary = new Button { Text = "Trip Summary" };

            btnTripSummary.SetBinding(Button.CommandProperty, nameof(PerformTaskViewModel.ShowTripSummaryPrintSelectionCommand));

            // The command parameter is the DismissPopupCommand object itself, so
            // ShowTripSummaryPrintSelectionCommand receives that command as its argument.
            btnTripSummary.SetBinding(Button.CommandParameterProperty, nameof(PerformTaskViewModel.DismissPopupCommand));

            popupTemplateGrid.Children.Add(btnTripSummary);

            popup.Content = popupTemplateGrid;

            var tripSummarySelectionPopup = new ContentView();

            tripSummarySelectionPopup.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.ShowTripSummarySelectionPopup), BindingMode.TwoWay);

            var popupDataTemplateGrid = new Grid { RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto },
                                                                                                  new RowDefinition { Height = GridLength.Auto } },
                                                   ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto } } };

            // The inner grid follows the same flag as its container bound at 155, so both toggle
            // together.
            popupDataTemplateGrid.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.ShowTripSummarySelectionPopup), BindingMode.TwoWay);

            TripSummarySelection = new StackLayout();

            TripSummarySelection.SetBinding(BindableLayout.ItemsSourceProperty, nameof(PerformTaskViewModel.TripSummarySelection));

            // The factory lambda runs once per item in the bound collection, creating a new
            // TripSummarySelectionItemView whose BindingContext is that item.
            BindableLayout.SetItemTemplate(TripSummarySelection, new DataTemplate(() => new TripSummarySelectionItemView()));

            var popupBodyScrollView = new ScrollView { Content = TripSummarySelection };

            // Only the list area hides when IsTripSummaryOutputEnabled is false; the footer sits
            // in its own row, so the Close button stays reachable.
            popupBodyScrollView.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.IsTripSummaryOutputEnabled), BindingMode.TwoWay);

            var popupFooter = new Grid { ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto },
                                                                                              new ColumnDefinition { Width = GridLength.Auto } } };

            var popupFooterTripSummary = new Button { Text = "Trip Summary" };

            popupFooterTripSummary.SetBinding(Button.CommandProperty, nameof(PerformTaskViewModel.ShowTripSummaryOutputSelectionCommand));

            var popupFooterClose = new Button { Text = "Close" };

            popupFooterClose.SetBinding(Button.CommandProperty, nameof(PerformTaskViewModel.DismissPopupCommand));

            Grid.SetColumn(popupFooterTripSummary, 0);

            Grid.SetColumn(popupFooterClose, 1);

            popupFooter.Children.Add(popupFooterTripSummary);

            popupFooter.Children.Add(popupFooterClose);

            // Both rows are Auto, so the list sits in row 0 above the footer in row 1, each sized
            // to its content.
            Grid.SetRow(popupBodyScrollView, 0);

            Grid.SetRow(popupFooter, 1);

            popupDataTemplateGrid.Children.Add(popupBodyScrollView);

            popupDataTemplateGrid.Children.Add(popupFooter);

            tripSummarySelectionPopup.Content = popupDataTemplateGrid;

            var popup1 = new ContentView();

            popup1.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.IsPopupVisible), BindingMode.TwoWay);

            var printGrid = new Grid { RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } },
                                       ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto },
                                                                                            new ColumnDefinition { Width = GridLength.Auto } } };

            printGrid.SetBinding(IsVisibleProperty, nameof(PerformTaskViewModel.IsPopupVisible), BindingMode.TwoWay);

            var printButton = new Button { Text = "Print" };

            printButton.SetBinding(Button.CommandProperty, nameof(PerformTaskViewModel.CreateTripSummaryPdfAsyncCommand));

            var printReceiptButton = new Button { Text = "Print Receipt" };

            printReceiptButton.SetBinding(Button.CommandProperty, nameof(PerformTaskViewModel.CreateTripSummaryReceiptAsyncCommand));

            // The grid's two Auto columns put Print and Print Receipt side by side, each as wide
            // as its text.
            Grid.SetColumn(printButton, 0);

            Grid.SetColumn(printReceiptButton, 1);

            printGrid.Children.Add(printButton);

            printGrid.Children.Add(printReceiptButton);

            popup1.Content = printGrid;

            var page = new StackLayout();

            page.Children.Add(header);

            page.Children.Add(searchSection);

            page.Children.Add(pullToRefreshView);

            // The root grid has no row or column definitions, so every child lands in cell 0,0 and
            // they overlap. Children added later draw on top, so the three popups cover the page
            // when visible and the add order below is the stacking order.
            var root = new Grid();

            root.Children.Add(page);

            root.Children.Add(popup);

            root.Children.Add(tripSummarySelectionPopup);

            root.Children.Add(popup1);

            // Content is set only after the tree is fully built, replacing whatever content the
            // view had before.
            Content = root;
        }
    }
}
