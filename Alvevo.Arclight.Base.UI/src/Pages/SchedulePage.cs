/*
 * Builds the schedule page in code: a title top bar, a header with date-navigation taps and a
 * calendar, a grouped customer list whose templates load on demand, and a customer-details bottom
 * panel.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Converters;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
using Syncfusion.ListView.XForms;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SchedulePage : BaseContentPage<ScheduleViewModel>
    {
        private SchedulePage This;
        private Label dateSelection;
        private SfCalendar calendar;
        private SfListView listView;
        private CustomerDetails customerDetails;

        /// <summary>
        /// Resources are added first so the customer template can use them; elements are registered
        /// by name last, keeping any StyleId already set.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("ScheduleHeaderDateConverter", new ScheduleHeaderDateConverter());

            var customersDataTemplate = new DataTemplate();
            var customersLoader = new CustomersTemplateLoader
            {
                parentValues = new object[] { customersDataTemplate, resources, this },
                root = this
            };
            ((IDataTemplate)customersDataTemplate).LoadTemplate = customersLoader.LoadDataTemplate;
            resources.Add("customersDataTemplate", customersDataTemplate);

            SetBinding(TitleProperty, new Binding("Title"));
            SetBinding(IsPopupVisibleProperty, new Binding("IsPopupVisible"));
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            // Top bar
            var topBar = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) }
                },
                RowSpacing = 0
            };
            topBar.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

            var titleLabel = new Label { Style = (Style)LookupResource("HeaderTitleLeft") };
            Grid.SetColumn(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            topBar.Children.Add(titleLabel);
            SetValue(TopBarContentProperty, topBar);

            // Content
            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                RowSpacing = 0
            };

            var headerGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 8),
                Background = (Brush)LookupResource("BoGradientBrush"),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0
            };

            var dateBar = new StackLayout
            {
                Padding = new Thickness(16, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            dateSelection = new Label
            {
                FontSize = 14,
                Style = (Style)LookupResource("LabelMain"),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            var goToSelectionTap = new TapGestureRecognizer();
            goToSelectionTap.Tapped += Tapped_GoToSelection;
            dateSelection.GestureRecognizers.Add(goToSelectionTap);
            dateBar.Children.Add(dateSelection);

            var prevWeekLabel = new Label
            {
                Padding = new Thickness(4, 8),
                Style = (Style)LookupResource("IconFontArclight"),
                Text = "\uE85B",
                TextColor = Color.White
            };
            var prevWeekTap = new TapGestureRecognizer();
            prevWeekTap.Tapped += Tapped_PrevWeek;
            prevWeekLabel.GestureRecognizers.Add(prevWeekTap);
            dateBar.Children.Add(prevWeekLabel);

            var nextWeekLabel = new Label
            {
                Padding = new Thickness(4, 8),
                Style = (Style)LookupResource("IconFontArclight"),
                Text = "\uE85C",
                TextColor = Color.White
            };
            var nextWeekTap = new TapGestureRecognizer();
            nextWeekTap.Tapped += Tapped_NextWeek;
            nextWeekLabel.GestureRecognizers.Add(nextWeekTap);
            dateBar.Children.Add(nextWeekLabel);

            var todayButton = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            var goToTodayTap = new TapGestureRecognizer();
            goToTodayTap.Tapped += Tapped_GoToToday;
            todayButton.GestureRecognizers.Add(goToTodayTap);

            var todayLabel = new Label
            {
                AutomationId = "btnToday",
                Style = (Style)LookupResource("LabelMain"),
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Today" }).ProvideValue(null),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            todayButton.Children.Add(todayLabel);

            var todayIcon = new Label
            {
                FontSize = 18,
                Style = (Style)LookupResource("IconFontArclight"),
                Text = "\uE862",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            todayButton.Children.Add(todayIcon);

            dateBar.Children.Add(todayButton);
            headerGrid.Children.Add(dateBar);

            calendar = new SfCalendar { Style = (Style)LookupResource("Calendar") };
            Grid.SetRow(calendar, 2);
            calendar.MonthViewSettings = new MonthViewSettings
            {
                CurrentMonthBackgroundColor = Color.Transparent,
                DayHeaderBackgroundColor = Color.Transparent,
                HeaderBackgroundColor = Color.Transparent,
                TodayBorderColor = Color.White,
                TodaySelectionBackgroundColor = Color.AliceBlue,
                TodaySelectionTextColor = (Color)LookupResource("ArcLightBlue"),
                TodayTextColor = Color.White,
                HeaderFontFamily = "Montserrat-SemiBold",
                HeaderFontSize = 14,
                DayHeaderFontFamily = "Montserrat-Medium",
                DayHeaderFontSize = 10,
                DayCellFontFamily = "Montserrat-SemiBold",
                DayFontSize = 14
            };
            headerGrid.Children.Add(calendar);
            mainGrid.Children.Add(headerGrid);

            listView = new SfListView
            {
                AutoFitMode = AutoFitMode.DynamicHeight,
                BackgroundColor = (Color)LookupResource("GreyBaseBackground"),
                IsScrollBarVisible = true,
                ItemTemplate = customersDataTemplate
            };
            Grid.SetRow(listView, 1);
            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("GroupedItems"));
            listView.SetBinding(SfListView.LoadMoreCommandParameterProperty, new Binding(".", source: listView));
            listView.LoadMoreOption = LoadMoreOption.AutoOnScroll;
            listView.SelectionBackgroundColor = Color.Transparent;
            listView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;

            var groupHeaderTemplate = new DataTemplate();
            var groupHeaderLoader = new GroupHeaderTemplateLoader
            {
                parentValues = new object[] { groupHeaderTemplate, listView, mainGrid, this },
                root = this
            };
            ((IDataTemplate)groupHeaderTemplate).LoadTemplate = groupHeaderLoader.LoadDataTemplate;
            listView.GroupHeaderTemplate = groupHeaderTemplate;

            var headerTemplate = new DataTemplate();
            var headerLoader = new HeaderTemplateLoader
            {
                parentValues = new object[] { headerTemplate, listView, mainGrid, this },
                root = this
            };
            ((IDataTemplate)headerTemplate).LoadTemplate = headerLoader.LoadDataTemplate;
            listView.HeaderTemplate = headerTemplate;

            var footerTemplate = new DataTemplate();
            var footerLoader = new FooterTemplateLoader
            {
                parentValues = new object[] { footerTemplate, listView, mainGrid, this },
                root = this
            };
            ((IDataTemplate)footerTemplate).LoadTemplate = footerLoader.LoadDataTemplate;
            listView.FooterTemplate = footerTemplate;

            mainGrid.Children.Add(listView);
            Content = mainGrid;

            // Bottom content
            var bottomGrid = new Grid();
            bottomGrid.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

            customerDetails = new CustomerDetails();
            customerDetails.SetBinding(CustomerDetails.SelectedUserItemViewModelProperty, new Binding("SelectedCustomerToViewInfo"));
            bottomGrid.Children.Add(customerDetails);
            SetValue(BottomContentProperty, bottomGrid);

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            foreach (var (name, element) in new (string, Element)[]
            {
                ("This", this),
                ("dateSelection", dateSelection),
                ("calendar", calendar),
                ("listView", listView),
                ("customerDetails", customerDetails)
            })
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }
        }

        /// <summary>
        /// Page resources take precedence over application resources for the same key; a key found
        /// in neither returns null.
        /// </summary>
        private object LookupResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
