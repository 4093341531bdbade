/*
 * Builds the whole register screen in code and ties each control to a RegisterViewModel property
 * or command by name, so the page itself keeps no form state. The constructor runs
 * InitializeComponent before BuildLayout, so anything set up from XAML exists first and
 * BuildLayout then replaces the page Content. The layout is a Grid holding a vertical stack (top
 * bar, scrollable form, bottom button bar) with three overlay views added after it. Several
 * members such as the InitialLoadingPanel views, checkBox and btOk are assigned here rather than
 * declared as locals, so other code in the class can reach them.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : BaseContentPage<RegisterViewModel>
    {
        public RegisterPage()
        {
            InitializeComponent();
            BuildLayout();
        }

        private void BuildLayout()
        {
            This = this;

            // Title
            this.SetBinding(TitleProperty, nameof(RegisterViewModel.Title));

            var root = new Grid();
            // The page's popup flag follows the view model's IsPopupVisible both ways.
            this.SetBinding(IsPopupVisibleProperty, nameof(RegisterViewModel.IsPopupVisible), BindingMode.TwoWay);

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, nameof(RegisterViewModel.Title));
            // The top bar shows the same Title value that is bound to the page title above.
            InitialLoadingPanelBgTopBar = new StackLayout { Children = { titleLabel } };

            // Name
            var firstNameTextLabel = new Label();
            firstNameTextLabel.SetBinding(Label.TextProperty, nameof(RegisterViewModel.FirstNameText));

            var firstNameEntry = new Entry();
            firstNameEntry.SetBinding(Entry.TextProperty, nameof(RegisterViewModel.FirstName), BindingMode.TwoWay);

            var lastNameEntry = new Entry();
            lastNameEntry.SetBinding(Entry.TextProperty, nameof(RegisterViewModel.LastName), BindingMode.TwoWay);
            var lastNamePanel = new StackLayout { Children = { lastNameEntry } };
            // Hiding the panel leaves the entry's two-way binding in place, so LastName keeps
            // whatever value it already holds.
            lastNamePanel.SetBinding(VisualElement.IsVisibleProperty, nameof(RegisterViewModel.IsLastNameVisible));

            // Phone
            var regionPicker = new Picker();
            regionPicker.SetBinding(Picker.ItemsSourceProperty, nameof(RegisterViewModel.Regions));
            // The picker shows a selection only when SelectedRegion is one of the items in
            // Regions; any other value leaves it with no selected item.
            regionPicker.SetBinding(Picker.SelectedItemProperty, nameof(RegisterViewModel.SelectedRegion), BindingMode.TwoWay);

            var phoneEntry = new Entry();
            phoneEntry.SetBinding(Entry.TextProperty, nameof(RegisterViewModel.PhoneNumber), BindingMode.TwoWay);

            // Email
            var emailEntry = new Entry();
            emailEntry.SetBinding(Entry.TextProperty, nameof(RegisterViewModel.Email), BindingMode.TwoWay);

            // Referral code
            var referralCodeEntry = new Entry();
            referralCodeEntry.SetBinding(Entry.TextProperty, nameof(RegisterViewModel.ReferralCode), BindingMode.TwoWay);

            // Terms and conditions
            var termsLabel = new Label();
            termsLabel.SetBinding(Label.TextProperty, nameof(RegisterViewModel.TermAndConditions));

            checkBox = new SfCheckBox();
            checkBox.SetBinding(SfCheckBox.IsCheckedProperty, nameof(RegisterViewModel.Agreed), BindingMode.TwoWay);

            var termsTap = new TapGestureRecognizer();
            // No CommandParameter is set, so ClickURLCommand receives null when the terms label is
            // tapped.
            termsTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(RegisterViewModel.ClickURLCommand));
            termsLabel.GestureRecognizers.Add(termsTap);

            // Support
            var supportWhatsAppButton = new SfButton();
            supportWhatsAppButton.SetBinding(VisualElement.IsVisibleProperty, nameof(RegisterViewModel.IsSupportWhatsAppButtonVisible));
            supportWhatsAppButton.SetBinding(SfButton.CommandProperty, nameof(RegisterViewModel.ClickSupportWhatsappCommand));

            var form = new StackLayout
            {
                Children =
                {
                    firstNameTextLabel,
                    firstNameEntry,
                    lastNamePanel,
                    regionPicker,
                    phoneEntry,
                    emailEntry,
                    referralCodeEntry,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { checkBox, termsLabel } },
                    supportWhatsAppButton
                }
            };

            // Already registered
            var alreadyRegisteredPopup = new ContentView();
            // TwoWay lets a visibility change made on the view flow back into the view model flag.
            alreadyRegisteredPopup.SetBinding(VisualElement.IsVisibleProperty, nameof(RegisterViewModel.IsAlreadyRegisteredPopupVisible), BindingMode.TwoWay);

            var successfullyRegisteredPanel = new ContentView();
            successfullyRegisteredPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(RegisterViewModel.IsSuccessfullyRegistered), BindingMode.TwoWay);

            var alreadyRegisteredTitleLabel = new Label();
            alreadyRegisteredTitleLabel.SetBinding(Label.TextProperty, nameof(RegisterViewModel.AlreadyRegisteredTitle), BindingMode.TwoWay);

            var alreadyRegisteredDescriptionLabel = new Label();
            alreadyRegisteredDescriptionLabel.SetBinding(Label.TextProperty, nameof(RegisterViewModel.AlreadyRegisteredDescription), BindingMode.TwoWay);

            var signInButton = new SfButton();
            signInButton.SetBinding(VisualElement.IsVisibleProperty, nameof(RegisterViewModel.IsSignInButtonVisible));
            signInButton.SetBinding(SfButton.CommandProperty, nameof(RegisterViewModel.GoToSignInCommand));

            InitialLoadingPanelBg = new StackLayout
            {
                Children = { alreadyRegisteredTitleLabel, alreadyRegisteredDescriptionLabel }
            };
            // Visibility nests here. These labels need IsAlreadyRegisteredPopupVisible, their
            // parent InitialLoadingPanel needs IsSuccessfullyRegistered, and the outer popup needs
            // IsAlreadyRegisteredPopupVisible again. For example, with
            // IsAlreadyRegisteredPopupVisible true and IsSuccessfullyRegistered false, the popup
            // is visible but everything inside it is hidden.
            InitialLoadingPanelBg.SetBinding(VisualElement.IsVisibleProperty, nameof(RegisterViewModel.IsAlreadyRegisteredPopupVisible));

            InitialLoadingPanel = new StackLayout { Children = { InitialLoadingPanelBg, signInButton } };
            // The sign-in button sits inside this panel, so it shows only when
            // IsSuccessfullyRegistered, IsAlreadyRegisteredPopupVisible and IsSignInButtonVisible
            // are all true.
            InitialLoadingPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(RegisterViewModel.IsSuccessfullyRegistered));

            // The popup's content is the nested panel stack built above, so the popup carries the
            // already-registered text and the sign-in button.
            alreadyRegisteredPopup.Content = InitialLoadingPanel;

            // Phone already used
            var phoneUsedPanel = new ContentView();
            phoneUsedPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(RegisterViewModel.IsPhoneUsedInBoDirect), BindingMode.TwoWay);

            // Register
            btOk = new SfButton();
            btOk.SetBinding(SfButton.CommandProperty, nameof(RegisterViewModel.SubmitRegisterCommand));

            InitialLoadingPanelBgBtm = new StackLayout { Children = { btOk } };

            // None of the children set a row or column, so all of them share the Grid's single
            // cell. Later children draw over earlier ones, which puts these overlays above the
            // form.
            root.Children.Add(new StackLayout
            {
                Children =
                {
                    InitialLoadingPanelBgTopBar,
                    new ScrollView { Content = form },
                    InitialLoadingPanelBgBtm
                }
            });
            root.Children.Add(successfullyRegisteredPanel);
            root.Children.Add(alreadyRegisteredPopup);
            // Added last, this overlay draws above both other overlays whenever
            // IsPhoneUsedInBoDirect makes them visible at the same time.
            root.Children.Add(phoneUsedPanel);

            // Replacing Content discards any content InitializeComponent set, so the layout built
            // in this method is what the page shows.
            Content = root;
        }
    }
}
