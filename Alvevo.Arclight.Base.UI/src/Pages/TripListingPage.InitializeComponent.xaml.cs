/*
 * Builds the trip list page in code, binding to its view model: a search entry with a busy bar, a
 * pull-to-refresh list of FilteredTrips using a row template, and a floating add-trip button.
 */
using System;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripListingPage : BaseContentPage<TripListingViewModel>
    {
        private TripListingPage This;
        private Entry SearchEntry;

        public TripListingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The row template goes into Resources first because the list view reads it back by key
        /// further down.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;

            SetBinding(TitleProperty, new Binding("Title"));
            SetBinding(ShowMenuCommandProperty, new Binding("ShowMenuCommand"));
            SetBinding(IsMenuVisibleProperty, new Binding("IsMenuVisible"));
            SetBinding(IsPopupVisibleProperty, new Binding("IsPopupVisible"));
            HideBackButton = false;
            IsTopBarVisible = true;
            NavigationPage.SetHasNavigationBar(this, false);

            Resources.Add("TripListTemplate", new DataTemplate(() =>
            {
                var innerGrid = new Grid
                {
                    Padding = 0,
                    RowSpacing = 4,
                    ColumnSpacing = 10,
                    RowDefinitions = { new RowDefinition { Height = 68 } },
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 48 } }
                };
                innerGrid.ColumnSpacing = 0;

                #region Card

                var viewIndicator = new BoxView();
                var tapGestureRecognizerIndicator = new TapGestureRecognizer();
                tapGestureRecognizerIndicator.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext." + nameof(TripListingViewModel.IndicatorViewIsReadTapped), source: this));
                tapGestureRecognizerIndicator.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".", BindingMode.TwoWay));
                viewIndicator.GestureRecognizers.Add(tapGestureRecognizerIndicator);


                viewIndicator.SetBinding(View.IsVisibleProperty, new Binding("IsRead"));
                viewIndicator.SetBinding(View.BackgroundColorProperty, new Binding("IsRead", Xamarin.Forms.BindingMode.Default, IsReadBoolToColorConverter.Instance, null, null, null));

                var viewTopSpace = new BoxView();

                #endregion
                var sFTrip = new SfButton
                {
                    BackgroundColor = Color.Transparent,
                    Text = "\uE86B",
                    FontSize = 20,
                    Margin = new Thickness(0,0,15,0),
                };
                sFTrip.SetBinding(SfButton.TextColorProperty, new Binding("TripStatus", Xamarin.Forms.BindingMode.Default, TripStatusLabelColorConverter.Instance, null, null, null));
                sFTrip.SetBinding(SfButton.CommandProperty, new Binding($"BindingContext.{nameof(TripListingViewModel.TripTappedCommand)}", source: this));
                sFTrip.SetBinding(SfButton.CommandParameterProperty, new Binding("."));

                sFTrip.FontFamily = (string)Application.Current.Resources["FontArclight"];

                if (Device.RuntimePlatform != Device.iOS)
                {
                    innerGrid.Children.Add(viewIndicator, 0, 0);
                    innerGrid.Children.Add(viewTopSpace, 0, 0);
                    Grid.SetColumnSpan(viewIndicator, 3);
                }
                innerGrid.Children.Add(sFTrip, 2, 0);

                Grid.SetRow(viewIndicator, 0);
                Grid.SetRow(viewTopSpace, 0);
                Grid.SetRow(sFTrip, 0);

                return innerGrid;
            }));

            #region TopBarContent

            var headerGrid = new Grid { RowSpacing = 0 };
            headerGrid.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: This));

            var headerLabel = new Label
            {
                AutomationId = "titleTripListingPage",
                Style = (Style)Application.Current.Resources["HeaderTitleLeft"]
            };
            headerLabel.SetBinding(Label.TextProperty, new Xamarin.Forms.Binding("Title"));

            headerGrid.Children.Add(headerLabel);

            TopBarContent = headerGrid;

            #endregion
            RelativeLayout relativeMain = new RelativeLayout { BackgroundColor = Color.White };

            var mainGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };

            #region Search bar button

            var gridSearch = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } },
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["BaseGrid"]
            };
            Grid.SetRow(gridSearch, 0);

            var borderSearch = new SfBorder { Style = (Style)Application.Current.Resources["SFBorderSearchbar"] };

            var inputLayoutSearch = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["InputLayoutSearch"]
            };

            var lblSearchIcon = new Label
            {
                Style = (Style)Application.Current.Resources["LabelSearchbarIcon"]
            };
            var searchIconGestureRecognizer = new TapGestureRecognizer();
            searchIconGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SearchCommand"));
            lblSearchIcon.GestureRecognizers.Add(searchIconGestureRecognizer);
            inputLayoutSearch.LeadingView = lblSearchIcon;

            var lblSearchEntryClearIcon = new Label
            {
                Style = (Style)Application.Current.Resources["IconFontArclight"],
                Text = "\uE85D"
            };
            lblSearchEntryClearIcon.SetBinding(Label.IsVisibleProperty, new Binding("IsClearButtonVisible"));
            var clearIconGestureRecognizer = new TapGestureRecognizer();
            clearIconGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClearCommand"));
            lblSearchEntryClearIcon.GestureRecognizers.Add(clearIconGestureRecognizer);

            inputLayoutSearch.TrailingView = lblSearchEntryClearIcon;

            var entrySearchBar = new Entry
            {
                AutomationId = "entrySearchBar",
                IsEnabled = true,
                Placeholder = "Search",
                ReturnType = ReturnType.Search
            };
            entrySearchBar.SetBinding(Entry.TextProperty, new Binding("SearchText", BindingMode.TwoWay));
            SearchEntry = entrySearchBar;

            inputLayoutSearch.InputView = entrySearchBar;

            borderSearch.Content = inputLayoutSearch;

            gridSearch.Children.Add(borderSearch);


            var btnFilter = new SfButton
            {
                AutomationId = "btnFilter",
                IsVisible = false,
                Style = (Style)Application.Current.Resources["ButtonSBUtility"],
                FontSize = (double)Application.Current.Resources["FontArclightSize"],
                Text = "\uE86B",
                Margin = new Thickness(-16, 0, 0, 0)
            };
            Grid.SetColumn(btnFilter, 1);

            gridSearch.Children.Add(btnFilter);

            #endregion
            #region Progress Indicator

            var progressIndicator = new SfLinearProgressBar();
            Grid.SetRow(progressIndicator, 1);
            progressIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));

            gridSearch.Children.Add(progressIndicator);

            #endregion
            mainGrid.Children.Add(gridSearch);

            #region SfListViCardTripeView

            var refreshView = new RefreshView();
            Grid.SetRow(refreshView, 1);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("ReloadCommand"));

            var cardsTripListView = new SfListView
            {
                Margin = new Thickness(16, 4),
                AutoFitMode = AutoFitMode.DynamicHeight,
                IsScrollBarVisible = true
            };
            cardsTripListView.SetBinding(SfListView.ItemsSourceProperty, new Binding("FilteredTrips"));

            cardsTripListView.ItemTemplate = Resources["TripListTemplate"] as DataTemplate;
            refreshView.Content = cardsTripListView;

            mainGrid.Children.Add(refreshView);

            #endregion
            #region FAB

            var btnAddTrip = new SfButton
            {
                AutomationId = "btnAddTrip",
                Style = (Style)Application.Current.Resources["ButtonRoundedDefault"],
                WidthRequest = 56,
                HeightRequest = 56,
                
                CornerRadius = 100,
                FontSize = 24,
                TextColor = Color.White,
                Text = "\uE84B"
            };
           
            btnAddTrip.SetDynamicResource(SfButton.BackgroundColorProperty, "PrimaryColor");
            btnAddTrip.FontFamily = (string)Application.Current.Resources["FontArclight"];
            btnAddTrip.SetBinding(SfButton.CommandProperty, new Binding("CreateTripCommand"));
            btnAddTrip.SetBinding(SfButton.IsVisibleProperty, new Binding("CanCreateTrips"));
            relativeMain.Children.Add(mainGrid);
            relativeMain.Children.Add(btnAddTrip, Constraint.RelativeToParent(parent => parent.Width - 72),
                Constraint.RelativeToParent(parent => parent.Height - 86),
                null,
                null);
            #endregion

            Content = relativeMain;
        }
    }
}
