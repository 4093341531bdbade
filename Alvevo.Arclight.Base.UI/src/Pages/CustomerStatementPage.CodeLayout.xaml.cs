/*
 * Builds the customer statement page's whole view tree in code and connects it to the view model
 * only through bindings, with no event handlers. The constructor runs InitializeComponent and then
 * BuildLayout. BuildLayout makes a header of labels and buttons, a three-column grid of statement
 * lists from CreateStatementList, and a popup overlay, then places them all in a two-row root
 * grid. Each binding path comes from nameof on CustomerStatementViewModel and resolves against the
 * page's binding context, so renaming a view model property carries over at compile time.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    using Alvevo.Arclight.Base.Core.ViewModels;
    using MvvmCross.Forms.Presenters.Attributes;
    using Xamarin.CommunityToolkit.Converters;

    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CustomerStatementPage : BaseContentPage<CustomerStatementViewModel>
    {
        public CustomerStatementPage()
        {
            InitializeComponent();
            // BuildLayout must run after InitializeComponent, because its final assignment to
            // Content replaces any content set before it.
            BuildLayout();
        }

        private void BuildLayout()
        {
            this.SetBinding(TitleProperty, nameof(CustomerStatementViewModel.Title));

            var popupTitleLabel = new Label { FontAttributes = FontAttributes.Bold };
            popupTitleLabel.SetBinding(Label.TextProperty, nameof(CustomerStatementViewModel.Title));

            var selectedUserView = new ContentView();
            // Binding BindingContextProperty makes SelectedUser the context for this view's
            // subtree, so bindings added inside it resolve against the selected user, not the
            // page's view model.
            selectedUserView.SetBinding(BindingContextProperty, nameof(CustomerStatementViewModel.SelectedUser));

            var popup = new StackLayout { Children = { popupTitleLabel, selectedUserView } };
            popup.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomerStatementViewModel.IsPopupVisible), BindingMode.TwoWay);

            var showPopupButton = new Button();
            showPopupButton.SetBinding(Button.CommandProperty, nameof(CustomerStatementViewModel.ShowPopupCommand));

            var debtorCodeLabel = new Label();
            debtorCodeLabel.SetBinding(Label.TextProperty, nameof(CustomerStatementViewModel.DebtorCode));

            var lastSyncDateLabel = new Label();
            lastSyncDateLabel.SetBinding(Label.TextProperty, nameof(CustomerStatementViewModel.LastSync), BindingMode.TwoWay);

            var lastSyncTimeLabel = new Label();
            lastSyncTimeLabel.SetBinding(Label.TextProperty, nameof(CustomerStatementViewModel.LastSync), BindingMode.TwoWay);

            var creditHeader = new Grid();
            // The credit header, separator, limit view and terms label all follow the same
            // IsCreditTermsAndLimitVisible flag, so they show or hide as one group.
            creditHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomerStatementViewModel.IsCreditTermsAndLimitVisible), BindingMode.TwoWay);

            var creditSeparator = new BoxView { HeightRequest = 1 };
            creditSeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomerStatementViewModel.IsCreditTermsAndLimitVisible), BindingMode.TwoWay);

            var creditLimitView = new ContentView();
            creditLimitView.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomerStatementViewModel.IsCreditTermsAndLimitVisible), BindingMode.TwoWay);

            var creditTermsLabel = new Label();
            creditTermsLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomerStatementViewModel.IsCreditTermsAndLimitVisible), BindingMode.TwoWay);
            creditTermsLabel.SetBinding(Label.TextProperty, nameof(CustomerStatementViewModel.CreditTerms));

            var generatePdfButton = new Button();
            generatePdfButton.SetBinding(Button.CommandProperty, nameof(CustomerStatementViewModel.GeneratePdfCommand));

            var monthlyStatementButton = new Button();
            monthlyStatementButton.SetBinding(Button.CommandProperty, nameof(CustomerStatementViewModel.GoToMonthlyStatementCommand));

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(CustomerStatementViewModel.IsBusy), BindingMode.TwoWay);
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomerStatementViewModel.IsBusy), BindingMode.TwoWay);

            var header = new StackLayout
            {
                Children =
                {
                    showPopupButton,
                    debtorCodeLabel,
                    lastSyncDateLabel,
                    lastSyncTimeLabel,
                    creditHeader,
                    creditSeparator,
                    creditLimitView,
                    creditTermsLabel,
                    generatePdfButton,
                    monthlyStatementButton,
                    busyIndicator
                }
            };

            var lists = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // Children.Add takes the column first, then the row. Items goes in column 0, Invoices
            // in 1 and CreditNotes in 2. With three Star columns the width is split evenly, so a
            // 900-unit-wide grid gives each list 300.
            lists.Children.Add(CreateStatementList(nameof(CustomerStatementViewModel.Items), nameof(CustomerStatementViewModel.HasItems)), 0, 0);
            lists.Children.Add(CreateStatementList(nameof(CustomerStatementViewModel.Invoices), nameof(CustomerStatementViewModel.HasInvoices)), 1, 0);
            lists.Children.Add(CreateStatementList(nameof(CustomerStatementViewModel.CreditNotes), nameof(CustomerStatementViewModel.HasCreditNotes)), 2, 0);

            // The Auto row takes only the header's height, and the Star row gives all remaining
            // height to the lists.
            var root = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            root.Children.Add(header, 0, 0);
            root.Children.Add(lists, 0, 1);
            // The popup is added last so that it draws above the header and lists, since later
            // Grid children render on top. Spanning two rows lets it cover the whole page while
            // IsPopupVisible is true.
            root.Children.Add(popup, 0, 0);
            Grid.SetRowSpan(popup, 2);

            Content = root;
        }

        /// <summary>
        /// Wraps a list and an empty placeholder that overlap in one grid cell. The flag at
        /// hasItemsPath shows exactly one of them: when it is true the list shows, and when it is
        /// false the placeholder shows.
        /// </summary>
        private static View CreateStatementList(string itemsPath, string hasItemsPath)
        {
            var listView = new ListView();
            listView.SetBinding(VisualElement.IsVisibleProperty, hasItemsPath);
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, itemsPath, BindingMode.TwoWay);

            var emptyView = new ContentView();
            // Each call creates its own InvertedBoolConverter, so the three lists do not share a
            // converter instance.
            emptyView.SetBinding(VisualElement.IsVisibleProperty, hasItemsPath, converter: new InvertedBoolConverter());

            var container = new Grid();
            container.Children.Add(listView);
            container.Children.Add(emptyView);

            var refreshView = new RefreshView { Content = container };
            // All three lists bind the same ReloadCommand and IsRefreshing, so pulling any one of
            // them starts the same reload and shows the refresh indicator on all three. With
            // TwoWay, the pull sets IsRefreshing to true, and the view model has to set it back to
            // false to stop the indicator.
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(CustomerStatementViewModel.ReloadCommand));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(CustomerStatementViewModel.IsRefreshing), BindingMode.TwoWay);

            return refreshView;
        }
    }
}
