/*
 * A Xamarin.Forms top bar whose visible state comes mostly from bindable properties that a page
 * sets or binds in XAML. Some wrappers store their value as bindable properties, while others
 * write straight through to the backButton element. Back-button visibility is worked out once in
 * the constructor and again whenever HideBackButton changes, using the main page's navigation
 * stack as it is at that moment. When the signed-in user may debug and a stored preference allows
 * it, an extra button is added that gathers session and navigation details, copies them to the
 * clipboard, logs them to the console and shows them in an alert.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Effects;
using Alvevo.SharedLibrary;
using MvvmCross;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class TopBarView : Grid
    {
        /// <summary>
        /// One-way and without a default, so the slot stays null until a page supplies a view to
        /// show in the bar.
        /// </summary>
        public static readonly BindableProperty TopBarContentProperty =
            BindableProperty.Create(nameof(TopBarContent),
                                    typeof(View),
                                    typeof(TopBarView),
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The validator rejects only null, so a binding that produces null is refused and the
        /// property keeps its last value.
        /// </summary>
        public static readonly BindableProperty IsTopBarVisibleProperty =
            BindableProperty.Create(nameof(IsTopBarVisible),
                                    typeof(bool),
                                    typeof(TopBarView),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    defaultValue: false,
                                    validateValue: (_, value) => value != null);

        public static readonly BindableProperty IsMenuButtonVisibleProperty =
    BindableProperty.Create(nameof(IsMenuButtonVisible),
                            typeof(bool),
                            typeof(TopBarView),
                            defaultBindingMode: BindingMode.TwoWay,
                            defaultValue: false,
                            validateValue: (_, value) => value != null);


        /// <summary>
        /// Stored as-is and never invoked here, so whatever element binds to ShowMenuCommand is
        /// what runs it.
        /// </summary>
        public static readonly BindableProperty ShowMenuCommandProperty =
            BindableProperty.Create(nameof(ShowMenuCommand),
                                    typeof(ICommand),
                                    typeof(TopBarView),
                                    defaultBindingMode: BindingMode.TwoWay);


        /// <summary>
        /// Each change runs OnHideBackButtonChanged, which recomputes IsBackButtonVisible. Changing
        /// HideBackButton is therefore one way to refresh visibility after navigation.
        /// </summary>
        public static readonly BindableProperty HideBackButtonProperty =
            BindableProperty.Create(nameof(HideBackButton),
                                    typeof(bool),
                                    typeof(TopBarView),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    defaultValue: false,
                                    validateValue: (_, value) => value != null,
                                    propertyChanged: OnHideBackButtonChanged);


        /// <summary>
        /// The declaring type given here is SfButton, not TopBarView. The change callback still
        /// checks that the bindable is a TopBarView before it touches the margin.
        /// </summary>
        public static readonly BindableProperty BackButtonMarginProperty =
            BindableProperty.Create(nameof(BackButtonMargin),
                                    typeof(Thickness),
                                    typeof(SfButton),
                                    null,
                                    BindingMode.TwoWay,
                                    null,
                                    OnChangingBackButtonMargin);

        public static readonly BindableProperty AnnouncementTextProperty =
            BindableProperty.Create(nameof(AnnouncementText),
                                    typeof(string),
                                    typeof(TopBarView),
                                    defaultBindingMode: BindingMode.OneWay);



        /// <summary>
        /// Holds the computed result of GetIsBackButtonVisible. Setting it directly does not show
        /// or hide the button itself; the internal BackButtonVisible wrapper does that.
        /// </summary>
        public static readonly BindableProperty IsBackButtonVisibleProperty =
            BindableProperty.Create(nameof(IsBackButtonVisible),
                                    typeof(bool),
                                    typeof(TopBarView),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    defaultValue: false,
                                    validateValue: (_, value) => value != null);

        public static readonly BindableProperty IsAnnouncementVisibleProperty =
            BindableProperty.Create(nameof(IsAnnouncementVisible),
                                    typeof(bool),
                                    typeof(TopBarView),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    defaultValue: false,
                                    validateValue: (_, value) => value != null);




        public View TopBarContent
        {
            get { return (View)GetValue(TopBarContentProperty); }
            set { SetValue(TopBarContentProperty, value); }
        }

        /// <summary>
        /// Reads and writes backButton.Command directly, with no bindable storage, so
        /// GetValue(BackButtonCommandProperty) does not reflect values assigned through this
        /// setter.
        /// </summary>
        public ICommand BackButtonCommand
        {
            get => this.backButton.Command;
            set => this.backButton.Command = value;
        }

        // The home screen's top bar binds BackButtonCommand (SupplierHomePageSegmentView), so it is also bindable.
        public static readonly BindableProperty BackButtonCommandProperty =
            BindableProperty.Create(nameof(BackButtonCommand), typeof(ICommand), typeof(TopBarView),
                                    propertyChanged: (bindable, oldValue, newValue) => ((TopBarView)bindable).BackButtonCommand = (ICommand)newValue);

        public bool IsTopBarVisible
        {
            get { return (bool)GetValue(IsTopBarVisibleProperty); }
            set { SetValue(IsTopBarVisibleProperty, value); }
        }

        public bool IsMenuButtonVisible
        {
            get { return (bool)GetValue(IsMenuButtonVisibleProperty); }
            set { SetValue(IsMenuButtonVisibleProperty, value); }
        }

        public ICommand ShowMenuCommand
        {
            get => (ICommand)GetValue(ShowMenuCommandProperty);
            set => SetValue(ShowMenuCommandProperty, value);
        }

        public bool HideBackButton
        {
            get { return (bool)GetValue(HideBackButtonProperty); }
            set { SetValue(HideBackButtonProperty, value); }
        }

        /// <summary>
        /// Grid.GetValue returns an object. The "as int?" cast followed by "?? 0" turns anything
        /// that is not an int into column 0.
        /// </summary>
        public int BackButtonGridColumn
        {
            get => this.backButton.GetValue(Grid.ColumnProperty) as int? ?? 0;
            set => this.backButton.SetValue(Grid.ColumnProperty, value);
        }

        /// <summary>
        /// Writes backButton.Margin directly without calling SetValue, so BackButtonMarginProperty
        /// is not updated when this setter is used.
        /// </summary>
        public Thickness BackButtonMargin
        {
            get => this.backButton.Margin;
            set => this.backButton.Margin = value;
        }

        public TextAlignment BackButtonHorizontalTextAlignment
        {
            get => this.backButton.HorizontalTextAlignment;
            set => this.backButton.HorizontalTextAlignment = value;
        }

        public string AnnouncementText
        {
            get { return (string)GetValue(AnnouncementTextProperty); }
            set { SetValue(AnnouncementTextProperty, value); }
        }

        public bool IsBackButtonVisible
        {
            get { return (bool)GetValue(IsBackButtonVisibleProperty); }
            set { SetValue(IsBackButtonVisibleProperty, value); }
        }

        /// <summary>
        /// Writes straight to the back button's IsVisible, separately from the bindable
        /// IsBackButtonVisible value.
        /// </summary>
        internal bool BackButtonVisible
        {
            get { return backButton.IsVisible; }
            set { backButton.IsVisible = value; }
        }


        public bool IsAnnouncementVisible
        {
            get { return (bool)GetValue(IsAnnouncementVisibleProperty); }
            set { SetValue(IsAnnouncementVisibleProperty, value); }
        }

        // The page-icon settings the home screen's top bar is given (SupplierHomePageSegmentView); this bar draws no page icon.
        public static readonly BindableProperty PageIconSvgPathProperty =
            BindableProperty.Create(nameof(PageIconSvgPath), typeof(string), typeof(TopBarView));

        public string PageIconSvgPath
        {
            get { return (string)GetValue(PageIconSvgPathProperty); }
            set { SetValue(PageIconSvgPathProperty, value); }
        }

        /// <summary>
        /// Plain auto-properties rather than bindable properties. They can take literal values, but
        /// bindings cannot target them.
        /// </summary>
        public Color PageBackgroundColor { get; set; }

        public Color PageIconBackgroundColor { get; set; }

        public FontAttributes PageIconFontAttributes { get; set; }

        public Color PageTitleColor { get; set; }



        public TopBarView()
        {
            this.InitializeComponent();
            // HideBackButton still holds its default of false here, so the result depends only on
            // whether the main page's navigation stack has any entries at construction time.
            IsBackButtonVisible = GetIsBackButtonVisible(this.HideBackButton);

            // Runs after InitializeComponent, because it adds a child to rightSideStack, which the
            // XAML creates.
            AddDiagnosticsButton();
        }

        void AddDiagnosticsButton()
        {
            var fastPreferencesService = Mvx.IoCProvider.Resolve<IFastPreferencesService>();
            var session = Mvx.IoCProvider.Resolve<ISessionService>();
            // Both checks must pass: CurrentUser must exist with CanDebug set to true, and the
            // stored "IsDiagnosticsEnabled" preference must be true, defaulting to false. A null
            // user exits early because null is not equal to true.
            if (session.CurrentUser?.CanDebug != true || !fastPreferencesService.Get("IsDiagnosticsEnabled", false))
            {
                return;
            }



            // Fixed at 40 units wide with small padding so it fits beside the other items in the
            // right-side stack.
            var s = new Xamarin.Forms.Button
            {
                Text = "🛠",
                WidthRequest = 40,
                FontSize = 16,
                Padding = 4,
            };

            this.rightSideStack.Children.Add(s);

            // The session captured here is the one resolved when the button was built. The popup
            // reads its Supplier, SelectedCustomer and CurrentUser at the time of the tap, so the
            // report shows current values.
            s.Command = new Command(async () => await ShowDiagnosticPopupAsync(session));
        }

        /// <summary>
        /// Internal and static, so code outside this view in the same assembly can show the same
        /// report without a TopBarView instance. It requires Application.Current.MainPage to be set
        /// for the final alert.
        /// </summary>
        internal static async Task ShowDiagnosticPopupAsync(ISessionService session)
        {
            var clipboard = Mvx.IoCProvider.Resolve<Xamarin.Essentials.Interfaces.IClipboard>();
            var navigationInfo = Mvx.IoCProvider.Resolve<INavigationStackInfo>();
            var supplier = session.Supplier;
            var customer = session.SelectedCustomer;
            var user = session.CurrentUser;

            // Used when the supplier, customer or user is missing. Numeric ids fall back to 0
            // instead, so "user id: [0]" means there is no user.
            var nullString = "not selected";
            var email = user != null ? user.Email : nullString;
            // Unlike email, a missing phone is not replaced with "not selected"; whatever
            // StringUtil.Trim returns for null is used.
            var phone = StringUtil.Trim(user?.Phone);
            var userId = user?.Id ?? 0;

            var siteName = supplier != null ? supplier.Name : nullString;
            var subdomain = supplier != null ? supplier.Subdomain : nullString;
            var customerCompanyName = customer != null ? customer.CompanyName : nullString;
            var customerId = customer?.Id ?? 0;

            var strBuilder = new System.Text.StringBuilder();
            strBuilder.Append($"Email: [{email}], Phone: [{phone}], user id: [{userId}]\n");
            strBuilder.Append($"Site: {siteName} ({subdomain})\n");
            strBuilder.Append($"Customer: [{customerCompanyName}], cus id: [{customerId}]\n");
            // Each line ends with an explicit "\n", so the same text reads correctly in the
            // clipboard, in the console and in the alert body.
            strBuilder.Append($"Last View Models: [{BaseViewModel.GetLastViewModelText()}]\n");
            strBuilder.Append("Navigation Stack:\n");
            // StringBuilder.Append(object) uses the navigation info's ToString output, so the
            // stack text is whatever that implementation produces.
            strBuilder.Append(navigationInfo);
            // The clipboard write completes before the alert appears, which matches the alert
            // title saying the text is already saved.
            await clipboard.SetTextAsync(strBuilder.ToString());
            System.Console.WriteLine("\n" + strBuilder?.ToString());
            // The alert has only a cancel button, so it just shows the text and produces no
            // result.
            await Application.Current.MainPage.DisplayAlert("Diagnostics\n(this text is saved to your clipboard)", strBuilder.ToString(), "Cancel");
        }


        /// <summary>
        /// A failure anywhere in the recomputation, such as an unexpected cast, is caught and
        /// passed to PrintingService instead of being thrown out of the property setter.
        /// </summary>
        private static void OnHideBackButtonChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            try
            {
                var topBarButton = bindable as TopBarView;

                if (topBarButton != null)
                {
                    // Safe to unbox because the property's validator already rejects null.
                    bool value = (bool)newvalue;
                    topBarButton.IsBackButtonVisible = GetIsBackButtonVisible(value);
                }
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }
        }

        /// <summary>
        /// Only acts when the bindable is a TopBarView; the BackButtonMargin wrapper sets
        /// backButton.Margin directly and does not go through this callback.
        /// </summary>
        private static void OnChangingBackButtonMargin(BindableObject bindable, object oldvalue, object newvalue)
        {
            try
            {
                var topBarView = bindable as TopBarView;

                if (topBarView != null)
                {
                    // Unboxes newvalue as a Thickness. A null or non-Thickness value throws here
                    // and ends up in the catch below.
                    topBarView.backButton.Margin = (Thickness)newvalue;
                }
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }
        }

        /// <summary>
        /// Visible only when not hidden and the main page's navigation stack has at least one page.
        /// For example, hide=false with a count of 2 gives true, and hide=false with a count of 0
        /// gives false. A null MainPage, Navigation or stack makes the lifted comparison null &gt;
        /// 0, which is false.
        /// </summary>
        private static bool GetIsBackButtonVisible(bool hideBackButton)
        {
            return !hideBackButton && Application.Current.MainPage?.Navigation?.NavigationStack?.Count > 0;
        }

        /// <summary>
        /// Does not pop pages itself. It sends a hardware-style back press to the main page, so
        /// that page's OnBackButtonPressed handling decides what happens, and nothing happens when
        /// MainPage is null.
        /// </summary>
        private void BackButton_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage?.SendBackButtonPressed();
        }
    }
}
