/*
 * Keeps a local database cache of supplier customers filled from the Azure service, reads it back
 * filtered and ordered, and starts a supplier site session. The fetch methods write the
 * SupplierCustomer and UserSuppliers rows that GetSupplierCustomers, GetUsersSuppliersByEmail and
 * GetDirectWhiteLabelSupplier later read, so those reads return nothing useful until a fetch has
 * run. The B2C supplier is looked up once and held in a static field shared by every instance.
 * InitializeSupplierSite sets the session's current supplier, initializes the pre-supplier context
 * when needed, validates the signed-in user against the supplier and then navigates to the root
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using Alvevo.SharedLibrary;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Reflection;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.Arclight.Base.Core.Repositories {
    public class SupplierRepository : ISupplierRepository {
        private readonly IDatabaseService _database;
        private readonly IAzureService _azure;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ISessionService _sessionService;
        private readonly IInitializerService _initializerService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;
        /// <summary>
        /// Static, so a value resolved by any instance is seen by all of them; null means it has
        /// not been resolved yet.
        /// </summary>
        private static Supplier _b2cSupplier;

        public Supplier B2CSupplier {
            get => _b2cSupplier;
            set => _b2cSupplier = value;
        }

        public SupplierRepository (IDatabaseService database, IAzureService azure, IAppConfigurationService appConfigurationService, IAnalyticsService analyticsService, ISessionService sessionService, IInitializerService initializerService, IMvxNavigationService navigationService, IUserDialogs userDialogs) {
            _database = database;
            _azure = azure;
            _appConfigurationService = appConfigurationService;
            _analyticsService = analyticsService;
            _sessionService = sessionService;
            _initializerService = initializerService;
            _navigationService = navigationService;
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// A non-empty filter is lowercased and matched with Contains against
        /// SupplierNameLowerExpression; a null or empty filter applies no condition, and the range
        /// 0 to int.MaxValue reads every matching row.
        /// </summary>
        public IList<SupplierCustomer> GetSupplierCustomers(string filterText = null) {
            LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (!string.IsNullOrEmpty(filterText)) {
                filterText = filterText.ToLower();
                queryBuilder.Contains(nameof(SupplierCustomer.SupplierNameLowerExpression), filterText);
            }
            List<SupplierCustomer> restultList = _database.Get<SupplierCustomer>(queryBuilder.ToQuery(), 0, int.MaxValue);
            // A null or empty result is returned as it is; otherwise hidden suppliers are dropped
            // and the rest sorted by Index.
            if (restultList != null && restultList.Any()) {
                restultList = restultList.Where(s => IsVisible(s)).OrderBy(s => s.Index).ToList();
            }
            return restultList;
        }

        /// <summary>
        /// A null or empty response leaves the cache untouched and still returns true, so the
        /// result does not tell whether anything was cached.
        /// </summary>
        public async Task<bool> FetchAndCacheAllSupplierCustomersAsync() {
            List<Models.Azure.Supplier> suppliers = await _azure.GetSuppliers() ?? new List<Models.Azure.Supplier>();
            if (!suppliers.Any()) {
                return true; // just return without updating
            }

            // Suppliers are converted in name order, so ReplaceAll receives them sorted by Name.
            var supplierCustomers = suppliers.OrderBy(supplier => supplier.Name).Select(supplier => new SupplierCustomer(Supplier.FromAzureSupplier(supplier)))
                .Where(sc => sc != null).ToList();
            _database.ReplaceAll(supplierCustomers);
            return true;
        }

        /// <summary>
        /// Same flow as FetchAndCacheAllSupplierCustomersAsync, except that the first supplier in
        /// name order also becomes the session's current supplier; for names "Beta" and "Alpha",
        /// Alpha is set.
        /// </summary>
        public async Task<bool> FetchAndCacheNewHomepageAllSupplierCustomersAsync() {
            List<Models.Azure.Supplier> suppliers = await _azure.GetSuppliers() ?? new List<Models.Azure.Supplier>();
            if (!suppliers.Any()) {
                return true; // just return without updating
            }

            var supplierCustomers = suppliers.OrderBy(supplier => supplier.Name).Select(supplier => new SupplierCustomer(Supplier.FromAzureSupplier(supplier)))
                .Where(sc => sc != null).ToList();

            if (supplierCustomers.Any()) {
                _sessionService.SetCurrentSupplier(supplierCustomers[0].Supplier);
            }
            _database.ReplaceAll(supplierCustomers);
            return true;
        }

        /// <summary>
        /// A null email returns an empty list and an empty string returns every cached row. Any
        /// other value is compared exactly, and emails are lowercased when cached, so only a
        /// lowercase argument can match.
        /// </summary>
        public IList<UserSuppliers> GetUsersSuppliersByEmail(string email = null) {
            if (email == null) {
                return new List<UserSuppliers>();
            }

            LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();
            var suppliersList = _database.Get<UserSuppliers>(queryBuilder.ToQuery(), 0, int.MaxValue).ToList();

            if (!string.IsNullOrEmpty(email)) {
                return suppliersList.Where(u => u.Email == email).ToList();
            }
            return suppliersList;
        }

        public async Task<bool> FetchAndCacheFullSuppliersCutomersAsync() {
            bool isSucessfull = false;
            await _azure.GetSuppliers();
            // Linked records are looked up by both the signed-in user's email and phone, and only
            // records whose IsValid is true are kept.
            Models.Azure.User signedInUser = await _azure.GetSignedInUser(false);
            IList<Models.Azure.DetailedWcUser> listOfUserSuppliersDetails = await _azure.GetLinkedDetailedWcUsersAsync(signedInUser.Email, signedInUser.Phone);

            // An empty or null list leaves both caches untouched; both branches return true, so
            // only an exception keeps this from returning true.
            if (!listOfUserSuppliersDetails.IsNullOrEmpty()) {
                var listOfValidUserSuppliers = listOfUserSuppliersDetails.Where(w => w.IsValid).ToList();

                // Records are sorted by supplier name, with a null name treated as empty, then
                // grouped by subdomain; GroupBy keeps first-occurrence order, so groups follow
                // name order. Each group is then sorted by WcUser email and flattened. For
                // example, "Acme" with emails z@ and b@ plus "Bolt" gives Acme/b@, Acme/z@, Bolt.
                var supplierCustomers = new List<SupplierCustomer>(listOfValidUserSuppliers.OrderBy(x => x.Supplier.Name ?? string.Empty).GroupBy(o => o.Supplier.Subdomain).Select(s => new {
                    SupplierCustomers = s.OrderBy(t => t.WcUser.Email).Select(supplierCustomer =>
                    new SupplierCustomer(Supplier.FromAzureSupplier(supplierCustomer.Supplier), supplierCustomer.WcUser.Email, supplierCustomer.User.Phone) {
                        Email = supplierCustomer.WcUser.Email,
                        Role = supplierCustomer.WcUser.Role,
                        Status = (CustomerStatus)Enum.Parse(typeof(CustomerStatus), supplierCustomer.WcUser.Status),
                        IsDirectEnabled = supplierCustomer.IsDirectEnabled,
                        UserCompanyName = supplierCustomer.User.CompanyName,
                        UserFullName = supplierCustomer.User.FullName
                    }).ToList() }).SelectMany(i => i.SupplierCustomers));

                // Sequential indexes let GetSupplierCustomers restore this exact order through
                // OrderBy(Index).
                for (int i = 0; i < supplierCustomers.Count; i++) {
                    supplierCustomers[i].Index = i;
                }

                _database.ReplaceAll(supplierCustomers);

                // One UserSuppliers row per user email, with a lowercased key, the first record's
                // User and all of that user's records as items.
                var userSuppliers = listOfValidUserSuppliers.OrderBy(o => o.User.Email).GroupBy(g => g.User.Email).Select(
                    s => new UserSuppliers() {
                        Email = s.Key.ToLower(),
                        User = s.ToList().First().User,
                        UserSuppliersItems = s.ToList()
                    });
                _database.ReplaceAll(userSuppliers);

                isSucessfull = true;
            } else {
                isSucessfull = true;
            }

            return isSucessfull;
        }

        private bool IsVisible(SupplierCustomer supplier) {
            // Filter out Essential Rewards because it is now the default supplier.
            return supplier.Supplier.Subdomain != "norrovos";
        }

        /// <summary>
        /// Reads through GetSupplierCustomers, so hidden suppliers never match, and compares
        /// subdomains without regard to case. In direct-only mode a match must also be
        /// non-representative and have IsDirectEnabled set. Returns the first match's Supplier, or
        /// null.
        /// </summary>
        public Supplier GetDirectWhiteLabelSupplier(string supplierSubdomain, bool isFilteringDirectOnly = false) {
            var suppliers = this.GetSupplierCustomers();

            if (isFilteringDirectOnly) {
                return suppliers?.FirstOrDefault(s => s.Supplier.Subdomain.EqualsIgnoreCase(supplierSubdomain) && !s.IsRepresentative && s.IsDirectEnabled)?.Supplier;
            }

            return suppliers?.FirstOrDefault(s => s.Supplier.Subdomain.EqualsIgnoreCase(supplierSubdomain))?.Supplier;
        }

        /// <summary>
        /// A synchronous HTTP lookup; a null response gives null, and anything else is converted
        /// with Supplier.FromAzureSupplier.
        /// </summary>
        public Supplier GetSupplierBySubdomain(string subdomain) {
            var supplier = AzureService.GetSupplierBySubdomainViaHttpClient(subdomain);
            if (supplier == null)
                return null;

            return Supplier.FromAzureSupplier(supplier);
        }

        /// <summary>
        /// The cached value is returned when present; a failed lookup stores null, so the next call
        /// tries the lookup again.
        /// </summary>
        public async Task<Supplier> GetB2CSupplierAsync() {
            var b2cSupplier = B2CSupplier;
            if (b2cSupplier != null) {
                return b2cSupplier;
            }

            b2cSupplier = GetSupplierBySubdomain(await WhiteLabelConstants.GetNorroVoSubdomainAsync());
            B2CSupplier = b2cSupplier;

            return b2cSupplier;
        }

        public async Task<bool> IsUserInExistingSupplierSite(SupplierItemViewModel supplierItemViewModel) {
            var user = await _azure.GetSignedInUser(false);
            // True when the item's customer email differs from the signed-in user's email.
            return supplierItemViewModel.Supplier.Email != user.Email;
        }

        public async Task<bool> InitializeSupplierSite(Supplier supplier, bool isFromNotification = false, bool isLoadingShown = false, bool isLoadingToastShown = false) {
            // Wraps the supplier in a new SupplierCustomer and item view model so both overloads
            // share one flow.
            var supplierItemViewModel = new SupplierItemViewModel(new SupplierCustomer(supplier));
            return await InitializeSupplierSite(supplierItemViewModel, isFromNotification, isLoadingShown, isLoadingToastShown);
        }

        public async Task<bool> InitializeSupplierSite(SupplierItemViewModel supplierItemViewModel, bool isFromNotification = false, bool isLoadingShown = false, bool isLoadingToastShown = false) {
            if (isLoadingShown) {
                _userDialogs.ShowLoading();
            }

            string methodName = MethodBase.GetCurrentMethod().Name;
            var applicationName = _appConfigurationService.Type;
            var currentUser = _sessionService.CurrentUser;
            Models.Azure.User signedInUser = await _azure.GetSignedInUser(false);
            var userEmail = signedInUser.Email;
            // A customer email other than the signed-in one forces the pre-supplier initialization
            // even when the initializer already reports being initialized.
            var isOtherUser = supplierItemViewModel.Supplier.Email != userEmail;

            var supplier = supplierItemViewModel.Supplier.Supplier;
            var supplierName = supplierItemViewModel.Name;
            Exception loadSettingException = null;

            // The current supplier is set before initialization. Only the not-initialized branch
            // below removes it again; the exception and validation-failure paths leave it set.
            _sessionService.SetCurrentSupplier(supplier);
            if (!_initializerService.IsInitialized || isOtherUser) {
                try {
                    if (isLoadingToastShown) {
                        _userDialogs.ShowToast(supplierName);
                    }
                    await _initializerService.InitializePreSupplierContextAsync(supplier);
                } catch {
                    _userDialogs.HideLoading();
                    return false;
                }
            }
            // IsInitialized is read again after the try, so an initialization that completed
            // without setting the flag falls through to the analytics branch.
            if (_initializerService.IsInitialized) {
                // Validation runs with messages shown; a rejected user gets false and no
                // navigation happens.
                if (!await CanUserLoginToSupplierAsync(signedInUser, supplier, true)) {
                    _userDialogs.HideLoading();
                    return false;
                }
                var parameter = new RootViewModelParameter(isFromNotification);
                // The loading dialog is hidden only after navigation completes; HideLoading is
                // also called when no loading dialog was shown.
                await _navigationService.Navigate<RootViewModel, RootViewModelParameter>(parameter);
                _userDialogs.HideLoading();
                return true;
            } else {
                var user = _sessionService.SelectedCustomer;
                // Failure is tracked under the SuppliersViewModel type, together with the
                // session's selected customer and the current user.
                AnalyticsServiceUtil.TrackUnableToLoadSettings<SuppliersViewModel>(_analyticsService, methodName, applicationName, supplier, user, currentUser, loadSettingException);
                _sessionService.RemoveCurrentSupplier();
                _userDialogs.HideLoading();
                return false;
            }
        }

        /// <summary>
        /// Reads the rep and drive view-mode flags from the app configuration and delegates the
        /// whole check to HomeViewModel.ValidateUserVsSupplierAsync.
        /// </summary>
        async Task<bool> CanUserLoginToSupplierAsync(Models.Azure.User signedInUser, Supplier supplier, bool isShowingMessage) {
            var initializerService = _initializerService;
            var appConfigurationService = _appConfigurationService;
            var isRepViewMode = appConfigurationService.IsRep;
            var isDriveViewMode = appConfigurationService.IsDrive;
            var userDialogs = _userDialogs;
            return await HomeViewModel.ValidateUserVsSupplierAsync(signedInUser, supplier, initializerService, userDialogs, isShowingMessage, isRepViewMode, isDriveViewMode);
        }
    }
}
