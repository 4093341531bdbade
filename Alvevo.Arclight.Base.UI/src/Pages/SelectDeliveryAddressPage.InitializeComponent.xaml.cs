/*
 * Builds the page in code: a top bar with a title and an add button, a search field that runs the
 * search command once typing pauses, and a swipeable address list bound to the view model.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Pages;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SelectDeliveryAddressPage : BaseContentPage<SelectDeliveryAddressViewModel>
    {
        private void InitializeComponent()
        {
            This = this;

            SetBinding(TitleProperty, "Title");
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var deliveryAddressItemTemplateLoader = new DeliveryAddressItemTemplateLoader { root = this };
            var deliveryAddressItemTemplate = new DataTemplate(deliveryAddressItemTemplateLoader.LoadDataTemplate);
            deliveryAddressItemTemplateLoader.parentValues = new object[] { deliveryAddressItemTemplate, this };
            Resources.Add("DeliveryAddressItemTemplate", deliveryAddressItemTemplate);

            var deliveryAddressSelectedItemTemplateLoader = new DeliveryAddressSelectedItemTemplateLoader { root = this };
            var deliveryAddressSelectedItemTemplate = new DataTemplate(deliveryAddressSelectedItemTemplateLoader.LoadDataTemplate);
            deliveryAddressSelectedItemTemplateLoader.parentValues = new object[] { deliveryAddressSelectedItemTemplate, this };
            Resources.Add("DeliveryAddressSelectedItemTemplate", deliveryAddressSelectedItemTemplate);

            var topBar = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowSpacing = 0
            };
            topBar.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: This));

            var titleLabel = new Label
            {
                AutomationId = "titleSelectDeliveryAddressPage",
                Style = (Style)FindStaticResource("HeaderTitleLeft")
            };
            Grid.SetColumn(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, "Title");
            topBar.Children.Add(titleLabel);

            var addShippingAddressButton = new SfButton
            {
                AutomationId = "btnAddShippingAddress",
                FontFamily = (string)FindStaticResource("FontArclight"),
                FontSize = (double)FindStaticResource("FontArclightSize"),
                Style = (Style)FindStaticResource("HeaderButtonRight"),
                Text = "\uE84B"
            };
            Grid.SetColumn(addShippingAddressButton, 1);
            addShippingAddressButton.SetBinding(SfButton.CommandProperty, "AddShippingAddressCommand");
            addShippingAddressButton.SetBinding(VisualElement.IsVisibleProperty, "CanAddShippingAddress");
            topBar.Children.Add(addShippingAddressButton);

            SetValue(TopBarContentProperty, topBar);

            var searchIconLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelSearchbarIcon")
            };

            var clearSearchButton = new SfButton
            {
                Padding = new Thickness(1),
                AutomationId = "btnClearSearch",
                FontSize = 12,
                Style = (Style)FindStaticResource("ButtonSBUtility"),
                Text = "\uE85D"
            };
            clearSearchButton.SetBinding(SfButton.CommandProperty, "ClearSearchCommand");
            clearSearchButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("SearchText", converter: (IValueConverter)FindStaticResource("StringToVisibilityConverter")));

            var stoppedTypingBehavior = new UserStoppedTypingBehavior();
            stoppedTypingBehavior.SetBinding(UserStoppedTypingBehavior.CommandProperty, new Binding("SearchCommand", BindingMode.OneTime));
            stoppedTypingBehavior.SetBinding(UserStoppedTypingBehavior.StoppedTypingTimeThresholdProperty, "StoppedTypingTimeThreshold");

            var searchEntry = new Entry
            {
                AutomationId = "entrySearchBar",
                IsTextPredictionEnabled = false,
                ReturnType = ReturnType.Search
            };
            searchEntry.SetBinding(Entry.PlaceholderProperty, "SearchTextBoxPlaceHolder");
            searchEntry.SetBinding(Entry.TextProperty, "SearchText");
            searchEntry.Behaviors.Add(stoppedTypingBehavior);

            var searchInputLayout = new SfTextInputLayout
            {
                Style = (Style)FindStaticResource("InputLayoutSearch"),
                LeadingView = searchIconLabel,
                TrailingView = clearSearchButton,
                InputView = searchEntry
            };

            var searchBorder = new SfBorder
            {
                Style = (Style)FindStaticResource("SFBorderSearchbar"),
                Content = searchInputLayout
            };

            var listView = new SfListView
            {
                AllowSwiping = true,
                AutoFitMode = AutoFitMode.Height,
                ItemSpacing = new Thickness(0),
                ItemTemplate = deliveryAddressItemTemplate,
                SelectedItemTemplate = deliveryAddressSelectedItemTemplate,
                SelectionBackgroundColor = Color.Transparent,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            listView.SetBinding(SfListView.ItemsSourceProperty, "Items");
            listView.SetBinding(SfListView.SelectedItemProperty, "SelectedAddressItem");
            listView.SetBinding(SfListView.TapCommandProperty, "SelectDeliveryAddressCommand");
            listView.Behaviors.Add(new SfListViewAnimationBehavior());
            SelectDeliveryAddressListView = listView;

            var content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Style = (Style)FindStaticResource("BaseStackLayout")
            };
            content.Children.Add(searchBorder);
            content.Children.Add(listView);

            Content = content;
        }

        private object FindStaticResource(string key)
        {
            // Page resources are checked before application resources, so a page-level key shadows
            // an application one.
            if (Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
