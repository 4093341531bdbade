/*
 * Builds the payment page segment's visual tree in code, with binding paths named after
 * PaymentViewModel members: a header, customer card, sync date, limit warnings, report buttons,
 * two tappable document rectangles, selection counts and a document list. Helper methods build the
 * repeated pieces: the rectangles, the count rows, tap commands and hide triggers. Popup is added
 * after the main layout in the same Grid cell, so it draws on top of it.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.CorePages;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class PaymentPageSegmentView : BaseSimpleContentView
    {
        public PaymentPageSegmentView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var menuButton = new Button { Text = "Menu" };
            HideWhenTrue(menuButton, nameof(PaymentViewModel.IsHidingBackButton));
            HideWhenTrue(menuButton, nameof(PaymentViewModel.IsDirect));
            menuButton.SetBinding(Button.CommandProperty, nameof(PaymentViewModel.ShowMenuCommand));

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleLabel.SetBinding(Label.TextProperty, nameof(PaymentViewModel.Title));

            var switchUsersButton = new Button { Text = "Switch" };
            switchUsersButton.SetBinding(Button.CommandProperty, nameof(PaymentViewModel.SwitchUsersCommand));

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { menuButton, titleLabel, switchUsersButton }
            };

            var selectedUserLabel = new Label { FontAttributes = FontAttributes.Bold };
            selectedUserLabel.SetBinding(Label.TextProperty, nameof(PaymentViewModel.SelectedUser));

            var debtorCodeLabel = new Label();

            var customerFrame = new Frame
            {
                Padding = new Thickness(10),
                Content = new StackLayout { Children = { selectedUserLabel, debtorCodeLabel } }
            };
            BindTapCommand(customerFrame, nameof(PaymentViewModel.ShowCustomerDetailsCommand));
            customerFrame.SetBinding(IsVisibleProperty, nameof(PaymentViewModel.IsSinglePaymentMode));

            debtorCodeLabel.SetBinding(Label.TextProperty, "SelectedUser.User.DebtorCode");

            var lastSyncDateLabel = new Label();
            lastSyncDateLabel.SetBinding(Label.TextProperty, nameof(PaymentViewModel.LastSync), stringFormat: "Last synced {0:dd MMM yyyy}");

            var lastSyncTimeLabel = new Label();
            lastSyncTimeLabel.SetBinding(Label.TextProperty, nameof(PaymentViewModel.LastSync), stringFormat: "{0:hh:mm tt}");

            var lastSyncLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { lastSyncDateLabel, lastSyncTimeLabel }
            };

            var overdueIcon = new Label { Text = "!", TextColor = Color.Red, FontAttributes = FontAttributes.Bold };
            overdueIcon.SetBinding(IsVisibleProperty, nameof(PaymentViewModel.IsOverdueLimitViolated));

            var overdueLabel = new Label { Text = "Overdue limit exceeded", TextColor = Color.Red };
            overdueLabel.SetBinding(IsVisibleProperty, nameof(PaymentViewModel.IsOverdueLimitViolated));

            var creditIcon = new Label { Text = "!", TextColor = Color.Red, FontAttributes = FontAttributes.Bold };
            creditIcon.SetBinding(IsVisibleProperty, nameof(PaymentViewModel.IsCreditLimitViolated));

            var creditLabel = new Label { Text = "Credit limit exceeded", TextColor = Color.Red };
            creditLabel.SetBinding(IsVisibleProperty, nameof(PaymentViewModel.IsCreditLimitViolated));

            var limitsLayout = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { overdueIcon, overdueLabel } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { creditIcon, creditLabel } }
                }
            };

            var defaultCreditTermsLabel = new Label();
            defaultCreditTermsLabel.SetBinding(Label.TextProperty, nameof(PaymentViewModel.DefaultCreditTermsText));

            var viewAgingReportButton = new Button { Text = "Ageing Report", HorizontalOptions = LayoutOptions.FillAndExpand };
            viewAgingReportButton.SetBinding(Button.CommandProperty, nameof(PaymentViewModel.ViewAgeingReportCommand));

            var goToStatementButton = new Button { Text = "Statement", HorizontalOptions = LayoutOptions.FillAndExpand };
            goToStatementButton.SetBinding(Button.CommandProperty, nameof(PaymentViewModel.GoToStatementPageCommand));

            var reportsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { viewAgingReportButton, goToStatementButton }
            };

            leftRectangle = CreateDocumentsRectangle(
                nameof(PaymentViewModel.ShowOweDocumentsCommand),
                nameof(PaymentViewModel.LeftRectangleTitle));

            rightRectangle = CreateDocumentsRectangle(
                nameof(PaymentViewModel.ShowHaveDocumentsCommand),
                nameof(PaymentViewModel.RightRectangleTitle));

            var rectanglesLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { leftRectangle, rightRectangle }
            };

            var addNewPaymentButton = new Button { Text = "Add New Payment" };
            addNewPaymentButton.SetBinding(Button.CommandProperty, nameof(PaymentViewModel.AddNewPaymentCommand));
            addNewPaymentButton.SetBinding(IsVisibleProperty, nameof(PaymentViewModel.IsAddNewPaymentsButtonVisible));

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PaymentViewModel.IsBusy));

            var listHeaderLabel = new Label { FontAttributes = FontAttributes.Bold };
            listHeaderLabel.SetBinding(Label.TextProperty, nameof(PaymentViewModel.ListHeaderText));

            var oweCountsLayout = CreateCountsLayout(
                nameof(PaymentViewModel.ShouldShowOweDocuments),
                nameof(PaymentViewModel.SelectedOweDocumentItemsCount),
                nameof(PaymentViewModel.OweDocumentItemsCount));

            var haveCountsLayout = CreateCountsLayout(
                nameof(PaymentViewModel.ShouldShowHaveDocuments),
                nameof(PaymentViewModel.SelectedHaveDocumentItemsCount),
                nameof(PaymentViewModel.HaveDocumentItemsCount));

            docsListView = new SfListView { VerticalOptions = LayoutOptions.FillAndExpand };

            Popup = new SfBorder();

            var mainLayout = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    header,
                    customerFrame,
                    lastSyncLayout,
                    limitsLayout,
                    defaultCreditTermsLabel,
                    reportsLayout,
                    rectanglesLayout,
                    addNewPaymentButton,
                    busyIndicator,
                    listHeaderLabel,
                    oweCountsLayout,
                    haveCountsLayout,
                    docsListView
                }
            };

            Content = new Grid
            {
                Children = { mainLayout, Popup }
            };
        }

        private static SfBorder CreateDocumentsRectangle(string commandPath, string titlePath)
        {
            var titleLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            var selectedIndicator = new BoxView { HeightRequest = 4, Color = Color.Accent };

            var rectangle = new SfBorder
            {
                CornerRadius = 8,
                BorderWidth = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    Children = { titleLabel, selectedIndicator }
                }
            };

            BindTapCommand(rectangle, commandPath);
            titleLabel.SetBinding(Label.TextProperty, titlePath);
            // Both rectangles bind their indicator to the same HasSelectedDocumentItems flag, so
            // the two indicators are always shown or hidden together.
            selectedIndicator.SetBinding(IsVisibleProperty, nameof(PaymentViewModel.HasSelectedDocumentItems));

            return rectangle;
        }

        private static StackLayout CreateCountsLayout(string visibilityPath, string selectedCountPath, string totalCountPath)
        {
            var selectedCountLabel = new Label();
            var totalCountLabel = new Label();

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { selectedCountLabel, totalCountLabel }
            };

            layout.SetBinding(IsVisibleProperty, visibilityPath);
            // For example, a selected count of 3 and a total of 10 display "3 selected" and "of
            // 10".
            selectedCountLabel.SetBinding(Label.TextProperty, selectedCountPath, stringFormat: "{0} selected");
            totalCountLabel.SetBinding(Label.TextProperty, totalCountPath, stringFormat: "of {0}");

            return layout;
        }

        private static void BindTapCommand(View view, string commandPath)
        {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            view.GestureRecognizers.Add(tapGesture);
        }

        private static void HideWhenTrue(VisualElement view, string path)
        {
            // While the bound value equals true, the setter forces IsVisible to false. When the
            // value changes, the trigger undoes the setter. Two triggers on one view hide it if
            // either flag is true.
            var trigger = new DataTrigger(view.GetType())
            {
                Binding = new Binding(path),
                Value = true
            };
            trigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            view.Triggers.Add(trigger);
        }
    }
}
