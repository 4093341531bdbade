/*
 * Builds the trip create/edit page in code. It binds the title, menu and popup state to the view
 * model, and lays out tappable driver and date fields above a submit button. A driver search popup
 * is set as the bottom content. The driver templates are added to the page resources before
 * FindResource reads them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CreateOrUpdateTripPage : BaseContentPage<CreateOrUpdateTripViewModel>
    {
        /// <summary>
        /// Serves as the binding source, so the top bar and popup bind to the page's
        /// BindingContext.DataContext.
        /// </summary>
        private CreateOrUpdateTripPage This;
        private Entry SearchEntry;

        private void InitializeComponent()
        {
            This = this;

            this.SetBinding(TitleProperty, "Title");
            this.SetBinding(ShowMenuCommandProperty, "ShowMenuCommand");
            this.SetBinding(IsMenuVisibleProperty, "IsMenuVisible");
            this.SetBinding(IsPopupVisibleProperty, "IsPopupVisible");
            SetValue(HideBackButtonProperty, false);
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            Resources.Add("DriverItemTemplate", new DataTemplate(CreateDriverItemView));
            Resources.Add("DriverItemSelectedTemplate", new DataTemplate(CreateDriverItemSelectedView));

            // Top bar
            var topBarGrid = new Grid { RowSpacing = 0 };
            topBarGrid.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: This));
            var titleLabel = new Label
            {
                AutomationId = "titleCreateOrUpdateTripPage",
                Style = (Style)FindResource("HeaderTitleLeft")
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            topBarGrid.Children.Add(titleLabel);
            SetValue(TopBarContentProperty, topBarGrid);

            // Main content
            var contentGrid = new Grid { RowSpacing = 0 };
            contentGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, Auto, Auto"));

            var scrollView = new ScrollView { BackgroundColor = Color.White };
            Grid.SetRow(scrollView, 0);

            var formLayout = new StackLayout
            {
                Padding = new Thickness(16, 0),
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            // Driver
            var driverSection = new StackLayout { Margin = new Thickness(0, 8) };
            var driverCaption = new Label { Style = (Style)FindResource("LabelSecondary") };
            driverCaption.SetDynamicResource(Label.FontSizeProperty, "FontSizeSmall");
            driverCaption.Text = Translate("Person");
            driverSection.Children.Add(driverCaption);

            var driverBorder = new SfBorder { Style = (Style)FindResource("SFBorderInputField") };
            driverBorder.SetValue(SfBorder.CornerRadiusProperty, new Thickness(4));
            var driverTap = new TapGestureRecognizer();
            driverTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowPopupCommand");
            driverBorder.GestureRecognizers.Add(driverTap);

            var driverRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16, 8)
            };
            var driverLabel = new Label
            {
                AutomationId = "entryDriver",
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("LabelSecondary")
            };
            driverLabel.SetDynamicResource(Label.FontSizeProperty, "FontSizeSmall");
            driverLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryDarkColor");
            driverLabel.SetBinding(Label.TextProperty, "SelectedDriverMessage");
            driverRow.Children.Add(driverLabel);

            var driverIcon = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)FindResource("IconFontArclight"),
                Text = "\uE850"
            };
            driverRow.Children.Add(driverIcon);
            driverBorder.Content = driverRow;
            driverSection.Children.Add(driverBorder);
            formLayout.Children.Add(driverSection);

            // Date
            var dateSection = new StackLayout { Margin = new Thickness(0, 8) };
            var dateCaption = new Label { Style = (Style)FindResource("LabelSecondary") };
            dateCaption.SetDynamicResource(Label.FontSizeProperty, "FontSizeSmall");
            dateCaption.Text = Translate("Date");
            dateSection.Children.Add(dateCaption);

            var dateBorder = new SfBorder { Style = (Style)FindResource("SFBorderInputField") };
            dateBorder.SetValue(SfBorder.CornerRadiusProperty, new Thickness(4));
            var dateTap = new TapGestureRecognizer();
            dateTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectDateCommand");
            dateBorder.GestureRecognizers.Add(dateTap);

            var dateRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16, 8)
            };
            var dateLabel = new Label
            {
                AutomationId = "entryTripDate",
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("LabelSecondary")
            };
            dateLabel.SetDynamicResource(Label.FontSizeProperty, "FontSizeSmall");
            dateLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryDarkColor");
            dateLabel.SetBinding(Label.TextProperty, "DateString");
            dateRow.Children.Add(dateLabel);

            var dateIcon = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)FindResource("IconFontArclight"),
                Text = "\uE850"
            };
            dateRow.Children.Add(dateIcon);
            dateBorder.Content = dateRow;
            dateSection.Children.Add(dateBorder);
            formLayout.Children.Add(dateSection);

            scrollView.Content = formLayout;
            contentGrid.Children.Add(scrollView);

            // Bottom buttons
            var buttonLayout = new StackLayout
            {
                Padding = (Thickness)FindResource("SpacingSize"),
                Style = (Style)FindResource("BaseStackLayout")
            };
            Grid.SetRow(buttonLayout, 2);

            var separator = new BoxView
            {
                Margin = new Thickness(-16, -16, -16, 8),
                Style = (Style)FindResource("Separator")
            };
            buttonLayout.Children.Add(separator);

            var confirmButton = new SfButton { AutomationId = "btnConfirm" };
            confirmButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(50));
            confirmButton.SetBinding(SfButton.CommandProperty, "SubmitCommand");
            confirmButton.Style = (Style)FindResource("MainButton");
            confirmButton.Text = Translate("Create");

            var disabledTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("CanEdit"),
                Value = "False"
            };
            disabledTrigger.Setters.Add(new Setter { Property = VisualElement.StyleProperty, Value = FindResource("ButtonDisabled") });
            disabledTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d });
            confirmButton.Triggers.Add(disabledTrigger);

            var editModeTrigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("IsEditMode"),
                Value = "True"
            };
            editModeTrigger.Setters.Add(new Setter { Property = SfButton.TextProperty, Value = Translate("Confirm") });
            confirmButton.Triggers.Add(editModeTrigger);

            buttonLayout.Children.Add(confirmButton);
            contentGrid.Children.Add(buttonLayout);

            Content = contentGrid;

            // Driver selection popup
            var popupView = new ContentView();
            popupView.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: This));

            var popupLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0
            };

            var popupHeader = new Grid { Margin = new Thickness(0, 0, 0, 16) };
            popupHeader.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *"));
            popupHeader.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto"));

            var closeLabel = new Label
            {
                AutomationId = "btnClose",
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (string)FindResource("FontArclight"),
                Text = "\uE85D"
            };
            Grid.SetColumn(closeLabel, 0);
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "DismissPopupCommand");
            closeLabel.GestureRecognizers.Add(closeTap);
            popupHeader.Children.Add(closeLabel);

            var popupTitle = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindResource("LabelMain"),
                Text = Translate("SelectPerson")
            };
            Grid.SetColumn(popupTitle, 1);
            popupHeader.Children.Add(popupTitle);
            popupLayout.Children.Add(popupHeader);

            var searchBorder = new SfBorder
            {
                Style = (Style)FindResource("SFBorderSearchbar"),
                Margin = new Thickness(0, 8)
            };
            searchBorder.SetValue(SfBorder.CornerRadiusProperty, new Thickness(4));

            var searchInputLayout = new SfTextInputLayout { Style = (Style)FindResource("InputLayoutSearch") };

            var searchIcon = new Label { Style = (Style)FindResource("LabelSearchbarIcon") };
            searchInputLayout.SetValue(SfTextInputLayout.LeadingViewProperty, searchIcon);

            var clearLabel = new Label
            {
                Style = (Style)FindResource("IconFontArclight"),
                Text = "\uE85D"
            };
            clearLabel.SetBinding(VisualElement.IsVisibleProperty, "IsClearButtonVisible");
            var clearTap = new TapGestureRecognizer();
            clearTap.SetBinding(TapGestureRecognizer.CommandProperty, "ClearCommand");
            clearLabel.GestureRecognizers.Add(clearTap);
            searchInputLayout.SetValue(SfTextInputLayout.TrailingViewProperty, clearLabel);

            SearchEntry = new Entry
            {
                StyleId = "SearchEntry",
                AutomationId = "entrySearchBar",
                IsEnabled = true,
                Placeholder = "Search",
                ReturnType = ReturnType.Search
            };
            SearchEntry.SetBinding(Entry.TextProperty, "SearchText");
            searchInputLayout.SetValue(SfTextInputLayout.InputViewProperty, SearchEntry);

            searchBorder.Content = searchInputLayout;
            popupLayout.Children.Add(searchBorder);

            var driverListView = new SfListView
            {
                HeightRequest = 500,
                AutoFitMode = AutoFitMode.DynamicHeight,
                SelectionBackgroundColor = Color.Transparent
            };
            driverListView.SetBinding(SfListView.ItemsSourceProperty, "FilteredDriverItems");
            driverListView.SetBinding(SfListView.SelectedItemProperty, "SelectedDriver");
            driverListView.SelectedItemTemplate = (DataTemplate)FindResource("DriverItemSelectedTemplate");
            driverListView.ItemTemplate = (DataTemplate)FindResource("DriverItemTemplate");
            popupLayout.Children.Add(driverListView);

            popupView.Content = popupLayout;
            SetValue(BottomContentProperty, popupView);
        }

        private object FindResource(string key)
        {
            // Page resources win over application resources, and a missing key returns null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Each driver row view comes from a loader that is given this page as its parent.
        /// </summary>
        private object CreateDriverItemView() => new DriverItemTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate();

        private object CreateDriverItemSelectedView() => new DriverItemSelectedTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate();

        private static string Translate(string key)
        {
            // No service provider is passed, so the key is translated without any target context.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
