/*
 * Backs one selected customer card: FromWpUser copies display fields from a WpUser into
 * change-notifying properties, and commands act on that user for calling, emailing, check-in,
 * opening tasks, the debtor statement, shipping addresses, product licenses and GPS capture. The
 * constructor resolves every service from the MvvmCross IoC container and builds the segment tab
 * titles from the session user's permissions. Shipping-address work goes through a lazily built
 * UserDetailsViewModel that is prepared with whatever User holds on first read. Changes that
 * matter elsewhere are broadcast through MessagingCenter. GPS capture relies on
 * GetMapCenterPointCommand, UpdateLocationCommand and MapCenterPoint being supplied from outside
 * this class before it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.ExtensionMethods;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using MvvmCross.ViewModels;
using Point = Xamarin.Forms.Point;
using Xamarin.Essentials;
using Syncfusion.DataSource.Extensions;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class SelectedUserItemViewModel : BaseItemViewModel
    {
        #region Constructor

        /// <summary>
        /// Services are resolved in the constructor rather than injected, so creating this item
        /// requires a populated MvvmCross IoC container.
        /// </summary>
        private readonly IUserDialogs _dialog;
        private readonly IEmail _email;
        private readonly IMvxNavigationService _navigation;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IPhoneDialer _phoneDialer;
        private readonly IProductRepository _productRepository;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly ITaskManager _taskManager;
        private readonly IUserRepository _userRepository;
        private readonly IAnalyticsService _analytics;
        private readonly IPhoneValidationService _phoneValidation;
        private readonly IPhotoService _photoService;
        private readonly ICameraService _camera;
        private readonly IBrowser _browser;
        private readonly IFilePickingService _fileService;

        /// <summary>
        /// Backing fields for the bindable properties below. Each setter returns early on an equal
        /// value, so bindings get PropertyChanged only on a real change.
        /// </summary>
        private bool CanCheckInBacking;
        private bool CanPerformTasksBacking;
        private bool CanSwitchUsersBacking;
        private bool CanViewAgeingReportBacking;
        private bool CanViewDebtorStatementBacking;
        private string CodeBacking;
        private string CompanyNameBacking;
        private string EmailBacking;
        private string FullNameBacking;
        private BaseViewModel ParentViewModelBacking;
        private string PhoneBacking;
        private string PriceTagsStringBacking;
        private string RolesStringBacking;
        private bool ToShowDetailsBacking;
        private DateTime? VisitDateBacking;
        private bool IsUserToVisitBacking;
        private string BillingAddressBacking;
        private WpUser UserBacking;

        #endregion
        /// <summary>
        /// Receives the collection exposed by UserDetailsViewModel when that view model is first
        /// built. Until then it is an empty collection created here.
        /// </summary>
        private ObservableCollection<ShippingAddressItemViewModel> _shippingAddresses = new ObservableCollection<ShippingAddressItemViewModel>();
        public ObservableCollection<ShippingAddressItemViewModel> ShippingAddresses
        {
            get => _shippingAddresses;
            set
            {
                // ObservableCollection does not override Equals, so this compares references. A
                // different instance holding the same items still replaces the list and raises the
                // notification.
                if (Equals(ShippingAddresses, value))
                {
                    return;
                }
                _shippingAddresses = value;
                RaisePropertyChanged(() => ShippingAddresses);
            }
        }

        /// <summary>
        /// Resolves services and then builds the segment titles. FromWpUser uses an object
        /// initializer, so this runs before User is assigned, and the segment list depends only on
        /// the session user's permissions, not on the customer.
        /// </summary>
        public SelectedUserItemViewModel()
        {
            _dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
            _email = Mvx.IoCProvider.Resolve<IEmail>();
            _navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            _pdfExecutor = Mvx.IoCProvider.Resolve<IPdfExecutor>();
            _phoneDialer = Mvx.IoCProvider.Resolve<IPhoneDialer>();
            _productRepository = Mvx.IoCProvider.Resolve<IProductRepository>();
            _session = Mvx.IoCProvider.Resolve<ISessionService>();
            _settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            _taskManager = Mvx.IoCProvider.Resolve<ITaskManager>();
            _userRepository = Mvx.IoCProvider.Resolve<IUserRepository>();
            _analytics = Mvx.IoCProvider.Resolve<IAnalyticsService>();
            _phoneValidation = Mvx.IoCProvider.Resolve<IPhoneValidationService>();
            _photoService = Mvx.IoCProvider.Resolve<IPhotoService>();
            _camera = Mvx.IoCProvider.Resolve<ICameraService>();
            _browser = Mvx.IoCProvider.Resolve<IBrowser>();
            _fileService = Mvx.IoCProvider.Resolve<IFilePickingService>();

            // The method is async void but contains no await, so it completes synchronously and
            // CustomerSegmentItems is set before the constructor returns.
            InitializeCustomerSegmentItems();
        }

        #region Properties

        /// <summary>
        /// FromWpUser forces this to false whenever CanPerformTasks is true, so the card never
        /// offers both check-in and tasks at once.
        /// </summary>
        public bool CanCheckIn
        {
            get => CanCheckInBacking;
            set
            {
                if (CanCheckInBacking == value)
                {
                    return;
                }

                CanCheckInBacking = value;
                RaisePropertyChanged(() => CanCheckIn);
            }
        }

        public bool CanPerformTasks
        {
            get => CanPerformTasksBacking;
            set
            {
                if (CanPerformTasksBacking == value)
                {
                    return;
                }

                CanPerformTasksBacking = value;
                RaisePropertyChanged(() => CanPerformTasks);
            }
        }

        public bool CanSwitchUsers
        {
            get => CanSwitchUsersBacking;
            set
            {
                if (CanSwitchUsersBacking == value)
                {
                    return;
                }

                CanSwitchUsersBacking = value;
                RaisePropertyChanged(() => CanSwitchUsers);
            }
        }

        public bool CanViewAgeingReport
        {
            get => CanViewAgeingReportBacking;
            set
            {
                if (CanViewAgeingReportBacking == value)
                {
                    return;
                }

                CanViewAgeingReportBacking = value;
                RaisePropertyChanged(() => CanViewAgeingReport);
            }
        }

        public bool CanViewDebtorStatement
        {
            get => CanViewDebtorStatementBacking;
            set
            {
                if (CanViewDebtorStatementBacking == value)
                {
                    return;
                }

                CanViewDebtorStatementBacking = value;
                RaisePropertyChanged(() => CanViewDebtorStatement);
            }
        }

        /// <summary>
        /// FromWpUser fills this with the debtor code only for customers. Other users get an empty
        /// string.
        /// </summary>
        public string Code
        {
            get => CodeBacking;
            set
            {
                if (string.Equals(CodeBacking, value, StringComparison.Ordinal))
                {
                    return;
                }

                CodeBacking = value;
                RaisePropertyChanged(() => Code);
            }
        }

        public string CompanyName
        {
            get => CompanyNameBacking;
            set
            {
                if (string.Equals(CompanyNameBacking, value, StringComparison.Ordinal))
                {
                    return;
                }

                CompanyNameBacking = value;
                RaisePropertyChanged(() => CompanyName);
            }
        }

        /// <summary>
        /// Also raises HasEmail, because HasEmail is derived from this value and has no setter of
        /// its own.
        /// </summary>
        public string Email
        {
            get => EmailBacking;
            set
            {
                if (string.Equals(EmailBacking, value, StringComparison.Ordinal))
                {
                    return;
                }

                EmailBacking = value;
                RaisePropertyChanged(() => HasEmail);
                RaisePropertyChanged(() => Email);
            }
        }

        public string FullName
        {
            get => FullNameBacking;
            set
            {
                if (string.Equals(FullNameBacking, value, StringComparison.Ordinal))
                {
                    return;
                }

                FullNameBacking = value;
                RaisePropertyChanged(() => FullName);
            }
        }

        /// <summary>
        /// Derived from User. The User setter raises its change notification.
        /// </summary>
        public bool HasCustomer => User != null;

        public bool HasEmail => !string.IsNullOrWhiteSpace(Email);

        public bool HasPhone => !string.IsNullOrWhiteSpace(Phone);

        /// <summary>
        /// Raising CheckInCommand here lets bindings re-read it, because CheckIn runs through this
        /// parent's RunInBackground.
        /// </summary>
        public BaseViewModel ParentViewModel
        {
            get => ParentViewModelBacking;
            set
            {
                if (Equals(ParentViewModelBacking, value))
                {
                    return;
                }

                ParentViewModelBacking = value;
                RaisePropertyChanged(() => CheckInCommand);
                RaisePropertyChanged(() => ParentViewModel);
            }
        }

        /// <summary>
        /// Raises HasPhone and CallPhoneCommand along with Phone so that controls bound to them
        /// refresh.
        /// </summary>
        public string Phone
        {
            get => PhoneBacking;
            set
            {
                if (string.Equals(PhoneBacking, value, StringComparison.Ordinal))
                {
                    return;
                }

                PhoneBacking = value;
                RaisePropertyChanged(() => HasPhone);
                RaisePropertyChanged(() => CallPhoneCommand);
                RaisePropertyChanged(() => Phone);
            }
        }

        public string PriceTagsString
        {
            get => PriceTagsStringBacking;
            set
            {
                if (string.Equals(PriceTagsStringBacking, value, StringComparison.Ordinal))
                {
                    return;
                }

                PriceTagsStringBacking = value;
                RaisePropertyChanged(() => PriceTagsString);
            }
        }

        public string RolesString
        {
            get => RolesStringBacking;
            set
            {
                if (string.Equals(RolesStringBacking, value, StringComparison.Ordinal))
                {
                    return;
                }

                RolesStringBacking = value;
                RaisePropertyChanged(() => RolesString);
            }
        }

        public bool ToShowDetails
        {
            get => ToShowDetailsBacking;
            set
            {
                if (ToShowDetailsBacking == value)
                {
                    return;
                }

                ToShowDetailsBacking = value;
                RaisePropertyChanged(() => ToShowDetails);
            }
        }

        public DateTime? VisitDate
        {
            get => VisitDateBacking;
            set
            {
                if (VisitDateBacking == value)
                {
                    return;
                }

                VisitDateBacking = value;
                RaisePropertyChanged(() => VisitDate);
            }
        }

        public bool IsUserToVisit
        {
            get => IsUserToVisitBacking;
            set
            {
                if (IsUserToVisitBacking == value)
                {
                    return;
                }

                IsUserToVisitBacking = value;
                RaisePropertyChanged(() => IsUserToVisit);
            }
        }

        public string BillingAddress
        {
            get => BillingAddressBacking;
            set
            {
                if (string.Equals(BillingAddressBacking, value, StringComparison.Ordinal))
                {
                    return;
                }

                BillingAddressBacking = value;
                RaisePropertyChanged(() => BillingAddress);
            }
        }
        /// <summary>
        /// The setter notifies every property computed from User. Bindings that re-read
        /// UserWithUpdatedProductLicense cause a repository lookup each time. UserDetailsViewModel
        /// is built only once, so it keeps the user it was first prepared with.
        /// </summary>
        public WpUser User
        {
            get => UserBacking;
            set
            {
                if (Equals(UserBacking, value))
                {
                    return;
                }

                UserBacking = value;
                RaisePropertyChanged(() => HasCustomer);
                RaisePropertyChanged(() => UserWithUpdatedProductLicense);
                RaisePropertyChanged(() => UserDetailsViewModel);

                RaisePropertyChanged(() => ShouldShowLocation);
                RaisePropertyChanged(() => User);
            }
        }

        /// <summary>
        /// Looks the user up again by id for the session supplier on every read, so it reflects
        /// stored product licenses rather than the in-memory User. A null or empty result yields a
        /// new blank WpUser. User must be non-null because its Id is read directly.
        /// </summary>
        public WpUser UserWithUpdatedProductLicense
        {
            get
            {
                var user = _userRepository.GetUsersByIds(Supplier, new List<int> { User.Id })?.FirstOrDefault();
                var upDatedUser = user ?? new WpUser();
                return upDatedUser;
            }
        }

        /// <summary>
        /// Each permission property asks the session's current user for a capability on every read;
        /// nothing is cached.
        /// </summary>
        public bool IsUpdateCustomerGpsLocationsEnable
        {
            get => _session.CurrentUser.Can("update_customer_gps_locations");
        }

        public bool IsCustomerProductLicenseEnable
        {
            get => _session.CurrentUser.Can("create_product_licenses");
        }

        public bool IsUserAllowedToCreateShippingAddresses
        {
            get => _session.CurrentUser.Can("create_customer_shipping_addresses");
        }

        public bool IsUserAllowedToViewShippingAddresses
        {
            get => _session.CurrentUser.Can("read_customer_shipping_addresses");
        }

        public bool IsUserAllowedToEditShippingAddresses
        {
            get => _session.CurrentUser.Can("update_customer_shipping_addresses");
        }

        /// <summary>
        /// Tab titles in display order: Overview always comes first, then shipping addresses and
        /// product licenses when permitted. CustomerSegmentIndex indexes into this list.
        /// </summary>
        private ObservableCollection<string> _customerSegmentItems;
        public ObservableCollection<string> CustomerSegmentItems
        {
            get => _customerSegmentItems;
            set
            {
                if (Equals(CustomerSegmentItems, value))
                {
                    return;
                }
                _customerSegmentItems = value;
                RaisePropertyChanged(nameof(CustomerSegmentItems));
            }
        }

        /// <summary>
        /// Each read returns a new Command. The view passes the address row as the parameter, and
        /// the async lambda is not awaited by the caller.
        /// </summary>
        public ICommand UpdateOrDeleteCommand
        {
            get
            {
                return new Xamarin.Forms.Command<ShippingAddressItemViewModel>(async (ShippingAddressItemViewModel itemViewModel) =>
                {
                    await UpdateShippingAddress(itemViewModel);
                });
            }
        }

        public ICommand CreateNewShippingAddressCommand
        {
            get
            {
                return new Xamarin.Forms.Command(async () =>
                {
                    await CreateShippingAddress();
                });
            }
        }

        private UserDetailsViewModel _userDetailsViewModel;
        /// <summary>
        /// Built on first read: it is constructed with the shared services, prepared with a
        /// parameter wrapping the current User, and initialized. This view model then adopts its
        /// ShippingAddresses collection. The instance is kept for the life of this item, and the
        /// shipping-address commands run through it.
        /// </summary>
        public UserDetailsViewModel UserDetailsViewModel
        {
            get
            {
                if (_userDetailsViewModel == null)
                {
                    _userDetailsViewModel = new UserDetailsViewModel(_phoneValidation, _userRepository, _photoService, _camera, _fileService, _pdfExecutor, _fileService, _browser);
                    var parameter = new UserDetailsParameter(User);
                    _userDetailsViewModel.Prepare(parameter);
                    _userDetailsViewModel.InitializeUserDetails();
                    ShippingAddresses = _userDetailsViewModel.ShippingAddresses;
                }
            
                return _userDetailsViewModel;
            }
        }

        private CustomerSegmentItemEnum _customerSegmentItemType;
        public CustomerSegmentItemEnum CustomerSegmentItemType
        {
            get => _customerSegmentItemType;
            set
            {
                if (_customerSegmentItemType == value)
                {
                    return;
                }

                _customerSegmentItemType = value;
                RaisePropertyChanged(() => CustomerSegmentItemType);
            }
        }

        private int _customerSegmentIndex;
        /// <summary>
        /// The value must be a valid index into CustomerSegmentItems, or the indexer throws. With
        /// both permissions the list is Overview, ShippingAddress, ProductLicense, so index 2 maps
        /// to ProductLicense. With only the license permission, index 1 maps to ProductLicense.
        /// Every change also reloads ProductLicenseList from the repository, whatever tab is
        /// chosen. Because the field starts at 0 and equal values return early, setting 0 first
        /// does not load the list.
        /// </summary>
        public int CustomerSegmentIndex
        {
            get
            {
                return _customerSegmentIndex;
            }
            set
            {
                if (_customerSegmentIndex == value)
                {
                    return;
                }
                _customerSegmentIndex = value;
                RaisePropertyChanged(() => CustomerSegmentIndex);
                var customerSegmentItemString = CustomerSegmentItems[value];
                CustomerSegmentItemType = GetCustomerSegmentItemType(customerSegmentItemString);
                // Reads UserWithUpdatedProductLicense twice, which means two repository lookups. A
                // missing or empty license value yields an empty collection, so the list is never
                // null after this runs.
                ProductLicenseList = UserWithUpdatedProductLicense.ProductLicense.IsNullOrEmpty() ? new ObservableCollection<ProductLicenseModel>() : UserWithUpdatedProductLicense.GetProductLicense().ToObservableCollection();
            }
        }

        /// <summary>
        /// Matches against the localized AppResource strings, so the match uses the same culture
        /// that filled CustomerSegmentItems. Empty or unrecognized text falls back to Overview.
        /// </summary>
        private CustomerSegmentItemEnum GetCustomerSegmentItemType(string customerSegmentItemString)
        {
            if (string.IsNullOrEmpty(customerSegmentItemString))
            {
                return CustomerSegmentItemEnum.Overview;
            }

            if (customerSegmentItemString == AppResource.Overview)
            {
                return CustomerSegmentItemEnum.Overview;
            }

            else if (customerSegmentItemString == AppResource.ProductLicense)
            {
                return CustomerSegmentItemEnum.ProductLicense;
            }

            else if (customerSegmentItemString == AppResource.ShippingAddress)
            {
                return CustomerSegmentItemEnum.ShippingAddress;
            }

            else
            {
                return CustomerSegmentItemEnum.Overview;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// These expression-bodied commands create a new Command on every read.
        /// </summary>
        public ICommand CallPhoneCommand => new Command(CallPhone);

        public ICommand CheckInCommand => new Command(CheckIn);

        public ICommand PerformTasksCommand => new Command(async () =>
        {
            await PerformTasksAsync();
        });

        public ICommand ViewDebtorStatementCommand => new Command(async () =>
        {
            await ViewDebtorStatementAsync();
        });

        public ICommand CloseCustomerDetailCommand => new Command(() =>
        {
            CloserCustomerDetailCommand();
        });

        /// <summary>
        /// Sends with this item as sender. Subscribers must listen for this exact message text.
        /// </summary>
        private void CloserCustomerDetailCommand()
        {
            MessagingCenter.Send<object>(this, "DimissBottomPopup");
        }

        /// <summary>
        /// A blank phone only shows a toast. A platform without dialing support raises
        /// FeatureNotSupportedException, which gets its own message. Any other exception is
        /// reported as an invalid number, with the number inserted into the message.
        /// </summary>
        void CallPhone()
        {
            if (string.IsNullOrWhiteSpace(Phone))
            {
                _dialog.ShowToast(AppResource.NoAssociatedPhoneMessage);
                return;
            }

            try
            {
                _phoneDialer.Open(Phone);
            }
            catch (FeatureNotSupportedException)
            {
                _dialog.ShowToast(AppResource.CallingPhoneIsNotSupportedOnThisDevice);
            }
            catch
            {
                _dialog.ShowToast(string.Format(AppResource.PhoneIsNotValid, Phone));
            }
        }

        public ICommand SendEmailCommand => new Command(async () =>
        {
            await SendEmailAsync();
        });

        /// <summary>
        /// Composes with a null subject and body and Email as the only recipient. Only
        /// FeatureNotSupportedException is caught here; other exceptions propagate to the command.
        /// </summary>
        async Task SendEmailAsync()
        {
            if (string.IsNullOrWhiteSpace(Email))
            {
                _dialog.ShowToast(AppResource.NoAssociatedEmailMessage);
                return;
            }

            try
            {
                await _email.ComposeAsync(null, null, Email);
            }
            catch (FeatureNotSupportedException)
            {
                _dialog.ShowToast(AppResource.SendingEmailIsNotSupportedOnThisDevice);
            }
        }

        /// <summary>
        /// Needs ParentViewModel and User to be set. The visitee is the customer on this card and
        /// the visitor is the session user.
        /// </summary>
        private void CheckIn() => ParentViewModel.RunInBackground(async () => await CheckInAsync(User.Id, _session.CurrentUser.Id));

        /// <summary>
        /// Builds a check-in that is not part of a journey plan, initializes it and performs it
        /// through the task manager. Results are checked in order: success shows a toast, a
        /// connectivity failure shows an alert, user cancellation shows nothing, and anything else
        /// alerts the exception message. Cancellation must be tested before the last line, or
        /// cancelling would raise an alert.
        /// </summary>
        async Task CheckInAsync(int visiteeId, int visitorId)
        {
            var checkInTask = new BasicCheckInTask
            {
                IsPartOfJourneyPlan = false,
                VisiteeId = visiteeId,
                VisitorId = visitorId
            };

            _taskManager.Initialize(checkInTask);

            var result = await _taskManager.PerformAsync(checkInTask);

            if (result.IsSuccessful)
            {
                _dialog.ShowToast(_taskManager.GetSuccessfulMessage(checkInTask));
                return;
            }

            if (result.IsFailedDueToInternet)
            {
                await _dialog.AlertAsync(AppResource.TaskFailedDueToInternetMessage, AppResource.NoInternet);
                return;
            }

            if (result.Exception is UserCanceledException)
            {
                return;
            }

            await _dialog.AlertAsync(result.Exception.Message);
        }

        /// <summary>
        /// VisitDate.Value throws InvalidOperationException when VisitDate is null, so callers
        /// offering tasks must pass a visit date to FromWpUser.
        /// </summary>
        async Task PerformTasksAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
                await _navigation.Navigate<TasksViewModel, TasksParameter>(new TasksParameter
                {
                    User = User,
                    VisitDate = VisitDate.Value,
                    IsUserToVisit = IsUserToVisit
                }));
        }

        #endregion

        /// <summary>
        /// A null user returns a blank item with none of the flags, the parent or the dates
        /// applied. The debtor statement flag is kept only when the user has at least one
        /// attachment, because ViewDebtorStatementAsync opens the first attachment. For example,
        /// canViewDebtorStatement true with no attachments gives false.
        /// </summary>
        public static SelectedUserItemViewModel FromWpUser(BaseViewModel parentViewModel, WpUser user, bool canCheckIn = false, bool canPerformTasks = false, bool canSwitchUsers = false, bool canViewAgeingReport = false, bool canViewDebtorStatement = false, bool toShowDetails = false, DateTime? visitDate = null, bool isUserToVisit = false)
        {
            if (user == null)
            {
                return new SelectedUserItemViewModel();
            }

            if (canViewDebtorStatement)
            {
                canViewDebtorStatement = user.Attachments?.Any() == true;
            }

            // CompanyName falls back to the full name when the company name is blank, and
            // placeholder emails become empty so HasEmail is false. Price tags are wrapped in
            // parentheses only when present. The temporary coordinates start from the billing
            // address text values, or empty strings.
            var item = new SelectedUserItemViewModel
            {
                User = user,
                CanCheckIn = canCheckIn && !canPerformTasks,
                CanPerformTasks = canPerformTasks,
                CanSwitchUsers = canSwitchUsers,
                CanViewAgeingReport = canViewAgeingReport,
                CanViewDebtorStatement = canViewDebtorStatement,
                Code = user.IsCustomer ? user.DebtorCode : string.Empty,
                CompanyName = !string.IsNullOrWhiteSpace(user.GetCompanyName()) ? user.GetCompanyName() : user.GetFullName(),
                Email = !user.HasPlaceholderEmail() ? user.Email : string.Empty,
                FullName = user.GetFullName(),
                BillingAddress = user.BillingAddress?.ToAddressOnlyString() ?? string.Empty,
                ParentViewModel = parentViewModel,
                Phone = user.BillingAddress?.Phone,
                PriceTagsString = user.PriceTags?.Any() == true ? $"({user.PriceTags.SafeJoin(", ", false)})" : string.Empty,
                RolesString = user.Roles?.Select(role => role.Name).SafeJoin(", ", false),
                ToShowDetails = toShowDetails,
                VisitDate = visitDate,
                IsUserToVisit = isUserToVisit,
                TemporaryLatitude = user.BillingAddress?.LatitudeValue ?? string.Empty,
                TemporaryLongitude = user.BillingAddress?.LongitudeValue ?? string.Empty,

            };

            return item;
        }

        /// <summary>
        /// Opens the first attachment's URL as the debtor statement. This relies on FromWpUser
        /// having enabled the command only when attachments exist.
        /// </summary>
        private async Task ViewDebtorStatementAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await _pdfExecutor.ViewAsync(AppResource.DebtorStatement, User.Attachments.First().Url);
            });
        }

        /// <summary>
        /// Builds a parameter that opens the customer statement in the internal ageing report mode
        /// for the given user.
        /// </summary>
        private static CustomerStatementParameter GetCustomerStatementParameter(WpUser user)
        {
            return new CustomerStatementParameter
            {
                Mode = DetailsMode.AgeingReportInternal,
                User = user
            };
        }

        /// <summary>
        /// Does nothing unless ShouldShowLocation is true. Otherwise it opens the platform map at
        /// the billing coordinates, labelled with the billing address text.
        /// </summary>
        public async Task ShowLocationAsync()
        {
            if (!ShouldShowLocation)
                return;
            var latitude = User.BillingAddress.Latitude;
            var longitude = User.BillingAddress.Longitude;
            var position = new Location(latitude, longitude);
            var options = new MapLaunchOptions
            {
                Name = BillingAddress
            };

            await Map.OpenAsync(position, options);
        }

        /// <summary>
        /// Only when UserDetailsViewModel reports a change does it refresh the user and broadcast
        /// "UserUpdated" with User. Reading UserDetailsViewModel here builds it if nothing has yet.
        /// </summary>
        private async Task UpdateShippingAddress(ShippingAddressItemViewModel itemViewModel)
        {
            var result = await UserDetailsViewModel.UpdateOrDeleteAddressAsync(itemViewModel);
            if (result)
            {
                await UserDetailsViewModel.UpdateUserAsync(false);
                MessagingCenter.Send<object, WpUser>(this, "UserUpdated", User);
            }
        }

        /// <summary>
        /// Same flow as updating: the user is refreshed and the change broadcast only when creation
        /// reports success.
        /// </summary>
        private async Task CreateShippingAddress()
        {
            var result = await UserDetailsViewModel.CreateNewShippingAddressAsync();
            if (result)
            {
                await UserDetailsViewModel.UpdateUserAsync(false);
                MessagingCenter.Send<object, WpUser>(this, "UserUpdated", User);
            }
        }

        /// <summary>
        /// Overview is always added first. For example, a user allowed only product licenses gets
        /// Overview and ProductLicense, so index 1 selects licenses.
        /// </summary>
        private async void InitializeCustomerSegmentItems()
        {
            var customerSegmentItems = new ObservableCollection<string>();
            customerSegmentItems.Add(AppResource.Overview);

            if (IsUserAllowedToViewShippingAddresses)
            {
                customerSegmentItems.Add(AppResource.ShippingAddress);
            }

            if (IsCustomerProductLicenseEnable)
            {
                customerSegmentItems.Add(AppResource.ProductLicense);
            }
            CustomerSegmentItems = customerSegmentItems;
        }

        /// <summary>
        /// Returns false when there is no user, or when either coordinate is exactly 0. For
        /// example, latitude 0 and longitude 10 gives false. Any exception while reading the
        /// billing address, such as a null address, is logged and also yields false.
        /// </summary>
        public bool ShouldShowLocation
        {
            get
            {
                try
                {
                    var createdUser = User;
                    if (createdUser == null)
                        return false;
                    var latitude = createdUser.BillingAddress.Latitude;
                    var longitude = createdUser.BillingAddress.Longitude;
                    return latitude != 0 && longitude != 0;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(DebugUtils.GetExceptionMessage(exception));
                    return false;
                }
            }
        }

        private bool _isMapVisible;
        public bool IsMapVisible
        {
            get => _isMapVisible;
            set
            {
                if (_isMapVisible == value)
                {
                    return;
                }
                _isMapVisible = value;
                RaisePropertyChanged(() => IsMapVisible);
            }
        }

        private bool _isLoadingVisible;
        public bool IsLoadingVisible
        {
            get => _isLoadingVisible;
            set
            {
                if (_isLoadingVisible == value)
                {
                    return;
                }
                _isLoadingVisible = value;
                RaisePropertyChanged(() => IsLoadingVisible);
            }
        }

        /// <summary>
        /// Text form of the billing latitude, seeded by FromWpUser. Setting it also notifies
        /// TemporaryLatitudeValue, which parses it.
        /// </summary>
        string _temporaryLatitude;
        public string TemporaryLatitude
        {
            get => _temporaryLatitude;
            set
            {
                if (string.Equals(_temporaryLatitude, value, StringComparison.Ordinal))
                {
                    return;
                }
                _temporaryLatitude = value;
                RaisePropertyChanged(() => TemporaryLatitudeValue);
                RaisePropertyChanged(() => TemporaryLatitude);
            }
        }

        string _temporaryLongitude;
        public string TemporaryLongitude
        {
            get => _temporaryLongitude;
            set
            {
                if (string.Equals(_temporaryLongitude, value, StringComparison.Ordinal))
                {
                    return;
                }
                _temporaryLongitude = value;
                RaisePropertyChanged(() => TemporaryLongitudeValue);
                RaisePropertyChanged(() => TemporaryLongitude);
            }
        }

        /// <summary>
        /// ConvertToDouble is given 0 as the fallback, so empty or unparsable text produces 0.
        /// </summary>
        public double TemporaryLatitudeValue => TemporaryLatitude.ConvertToDouble(0d);
        public double TemporaryLongitudeValue => TemporaryLongitude.ConvertToDouble(0d);

        /// <summary>
        /// CaptureGPSLocationAsync reads Y as latitude and X as longitude from this point.
        /// </summary>
        private Point _mapCenterPoint;
        public Point MapCenterPoint
        {
            get => _mapCenterPoint;
            set
            {
                if (_mapCenterPoint == value)
                {
                    return;
                }
                _mapCenterPoint = value;
                RaisePropertyChanged(() => MapCenterPoint);
            }
        }


        public ICommand GpsLocationServiceAlertCommand => new Command(() =>
        {
            GpsLocationServiceAlert();
        });

        public ICommand GpsLocationPermissionAlertCommand => new Command(() =>
        {
            GpsLocationPermissionAlert();
        });

        /// <summary>
        /// Nothing in this class assigns this command. CaptureGPSLocationAsync executes it to
        /// refresh MapCenterPoint, so it must be set before capture is used. A null command throws
        /// inside the capture's try block and ends in the error toast.
        /// </summary>
        private ICommand _getMapCenterPointCommand;
        public ICommand GetMapCenterPointCommand
        {
            get => _getMapCenterPointCommand;
            set
            {
                if (Equals(_getMapCenterPointCommand, value))
                {
                    return;
                }
                _getMapCenterPointCommand = value;
                RaisePropertyChanged(() => GetMapCenterPointCommand);
            }
        }

        /// <summary>
        /// Also assigned from outside. It is executed after the new coordinates are written into
        /// User.
        /// </summary>
        private ICommand _updateLocationCommand;
        public ICommand UpdateLocationCommand
        {
            get => _updateLocationCommand;
            set
            {
                if (Equals(_updateLocationCommand, value))
                {
                    return;
                }
                _updateLocationCommand = value;
                RaisePropertyChanged(() => UpdateLocationCommand);
            }
        }

        private ICommand _viewPopupWindowCommand;
        public ICommand ViewPopupWindowCommand
        {
            get => _viewPopupWindowCommand;
            set
            {
                if (Equals(_viewPopupWindowCommand, value))
                {
                    return;
                }
                _viewPopupWindowCommand = value;
                RaisePropertyChanged(() => ViewPopupWindowCommand);
            }
        }

        public ICommand CaptureGPSLocationCommand => new Command(async () =>
        {
            await CaptureGPSLocationAsync();
        });

        /// <summary>
        /// Read from the session on every access and passed to each repository call.
        /// </summary>
        private Supplier Supplier => _session.Supplier;

        /// <summary>
        /// Order of steps: refresh MapCenterPoint, show the loader, and fail at once in offline
        /// mode (the thrown exception lands in the catch). It then saves the old coordinates,
        /// writes the center point as strings, notifies through UpdateLocationCommand, records
        /// analytics with old and new values, updates the server and then the local database. Any
        /// exception hides the loader and shows the error toast.
        /// </summary>
        private async Task CaptureGPSLocationAsync()
        {
            try
            {
                GetMapCenterPointCommand.Execute(null);
                IsLoadingVisible = true;

                if (_session.IsOfflineMode)
                {
                    throw new Exception();
                }

                var oldLatitude = User.BillingAddress.LatitudeValue;
                var oldLongitude = User.BillingAddress.LongitudeValue;

                User.BillingAddress.LatitudeValue = MapCenterPoint.Y.ToString();
                User.BillingAddress.LongitudeValue = MapCenterPoint.X.ToString();

                var updatedLatitude = User.BillingAddress.LatitudeValue;
                var updatedLongitude = User.BillingAddress.LongitudeValue;

                UpdateLocationCommand.Execute(null);

                AnalyticsServiceUtil.TrackUpdatedGpsLocation(_analytics, User, oldLatitude, oldLongitude, updatedLatitude, updatedLongitude);

                await _userRepository.UpdateUserDetailsAsync(Supplier, User, null);
                _userRepository.AddOrUpdateUserToLocalDatabase(Supplier, User);

                IsLoadingVisible = false;

                _dialog.ShowToast(AppResource.CaptureGPSLocationSuccessMessage);
            }
            catch
            {
                IsLoadingVisible = false;
                _dialog.ShowToast(AppResource.CaptureGPSLocationErrorMessage);
            }
        }

        /// <summary>
        /// Both alert helpers only show a toast. They are exposed as commands for the view to
        /// raise.
        /// </summary>
        private void GpsLocationServiceAlert()
        {
            _dialog.ShowToast(AppResource.GpsLocationServiceAlertMessage);
        }

        private void GpsLocationPermissionAlert()
        {
            _dialog.ShowToast(AppResource.GpsLocationPermissionAlertMessage);
        }

        /// <summary>
        /// Re-entry guard shared by the create, edit and delete license commands, so a second tap
        /// during one operation is ignored.
        /// </summary>
        private bool _isButtonPressed;
        public bool IsButtonPressed
        {
            get => _isButtonPressed;
            set
            {
                if (_isButtonPressed == value)
                {
                    return;
                }
                _isButtonPressed = value;
                RaisePropertyChanged(() => IsButtonPressed);
            }
        }

        /// <summary>
        /// Read from the cloud settings on each access.
        /// </summary>
        public bool IsJourneyPlanVersion2Enable => _settings.CloudSettings.SettingsJourneyPlan.Version2;

        /// <summary>
        /// Loaded whenever CustomerSegmentIndex changes. Create, edit and delete update it in place
        /// rather than reloading it.
        /// </summary>
        private ObservableCollection<ProductLicenseModel> _productLicenseList;
        public ObservableCollection<ProductLicenseModel> ProductLicenseList
        {
            get => _productLicenseList;
            set
            {
                if (Equals(ProductLicenseList, value))
                {
                    return;
                }
                _productLicenseList = value;
                RaisePropertyChanged(() => ProductLicenseList);
            }
        }

        public ICommand CreateProductLicenseCommand => new Command(async () =>
        {
            await CreateProductLicenseAsync();
        });

        public ICommand EditProductLicenseCommand => new Command<ProductLicenseModel>(async (ProductLicenseModel productLicense) =>
        {
            await EditProductLicenseAsync(productLicense);
        });

        public ICommand DeleteProductLicenseCommand => new Command<ProductLicenseModel>(async (ProductLicenseModel productLicense) =>
        {
            await DeleteProductLicenseAsync(productLicense);
        });

        /// <summary>
        /// Navigates to the license screen and awaits its result. A null result adds nothing.
        /// </summary>
        public async Task CreateProductLicenseAsync()
        {
            if (IsButtonPressed)
            {
                return;
            }
            IsButtonPressed = true;

            var parameter = new ProductLicenseParameter
            {
                IsEditMode = false,
                SelectedUser = User
            };

            var item = await _navigation.Navigate<ProductLicenseViewModel, ProductLicenseParameter, ProductLicenseModel>(parameter);

            if (item != null)
            {
                ProductLicenseList.Add(item);
            }

            // The guard is released only after a short delay, so a tap arriving right after
            // returning is still ignored.
            await Task.Delay(50);
            IsButtonPressed = false;
        }

        /// <summary>
        /// An edited result is copied onto the existing instance, so the list keeps the same object
        /// at the same position. The cart is then told to reload the selected customer.
        /// </summary>
        public async Task EditProductLicenseAsync(ProductLicenseModel productLicenseModel)
        {
            if (IsButtonPressed)
            {
                return;
            }
            IsButtonPressed = true;

            var parameter = new ProductLicenseParameter
            {
                IsEditMode = true,
                SelectedUser = User,
                ProductLicense = productLicenseModel
            };

            var item = await _navigation.Navigate<ProductLicenseViewModel, ProductLicenseParameter, ProductLicenseModel>(parameter);

            if (item != null)
            {
                OverwriteExistingProductLicense(productLicenseModel, item);
                MessagingCenter.Send<object, bool>(this, "CartSelectedCustomerReload", true);
            }

            await Task.Delay(50);
            IsButtonPressed = false;
        }

        /// <summary>
        /// Every return path after the guard is set clears it again: a declined confirmation, a
        /// failed server delete (which also shows an alert and leaves the list unchanged), and
        /// normal completion.
        /// </summary>
        public async Task DeleteProductLicenseAsync(ProductLicenseModel productLicenseModel)
        {
            if (IsButtonPressed)
            {
                return;
            }
            IsButtonPressed = true;

            var result = await _dialog.ConfirmAsync(AppResource.AreYouSureYouWantToDeleteThisProductLicense, AppResource.Confirm);
            if (!result)
            {
                IsButtonPressed = false;
                return;
            }

            try
            {
                var supplier = this.Supplier;
                await _productRepository.DeleteProductLicenseAsync(supplier, User, productLicenseModel.Id);
            }
            catch
            {
                _dialog.Alert(AppResource.DeleteProductLicenseErrorMessage, AppResource.DeleteFailed);
                IsButtonPressed = false;
                return;
            }

            // ToList makes a copy so List.FindIndex can locate the entry by Id. If no entry
            // matches, nothing is removed and no reload message is sent.
            var index = ProductLicenseList.ToList().FindIndex(i => i.Id == productLicenseModel.Id);
            if (index != -1)
            {
                ProductLicenseList.RemoveAt(index);
                MessagingCenter.Send<object, bool>(this, "CartSelectedCustomerReload", true);
            }

            await Task.Delay(50);
            IsButtonPressed = false;
        }

        /// <summary>
        /// Copies the editable fields but not Id, so the object keeps its identity. A blank
        /// LicenseName becomes AppResource.Dash.
        /// </summary>
        private void OverwriteExistingProductLicense(ProductLicenseModel uneditedProductLicense, ProductLicenseModel editedProductLicense)
        {
            uneditedProductLicense.Attachments = editedProductLicense.Attachments;
            uneditedProductLicense.ExpiryDate = editedProductLicense.ExpiryDate;
            uneditedProductLicense.LicenseName = string.IsNullOrEmpty(editedProductLicense.LicenseName) ? AppResource.Dash : editedProductLicense.LicenseName;
            uneditedProductLicense.LicenseTypeId = editedProductLicense.LicenseTypeId;
            uneditedProductLicense.ProductGroups = editedProductLicense.ProductGroups;
            uneditedProductLicense.MediaAttachments = editedProductLicense.MediaAttachments;
            uneditedProductLicense.SelectedProductLicenseType = editedProductLicense.SelectedProductLicenseType;
            uneditedProductLicense.ProductGroupItems = editedProductLicense.ProductGroupItems;
        }
    }  
}
