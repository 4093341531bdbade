/*
 * Builds the page in code: a title top bar, a hidden search row, an item list templated and bound
 * to Items, and a Save button bound to ConfirmationCommand.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ShareOfShelfPage : BaseContentPage<ShareOfShelfViewModel>
    {
        private void InitializeComponent()
        {
            this.SetBinding(TitleProperty, "Title");
            SetValue(IsTopBarVisibleProperty, true);
            this.SetBinding(IsPopupVisibleProperty, "IsPopupVisible");
            NavigationPage.SetHasNavigationBar(this, false);

            var itemTemplateLoader = new ProductCheckItemTemplate { root = this };
            var shareOfShelfItemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { shareOfShelfItemTemplate, this };
            Resources.Add("shareOfShelfItemTemplate", shareOfShelfItemTemplate);

            var topBarGrid = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("2*, *"),
                RowSpacing = 0d
            };
            topBarGrid.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

            var titleLabel = new Label
            {
                AutomationId = "titleShareOfShelfPage",
                Style = FindStaticResource<Style>("HeaderTitleLeft")
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            topBarGrid.Children.Add(titleLabel);
            SetValue(TopBarContentProperty, topBarGrid);

            var mainGrid = new Grid
            {
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, *, auto"),
                RowSpacing = 0d,
                Style = FindStaticResource<Style>("BaseGrid")
            };

            var fetchingProgressBar = new SfLinearProgressBar
            {
                IsIndeterminate = true,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(fetchingProgressBar, 1);
            mainGrid.Children.Add(fetchingProgressBar);

            var searchRowGrid = new Grid
            {
                IsVisible = false,
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*"),
                ColumnSpacing = 0d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0d
            };
            Grid.SetRow(searchRowGrid, 0);

            var searchIconLabel = new Label
            {
                Style = FindStaticResource<Style>("LabelSearchbarIcon")
            };

            var trailingGrid = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("35, 35"),
                ColumnSpacing = 0d,
                WidthRequest = 80d
            };

            var clearSearch = new Label
            {
                AutomationId = "btnClearSearch",
                FontSize = 12d,
                IsVisible = true,
                Style = FindStaticResource<Style>("IconFontArclight"),
                Text = "\uE85D"
            };
            Grid.SetColumn(clearSearch, 0);
            trailingGrid.Children.Add(clearSearch);

            var barcodeIcon = new Label
            {
                IsVisible = true,
                AutomationId = "btnBarcodeScanner",
                Style = FindStaticResource<Style>("IconFontArclight"),
                Text = "\uE813"
            };
            Grid.SetColumn(barcodeIcon, 1);
            trailingGrid.Children.Add(barcodeIcon);

            var mainSearchBar = new Entry
            {
                AutomationId = "entrySearchBar",
                Placeholder = (string)new TranslateExtension { Text = "Search" }.ProvideValue(null),
                ReturnType = ReturnType.Search,
                Text = ""
            };

            var searchInputLayout = new SfTextInputLayout
            {
                Style = FindStaticResource<Style>("InputLayoutSearch"),
                LeadingView = searchIconLabel,
                TrailingView = trailingGrid,
                InputView = mainSearchBar
            };

            var searchBorder = new SfBorder
            {
                Style = FindStaticResource<Style>("SFBorderSearchbar"),
                Content = searchInputLayout
            };
            searchRowGrid.Children.Add(searchBorder);
            mainGrid.Children.Add(searchRowGrid);

            var itemsStack = new StackLayout
            {
                BackgroundColor = FindStaticResource<Color>("GreyBaseBackground"),
                Spacing = 0d
            };
            itemsStack.SetBinding(BindableLayout.ItemsSourceProperty, "Items");
            BindableLayout.SetItemTemplate(itemsStack, shareOfShelfItemTemplate);

            var itemsScrollView = new ScrollView
            {
                Content = itemsStack
            };
            Grid.SetRow(itemsScrollView, 1);
            mainGrid.Children.Add(itemsScrollView);

            var footerStack = new StackLayout
            {
                Padding = new Thickness(16d),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(footerStack, 2);

            footerStack.Children.Add(new BoxView
            {
                Margin = new Thickness(-16d, -16d, -16d, 8d),
                Style = FindStaticResource<Style>("Separator")
            });

            var saveButton = new SfButton
            {
                AutomationId = "btnSave",
                CornerRadius = new Thickness(50d),
                Style = FindStaticResource<Style>("MainButton"),
                Text = (string)new TranslateExtension { Text = "Save" }.ProvideValue(null),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            saveButton.SetBinding(SfButton.CommandProperty, new Binding("ConfirmationCommand", BindingMode.OneTime));
            footerStack.Children.Add(saveButton);
            mainGrid.Children.Add(footerStack);

            Content = mainGrid;
        }

        private static T FindStaticResource<T>(string key)
        {
            // Looks only in application-level resources, not in the page's own Resources
            // dictionary.
            return (T)Application.Current.Resources[key];
        }
    }
}
