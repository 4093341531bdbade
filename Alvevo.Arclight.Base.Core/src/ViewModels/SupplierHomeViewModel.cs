/*
 * The home screen view model for a supplier. It loads the supplier's info post, keeps an
 * unread-notification badge, and exposes visibility flags and commands that lead into the
 * different catalog and customer flows. Initialize subscribes to MessagingCenter messages and
 * then, in the background, shows the cached info, fetches and caches posts, shows the info again
 * and updates the badge. Most flags combine the app mode (IsDirectB2C, IsDirect, IsB2B) with cloud
 * settings and the current user's Can permissions. Each navigation runs inside
 * EnsureSingleNavigationAsync, and the catalog commands set the "MainCart" document type on the
 * cart service before navigating.
 */
using System;
using System.Reactive;
using System.Windows.Input;
using MvvmCross;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Humanizer;
using System.Reactive.Linq;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SupplierHomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Layout values used while the announcement bar is shown: the back button gets a top
        /// margin of 39, and the title gets no margin with 50 horizontal and 12 vertical padding.
        /// </summary>
        public static readonly Thickness BackButtonMarginForAnnouncement = new Thickness(0, 39, 0, 0);
        public static readonly Thickness TitleLabelMarginForAnnouncement = new Thickness(0, 0);
        public static readonly Thickness TitleLabelPaddingForAnnouncement = new Thickness(50, 12);

        private readonly IPostRepository _postRepository;
        private readonly INotificationCenterService _notificationCenterService;
        private readonly ICartService _cart;
        private readonly IBarcodeScannerService _barcodeScanner;

        public SupplierHomeViewModel(IPostRepository postRepository, INotificationCenterService notificationCenterService, ICartService cart, IBarcodeScannerService barcodeScanner)
        {
            _postRepository = postRepository;
            _notificationCenterService = notificationCenterService;
            _cart = cart;
            _barcodeScanner = barcodeScanner;
        }

        public override string Title { get => AppResource.Catalog; }

        /// <summary>
        /// Held as a string, so the view binds the badge text directly.
        /// </summary>
        private string _unreadNotificationsCount;
        public string UnreadNotificationsCount
        {
            get => _unreadNotificationsCount;
            set
            {
                // PropertyChanged is raised only on a real change, so repeated badge refreshes
                // with the same count cause no view update.
                if (_unreadNotificationsCount == value)
                    return;

                _unreadNotificationsCount = value;
                RaisePropertyChanged(() => UnreadNotificationsCount);
            }
        }

        /// <summary>
        /// Both read CurrentSupplier on every get, and this class raises no change notification for
        /// them.
        /// </summary>
        public string LogoUrl { get => CurrentSupplier.LogoUrl; }
        public string SupplierName { get => CurrentSupplier.Name; }

        /// <summary>
        /// A new item is built from the session on every get, so raising PropertyChanged for
        /// SelectedUser is enough to show a newly selected customer. A null Session passes a null
        /// user.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser => SelectedUserItemViewModel.FromWpUser(this, Session?.SelectedCustomer, true, false, false, true, true, true);
        public SelectedUserItemViewModel CurrentUser => SelectedUserItemViewModel.FromWpUser(this, Session?.CurrentUser, true, false, false, true, true, true);

        private string _info;
        public string Info
        {
            get => _info;
            set
            {
                if (_info == value)
                    return;

                _info = value;
                RaisePropertyChanged(() => Info);
            }
        }

        public bool CanPerformRedemptions => !IsDirectB2C && Settings.CloudSettings.Engagement.EnableLoyalty;
        /// <summary>
        /// By operator precedence this is (not Clickee AND (EnableSalesOrder OR
        /// create_sales_orders)) OR IsDirectB2C. A DirectB2C app is always true, and a Clickee
        /// supplier outside DirectB2C is always false whatever the settings.
        /// </summary>
        public bool CanPerformStartBuying => (!Session.Supplier.IsClickee) && (Settings.CloudSettings.Ordering.EnableSalesOrder || (!Settings.CloudSettings.Ordering.EnableSalesOrder && Session.CurrentUser.Can("create_sales_orders"))) || IsDirectB2C;
        public bool IsCreatingQuotationEnabled => !IsDirectB2C && Settings.CloudSettings.Ordering.EnableQuotationCreate;
        /// <summary>
        /// This and the sales-order button are mutually exclusive. Both need buying rights outside
        /// DirectB2C, but start-buying shows only when neither quotations nor invoices are enabled.
        /// With quotations enabled, the sales-order button shows instead.
        /// </summary>
        public bool IsStartBuyingButtonVisible => (!IsDirectB2C && CanPerformStartBuying && !IsCreatingQuotationEnabled && !IsInvoiceButtonVisible);
        public bool IsSalesOrderButtonVisible => (!IsDirectB2C && CanPerformStartBuying && (IsCreatingQuotationEnabled || IsInvoiceButtonVisible));
        public bool IsInvoiceButtonVisible => (!IsDirectB2C && Session.CurrentUser.Can("create_invoices"));
        public bool CanPerformCashSales => !IsDirectB2C && Session.CurrentUser.Can("create_cash_sales");
        public bool CanPerformSubmission
        {
            get
            {
                // The order of the checks matters: DirectB2C allows submission before the IsDirect
                // test can reject it, and only plain Direct apps fall through to the permission
                // check.
                if (IsDirectB2C) return true;
                if (!IsDirect) return false;
                return IsCurrentUserHavingSubmissionPermissions();
            }
        }
        public bool CanSelectCustomer
        {
            get
            {
                // DirectB2C is tested first, so it wins even when AppConfiguration.IsDirect is
                // also true.
                if (IsDirectB2C) return false;
                if (AppConfiguration.IsDirect)
                    return PermissionService.CanCreateConsumers(Session.CurrentUser);
                if (AppConfiguration.IsRepOrDrive) return true;
                return false;

            }
        }
        /// <summary>
        /// The current-user card shows exactly when customer selection does not.
        /// </summary>
        public bool CanSeeCurrentUser => !CanSelectCustomer;

        public bool IsQuickScanVisible
        {
            get
            {
                // Only Direct apps can show quick scan, and then only for users with scan_coupon.
                // A null current user yields false through the ?? below.
                var r = IsDirect;
                if (!r) return r;

                r = IsCurrentUserHavingScanCouponPermission();
                return r;
            }
        }

        private bool IsCurrentUserHavingScanCouponPermission()
        {
            return Session.CurrentUser?.Can("scan_coupon") ?? false;
        }

        public bool IsWebVisible => !IsDirectB2C;

        /// <summary>
        /// Each property get returns a new Command instance.
        /// </summary>
        public ICommand ConfirmGoingBackToOldSupplierCommand => new Command(() => OnBackToOldSupplierPage());
        public ICommand GoToCatalogCommand => new Command(async () => await GoToCatalogAsync());
        /// <summary>
        /// These pass an explicit document type. GoToCatalogCommand passes null and lets
        /// GoToCatalogAsync pick the default.
        /// </summary>
        public ICommand GoToSalesOrderCatalogCommand => new Command(async () => await GoToCatalogAsync("Sales Order"));
        public ICommand GoToCashSalesCatalogCommand => new Command(async () => await GoToCatalogAsync("Cash Sales"));
        public ICommand GoToInvoiceCatalogCommand => new Command(async () => await GoToCatalogAsync("Invoice"));
        public ICommand GoToRewardCatalogCommand => new Command(async () => await GoToRewardCatalogAsync());
        public ICommand GoToSubmissionCatalogCommand => new Command(async () => await GoToSubmissionCatalogPageAsync());
        public Command RegisterNewUserCommand => new Command(AddNewCustomer);
        public Command SelectCustomerCommand => new Command(async () => await SelectCustomerAsync());
        public ICommand GoToPushNotificationsCommand => new Command(async () => await GoToPushNotificationsAsync());
        public ICommand SwitchUserCommand => new Command(SwitchUserInBackground);

        /// <summary>
        /// Returns at once. The info is set twice: first from whatever the repository already
        /// holds, then again after the fetch and cache have finished.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();
            RunInBackground(async () =>
             {
                 UpdateFrontPageInfo();
                 await _postRepository.FetchAndCachePostsAsync(CurrentSupplier, DetailsMode.Info);
                 UpdateFrontPageInfo();
                 UpdateNotificationBadge();
            });

            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // The push message is subscribed only when the badge is visible, which here means B2B.
            if (IsPushNotificationVisible)
            {
                MessagingCenter.Subscribe<object>(this, "PushNotificationUpdated", (sender) =>
                {
                    UpdateNotificationBadge();
                });
            }

            MessagingCenter.Subscribe<object, WpUser>(this, "SelectedUserChanged", (sender, user) =>
            {
                RaisePropertyChanged(() => SelectedUser);
            });

            MessagingCenter.Subscribe<object, WpCloudSettings>(this, "SettingUpdated", (sender, newSettings) =>
            {
                // A null or empty announcement text hides the bar, and SupplierDropDownRow follows
                // IsShowingAnnouncement.
                AnnouncementText = newSettings.SettingsSite.AnnouncementBarText;
                IsShowingAnnouncement = !newSettings.SettingsSite.AnnouncementBarText.IsNullOrEmpty();
            });
        }
        /// <summary>
        /// MessagingCenter matches unsubscriptions by message name and type arguments, so these
        /// must mirror the subscriptions exactly.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "PushNotificationUpdated");
            MessagingCenter.Unsubscribe<object, WpUser>(this, "SelectedUserChanged");
            MessagingCenter.Unsubscribe<object, WpCloudSettings>(this, "SettingUpdated");
        }

        public override void ViewAppeared()
        {
            // Rebuilds SelectedUser from the session's selected customer whenever the page comes
            // back into view.
            RaisePropertyChanged(() => SelectedUser);

            base.ViewAppeared();
        }

        private void UpdateFrontPageInfo()
        {
            // A missing post sets Info to null. Only the post itself is null-checked, not its
            // Content.
            Info = _postRepository.GetPost(CurrentSupplier, DetailsMode.Info)?.Content.Rendered;
        }

        private async Task GoToCatalogAsync(string documentType = null)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                // A null or empty type falls back to "Quotation" when quotation creation is
                // enabled, otherwise "Sales Order". For example, with EnableQuotationCreate on and
                // not DirectB2C, GoToCatalogCommand opens a quotation cart.
                if (string.IsNullOrEmpty(documentType))
                {
                    if (IsCreatingQuotationEnabled)
                        documentType = "Quotation";
                    else
                        documentType = "Sales Order";
                }

                // The cart's document type is set before navigating, so the catalog opens on
                // "MainCart" with this type already applied.
                _cart.UpdateCartDocumentType(documentType, "MainCart");

                await Navigation.Navigate<BoCatalogViewModel, CatalogParameter>(new CatalogParameter
                {
                    CartName = "MainCart"
                });
            });
        }

        private async Task GoToRewardCatalogAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
             {
                 await Navigation.Navigate<RewardsCatalogViewModel, CatalogParameter>(new CatalogParameter
                 {
                     CartName = "RewardsCart"
                 });
             });
        }

        private async Task GoToSubmissionCatalogPageAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                // B2B submissions need a customer first. If the picker returns no customer,
                // navigation is abandoned.
                if (IsB2B)
                {
                    if (!await SelectCustomerAsync())
                        return;
                }
                await Navigation.Navigate<SubmissionCatalogViewModel, CatalogParameter>(new CatalogParameter
                {
                    CartName = "SubmissionCart"
                });
            }
            );
        }

        private async Task GoToPushNotificationsAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.NavigateToPushNotificationPageAsync();
            });
        }

        private void SwitchUserInBackground()
        {
            // The selection result is ignored here: a cancelled pick simply leaves the session
            // unchanged.
            RunInBackground(async () =>
                await EnsureSingleNavigationAsync(async () =>
            {
                await SelectCustomerAsync();
            }));
        }

        private async Task<bool> SelectCustomerAsync()
        {
            // A null result (no customer chosen) returns false and leaves the session's selected
            // customer as it was.
            var newCustomer = await Navigation.GoToCustomersPageAsync(NorroVoEnum.None);
            if (newCustomer == null) return false;

            Session.SetSelectedCustomer(newCustomer);
            Dialog.ToastDebugInfo("todo: debug: selecting new customer:[" + newCustomer?.GetFullName() + "]");
            // Called after SetSelectedCustomer, so the rebuilt SelectedUser reads the new
            // customer.
            await RaisePropertyChanged(() => SelectedUser);
            return true;
        }
        /// <summary>
        /// When the announcement bar is shown it takes row 0, which moves the supplier drop-down to
        /// row 1.
        /// </summary>
        public int SupplierDropDownRow => IsShowingAnnouncement ? 1 : 0;
        public ICommand ScanBarcodeCommand => new Command(async () => await ScanCouponForCurrentCustomerAsync());

        private async Task ScanCouponForCurrentCustomerAsync()
        {
            // Scanner exceptions go to HandleExceptionAsync instead of escaping the async command
            // lambda.
            try
            {
                await _barcodeScanner.ScanOnceAsync(true);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
        }

        public override bool IsPushNotificationVisible
        {
            get
            {
                if (IsB2B) return true;
                return false;
            }
        }

        /// <summary>
        /// Unlike CanSelectCustomer, this delegates the whole decision, including the app mode, to
        /// PermissionService.
        /// </summary>
        public bool IsRegisterNewUserVisible => PermissionService.CanCreateConsumersInBoDirect(Session.CurrentUser, AppConfiguration);

        private void AddNewCustomer()
        {
            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // Opens the user-details page in create mode with the add-customer title,
                    // passing 0 and this view model.
                    var parameter = new UserDetailsParameter(UserDetailsMode.CreateMode, AppResource.AddNewCustomer, 0, this);
                    await Navigation.GoToUserDetailPageAsync(parameter);
                });
            }, false);
        }
    }
}
