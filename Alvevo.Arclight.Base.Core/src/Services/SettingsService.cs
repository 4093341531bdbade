/*
 * Keeps per-supplier copies of three remote settings objects (cloud settings, settings portal,
 * site meta) in a preferences store, and derives several values from them: currency code and
 * symbol, whether to show a shipping progress bar, catalog display mode and product licenses.
 * Every stored value lives under a key built from a name plus the supplier's subdomain, falling
 * back to the session's supplier when none is passed. Readers first look in preferences and only
 * fetch on a miss, while RefreshSiteSettingsAsync fetches all three objects, saves the valid ones
 * and then recomputes the derived values from what was saved. The rest are helpers that build
 * document view groups and look up status names from the cached settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Injected collaborators: preferences hold every cached value, the fetch service supplies
        /// fresh copies, and the session provides the default supplier, current user and offline
        /// flag.
        /// </summary>
        private readonly IRestConnectivityService _restConnectivity;
        private readonly IFastPreferencesService _preferences;
        private readonly ISessionService _session;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly IFetchService _fetchService;
        private readonly IConnectivity _connectivity;

        public SettingsService(
            ISessionService session,
            IFastPreferencesService preferences,
            IRestConnectivityService restConnectivity,
            IAppConfigurationService appConfiguration,
            IFetchService fetchService,
            IConnectivity connectivity)
        {
            _restConnectivity = restConnectivity;
            _preferences = preferences;
            _session = session;
            _appConfiguration = appConfiguration;
            _fetchService = fetchService;
            _connectivity = connectivity;
        }

        /// <summary>
        /// Reads the cached portal for the session supplier; on a miss it blocks on the fetch with
        /// .Result. A fetched portal without CustomOrderStatuses is returned but not saved, so the
        /// next read fetches again.
        /// </summary>
        public WpSettingsPortal SettingsPortal
        {
            get
            {
                Supplier supplier = null;
                var settingsPortal = _preferences.GetObject<WpSettingsPortal>(GetSupplierPreferencesKey("SettingsPortal", supplier), null);

                if (settingsPortal != null)
                {
                    return settingsPortal;
                }

                settingsPortal = _fetchService.GetSettingsPortal(supplier).Result;
                SetSavedSupplierSettingsPortal(supplier, settingsPortal);

                return settingsPortal;
            }
        }

        /// <summary>
        /// Passing a null supplier makes the key fall back to the session supplier.
        /// </summary>
        public WpCloudSettings CloudSettings => GetCloudSettings(supplier: null);

        /// <summary>
        /// Same pattern as SettingsPortal: a cache hit returns at once, a miss blocks on the fetch
        /// and saves only a site meta that has a Store.
        /// </summary>
        public WpSiteMeta SiteMeta
        {
            get
            {
                Supplier supplier = null;
                string key = GetSupplierPreferencesKey("SiteMeta", supplier);
                var siteMeta = _preferences.GetObject<WpSiteMeta>(key, null);

                if (siteMeta != null)
                {
                    return siteMeta;
                }

                siteMeta = _fetchService.GetSiteMeta(supplier).Result;
                SetSavedSupplierSiteMeta(supplier, siteMeta);

                return siteMeta;
            }
        }

        /// <summary>
        /// Returns whatever SetCurrencyCodeAndSymbolSettings last stored for the session supplier,
        /// or null if it never ran.
        /// </summary>
        public string CurrencySymbol => _preferences.Get(GetSupplierPreferencesKey("CurrencySymbol", null), default(string));

        public string CurrencyCode => _preferences.Get(GetSupplierPreferencesKey("CurrencyCode", null), default(string));

        /// <summary>
        /// Defaults to ListView when nothing has been stored.
        /// </summary>
        public CatalogDisplayMode CatalogDisplayMode => GetCatalogDisplayMode();

        /// <summary>
        /// False until SetShouldShowTopShippingOrderProgressBar has stored a value.
        /// </summary>
        public bool ShouldShowShippingProgressBar => _preferences.Get(GetSupplierPreferencesKey("ShouldShowShippingProgressBar", null), false);

        /// <summary>
        /// Checks only what is already cached and never fetches; all three objects must pass their
        /// validity checks and a user must be signed in.
        /// </summary>
        public bool IsSettingsLoaded(Supplier supplier)
        {
            var cloudSettings = GetSavedSupplierCloudSettings(supplier);
            var settingsPortal = GetSavedSupplierSettingsPortal(supplier);
            var siteMeta = GetSavedSupplierSiteMeta(supplier);
            var currentUser = _session.CurrentUser;

            return IsCloudSettingsValid(cloudSettings) &&
                   IsSettingsPortalValid(settingsPortal) &&
                   IsSiteMetaValid(siteMeta) &&
                   currentUser != null;
        }

        /// <summary>
        /// These three checks decide both what counts as loaded and what the SetSavedSupplier
        /// methods are allowed to store.
        /// </summary>
        private static bool IsCloudSettingsValid(WpCloudSettings cloudSettings)
        {
            return cloudSettings is not null &&
                   cloudSettings.Ordering is not null;
        }

        private static bool IsSettingsPortalValid(WpSettingsPortal settingsPortal)
        {
            return settingsPortal is not null &&
                   settingsPortal.CustomOrderStatuses is not null;
        }

        private static bool IsSiteMetaValid(WpSiteMeta siteMeta)
        {
            return siteMeta is not null &&
                   siteMeta.Store is not null;
        }

        /// <summary>
        /// Falls back to the code itself when no format is found; for example, "USD" with no
        /// matching supported currency returns "USD".
        /// </summary>
        public string GetCurrencySymbol(string currencyCode)
        {
            // SiteMeta may fetch on a miss, and a fetched SiteMeta may lack Store or Meta, so each
            // step is null-checked.
            var availableCurrencies = SiteMeta?.Store?.Meta?.SupportedCurrencies;
            string currencyFormat = availableCurrencies?.FirstOrDefault(c => c.Currency == currencyCode)?.CurrencyFormat;

            return string.IsNullOrWhiteSpace(currencyFormat) ? currencyCode : currencyFormat;
        }

        /// <summary>
        /// Update CloudSettings, SettingsPortal and SiteMeta.
        /// </summary>
        /// <returns> Is refreshing site settings successful? </returns>
        public async Task<bool> RefreshSiteSettingsAsync(Supplier supplier)
        {
            // The three fetches run one after another, not in parallel, and any exception they
            // throw propagates to the caller.
            var getCloudSettingsTask = await _fetchService.GetCloudSettings(supplier);
            // The message carries the freshly fetched cloud settings before they are validated or
            // saved, so subscribers can receive a value that is never stored.
            MessagingCenter.Send<object, WpCloudSettings>(
                this,
                "SettingUpdated",
                getCloudSettingsTask);
            var getSettingsPortalTask = await _fetchService.GetSettingsPortal(supplier);
            var siteMetaTask = await _fetchService.GetSiteMeta(supplier);

            // An invalid object is skipped, which leaves the previously saved copy in place.
            SetSavedSupplierCloudSettings(supplier, getCloudSettingsTask);
            SetSavedSupplierSettingsPortal(supplier, getSettingsPortalTask);
            SetSavedSupplierSiteMeta(supplier, siteMetaTask);

            // These two must run after the saves, because both read site meta and cloud settings
            // back from preferences rather than from the fetched values.
            SetShouldShowTopShippingOrderProgressBar(supplier);
            SetCurrencyCodeAndSymbolSettings(supplier);

            // True is returned on every path that gets here, whether or not the saves happened.
            return true;
        }

        /// <summary>
        /// Stores the enum name; GetCatalogDisplayMode parses it back.
        /// </summary>
        public void SetCatalogDisplayMode(CatalogDisplayMode catalogDisplayMode)
        {
            _preferences.Set(GetSupplierPreferencesKey("CatalogDisplayMode", null), catalogDisplayMode.ToString());
        }

        /// <summary>
        /// Take the currency code from the selected customer's currency code
        /// as the store currency if can't find the match currency code from supported currency
        /// the store is connected to.
        /// At worst, if not connected or the customer has no selected the currency code,
        /// the default storeMeta currency code will be returned to use on requests.
        /// </summary>
        public void SetCurrencyCodeAndSymbolSettings(Supplier supplier)
        {
            // Trace: a customer with "EUR" whose store lists EUR with format "€" stores code "EUR"
            // and symbol "€". If EUR is not listed, the code itself, "EUR", becomes the symbol.
            // With no customer code, both the code and the symbol come from the store's own
            // currency.
            var selectedCustomerCurrencyCode = _session.SelectedCustomer?.CurrencyCode ?? string.Empty;
            // Reads the saved site meta directly, so this never triggers a fetch.
            var storeMeta = _preferences.GetObject<WpSiteMeta>(GetSupplierPreferencesKey("SiteMeta", supplier), null)?.Store?.Meta;

            var supportedCurrency = storeMeta?.SupportedCurrencies;
            var currencyCodeFormat = supportedCurrency?.FirstOrDefault(c => c.Currency == selectedCustomerCurrencyCode)?.CurrencyFormat ?? selectedCustomerCurrencyCode;

            var storeMetaCurrency = storeMeta?.Currency ?? string.Empty;
            var actualStoreMetaCurrency = string.IsNullOrEmpty(selectedCustomerCurrencyCode) ? storeMetaCurrency : selectedCustomerCurrencyCode;
            var actualCurrencySymbol = string.IsNullOrEmpty(currencyCodeFormat) ? supportedCurrency?.FirstOrDefault(c => c.Currency == storeMetaCurrency)?.CurrencyFormat : currencyCodeFormat;

            _preferences.Set(GetSupplierPreferencesKey("CurrencyCode", supplier), actualStoreMetaCurrency);
            _preferences.Set(GetSupplierPreferencesKey("CurrencySymbol", supplier), actualCurrencySymbol);
        }

        /// <summary>
        /// Example: key "SiteMeta" with subdomain "shop" gives "SiteMeta-shop". With no supplier
        /// passed and none in the session, an empty string is returned instead of a suffixed key.
        /// </summary>
        private string GetSupplierPreferencesKey(string key, Supplier supplier = null)
        {
            if (supplier == null)
            {
                if (_session.Supplier == null)
                {
                    return string.Empty;
                }

                supplier = _session.Supplier;
            }

            return $"{key}-{supplier.Subdomain}";
        }

        /// <summary>
        /// The three savers store only objects that pass their validity checks, so an incomplete
        /// fetch never overwrites a good cached copy.
        /// </summary>
        private void SetSavedSupplierSiteMeta(Supplier supplier, WpSiteMeta siteMeta)
        {
            if (!IsSiteMetaValid(siteMeta))
            {
                return;
            }

            _preferences.SetObject(GetSupplierPreferencesKey("SiteMeta", supplier), siteMeta);
        }

        private void SetSavedSupplierSettingsPortal(Supplier supplier, WpSettingsPortal settingsPortal)
        {
            if (!IsSettingsPortalValid(settingsPortal))
            {
                return;
            }

            _preferences.SetObject(GetSupplierPreferencesKey("SettingsPortal", supplier), settingsPortal);
        }

        private void SetSavedSupplierCloudSettings(Supplier supplier, WpCloudSettings cloudSettings)
        {
            if (!IsCloudSettingsValid(cloudSettings))
            {
                return;
            }

            // Both adjustments change the object in place before it is serialized, so the stored
            // cloud settings already have their document views filtered and their order statuses
            // rebuilt.
            RemoveQuotationDocumentViewIfNeeded(cloudSettings);

            UpdateSalesOrderDocumentViewStatuses(cloudSettings);

            _preferences.SetObject(
                GetSupplierPreferencesKey("CloudSettings", supplier),
                cloudSettings);
        }

        /// <summary>
        /// Without a session supplier nothing is cleared. The derived keys (currency, shipping bar,
        /// catalog mode, product licenses) are left as they are.
        /// </summary>
        public void ClearSettingsInCache()
        {
            var supplier = _session.Supplier;

            if (supplier is null)
            {
                return;
            }

            // The trade agreement flag is reset so that it will be fetched again.
            _preferences.Clear(GetSupplierPreferencesKey("SettingsPortal", null));
            _preferences.Clear(
                GetSupplierPreferencesKey("CloudSettings", null));
            _preferences.Clear(
                GetSupplierPreferencesKey("SiteMeta", null));
            _session.SetIsTradeAgreementSuccessfullyFetched(supplier, false);
        }

        /// <summary>
        /// The "quotation" document view is kept when quotation creation is enabled or when any
        /// workflow constraint mentions the quotation status; otherwise it is removed.
        /// </summary>
        private void RemoveQuotationDocumentViewIfNeeded(WpCloudSettings cloudSettings)
        {
            if (CanCreateQuotation(cloudSettings) || WorkflowConstraintsContainQuotationStatusSlug(cloudSettings))
            {
                return;
            }

            var quotationDocumentView = cloudSettings?.Ordering?.DocumentViewConfiguration?.GetDocumentViews(_appConfiguration)
                ?.FirstOrDefault(documentView => documentView.Code == "quotation");

            if (quotationDocumentView is null)
            {
                return;
            }

            // The removal acts on the list returned by a second GetDocumentViews call with the
            // same configuration.
            cloudSettings.Ordering.DocumentViewConfiguration.GetDocumentViews(_appConfiguration).Remove(quotationDocumentView);
        }

        private bool CanCreateQuotation(WpCloudSettings cloudSettings)
        {
            return cloudSettings?.Ordering?.EnableQuotationCreate == true;
        }

        /// <summary>
        /// A constraint matches if "quotation" appears in either its From or its To statuses. Null
        /// constraints and null status fields count as no match.
        /// </summary>
        private bool WorkflowConstraintsContainQuotationStatusSlug(WpCloudSettings cloudSettings)
        {
            var workflowConstraints = cloudSettings?.Ordering?.WorkflowConstraints;

            if (workflowConstraints is null)
            {
                return false;
            }

            foreach (var constraint in workflowConstraints)
            {
                if (constraint?.OrderStatuses?.From?.Contains("quotation") == true || constraint?.OrderStatuses?.To?.Contains("quotation") == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the statuses of the "sales_order" view. A non-empty OrderStatusesInFilterList
        /// replaces them with one entry per slug: cancelled and completed get their own colors,
        /// every other slug gets a shared default, and all start visible.
        /// </summary>
        private void UpdateSalesOrderDocumentViewStatuses(WpCloudSettings cloudSettings)
        {
            var orderDocumentView = cloudSettings?.Ordering?.DocumentViewConfiguration?.GetDocumentViews(_appConfiguration)
                                        ?.FirstOrDefault(documentView => documentView.Code == "sales_order");

            if (orderDocumentView is null)
            {
                return;
            }

            var newStatuses = orderDocumentView.Statuses ?? new List<WpCloudDocumentViewStatus>();

            if (!cloudSettings.Ordering.OrderStatusesInFilterList.IsNullOrEmpty())
            {
                newStatuses = cloudSettings.Ordering.OrderStatusesInFilterList.Select(statusSlug =>
                {
                    return new WpCloudDocumentViewStatus
                    {
                        Slug = statusSlug,
                        ShouldShowByDefault = true,
                        ColorHex = statusSlug == "cancelled"
                                       ? "FF0C3E"
                                       : statusSlug == "completed"
                                           ? "00B187"
                                           : "3E9DF0"
                    };
                }).ToList();
            }

            // Direct and white-label builds use the Direct list and rep and drive builds use the
            // Rep list; any other build gets null, which leaves the visibility flags as they are.
            var defaultShowByDefaultStatuses = _appConfiguration.IsDirectOrWhiteLabel
                                                   ? cloudSettings.Ordering.DefaultOrderStatusesToShow?.Direct
                                                   : _appConfiguration.IsRepOrDrive
                                                       ? cloudSettings.Ordering.DefaultOrderStatusesToShow?.Rep
                                                       : null;

            // Example: statuses ["processing","cancelled"] with a default list ["processing"] show
            // processing and hide cancelled.
            if (defaultShowByDefaultStatuses is not null)
            {
                foreach (var status in newStatuses)
                {
                    status.ShouldShowByDefault = defaultShowByDefaultStatuses.Contains(status.Slug);
                }
            }

            orderDocumentView.Statuses = newStatuses;
        }

        /// <summary>
        /// Works from the saved site meta and cloud settings, so it reflects whatever
        /// RefreshSiteSettingsAsync managed to store.
        /// </summary>
        private void SetShouldShowTopShippingOrderProgressBar(Supplier supplier)
        {
            var siteMeta = _preferences.GetObject<WpSiteMeta>(GetSupplierPreferencesKey("SiteMeta", supplier), null);
            var cloudSettings = _preferences.GetObject<WpCloudSettings>(GetSupplierPreferencesKey("CloudSettings", supplier), null);
            var shipping = siteMeta?.Store?.Meta?.Shipping;

            var shouldShowShippingProgressBarPreferenceKey = GetSupplierPreferencesKey("ShouldShowShippingProgressBar", supplier);

            // When the cloud setting disables free-shipping progress display, the stored flag is
            // forced to false regardless of the shipping methods.
            if (cloudSettings?.Ordering?.IsFreeShippingProgressDisplayEnabled != true)
            {
                _preferences.Set(shouldShowShippingProgressBarPreferenceKey, false);
                return;
            }

            // an enabled click_and_pick method is enough, the shipping zones are not checked
            var hasClickAndPick = shipping?.OtherShippingMethods?.Any(m =>
                    m.MethodId == "click_and_pick" && m.Enabled) == true;

            var shouldShowShippingProgressBar = hasClickAndPick;

            if (!hasClickAndPick)
            {
                // Zones are visited in ZoneOrder and methods in Order, and a later zone can
                // overwrite an earlier result. Example: a first zone with flat_rate min 50 sets
                // true, then a second zone with free_shipping min 0 sets it back to false.
                var activeShippingZone = GetSortedEnabledZones(shipping);

                if (activeShippingZone != null)
                {
                    foreach (var zone in activeShippingZone)
                    {
                        if (zone.Methods?.Any() == true)
                        {
                            foreach (var method in zone.Methods)
                            {
                                if (method.MethodId == "free_shipping")
                                {
                                    // For free shipping method id, if the min amount is not 0
                                    shouldShowShippingProgressBar = method.MinAmount != null && method.MinAmount != 0;
                                    // This break leaves only the current zone's method loop, so
                                    // any remaining zones are still checked.
                                    break;
                                }

                                // For flat rate, if the min amount is not 0
                                if (method.MethodId == "flat_rate" && method.MinAmount != null &&
                                    method.MinAmount != 0)
                                {
                                    shouldShowShippingProgressBar = true;
                                }
                            }
                        }
                    }
                }
            }

            // The result is stored under the given supplier's key, which the
            // ShouldShowShippingProgressBar property reads for the session supplier.
            _preferences.Set(shouldShowShippingProgressBarPreferenceKey, shouldShowShippingProgressBar);
        }

        private WpSiteMeta GetSavedSupplierSiteMeta(Supplier supplier)
        {
            return _preferences.GetObject<WpSiteMeta>(GetSupplierPreferencesKey("SiteMeta", supplier), null);
        }

        private WpCloudSettings GetSavedSupplierCloudSettings(Supplier supplier)
        {
            return _preferences.GetObject<WpCloudSettings>(
                GetSupplierPreferencesKey("CloudSettings", supplier), null);
        }

        private WpSettingsPortal GetSavedSupplierSettingsPortal(Supplier supplier)
        {
            return _preferences.GetObject<WpSettingsPortal>(GetSupplierPreferencesKey("SettingsPortal", supplier), null);
        }

        /// <summary>
        /// Enum.Parse throws if the stored text is not a name of CatalogDisplayMode.
        /// </summary>
        private CatalogDisplayMode GetCatalogDisplayMode()
        {
            return Enum.Parse<CatalogDisplayMode>(_preferences.Get(
                GetSupplierPreferencesKey("CatalogDisplayMode", null),
                CatalogDisplayMode.ListView.ToString()));
        }

        /// <summary>
        /// Returns null for missing or empty zone lists. Otherwise it returns every zone sorted by
        /// ZoneOrder; no zone is dropped.
        /// </summary>
        private IList<WpSmFeeZone> GetSortedEnabledZones(WpSmFee shipping)
        {
            var zones = new List<WpSmFeeZone>();

            if (shipping is null || shipping.Zones is null || !shipping.Zones.Any())
            {
                return null;
            }

            foreach (var zone in shipping.Zones.OrderBy(z => z.ZoneOrder).ToList())
            {
                // Sorting writes back into the zone objects; a zone whose Methods is null keeps
                // null.
                zone.Methods = zone.Methods?.OrderBy(m => m.Order).ToList();
                zones.Add(zone);
            }

            return zones;
        }

        /// <summary>
        /// Unlike the property getters, this does not wait for the fetch: unless the task has
        /// already run to completion when its status is checked, null is returned and nothing is
        /// saved.
        /// </summary>
        public WpCloudSettings GetCloudSettings(Supplier supplier)
        {
            var settingKey = GetSupplierPreferencesKey("CloudSettings", supplier);
            var cloudSettings = _preferences.GetObject<WpCloudSettings>(settingKey, null);

            if (cloudSettings != null)
            {
                return cloudSettings;
            }

            var getCloudSettingsTask = _fetchService.GetCloudSettings(supplier);

            if (getCloudSettingsTask.Status != TaskStatus.RanToCompletion)
            {
                return cloudSettings;
            }

            cloudSettings = getCloudSettingsTask.Result;
            // This stores the value without the validity check or the document view adjustments
            // done by SetSavedSupplierCloudSettings.
            SetCloudSettings(supplier, cloudSettings);

            return cloudSettings;
        }

        /// <summary>
        /// Writes straight to the supplier's key with no validation.
        /// </summary>
        public void SetCloudSettings(
            Supplier supplier,
            WpCloudSettings newValue)
        {
            var settingKey = GetSupplierPreferencesKey("CloudSettings", supplier);
            _preferences.SetObject(settingKey, newValue);
        }

        /// <summary>
        /// Returns an empty string when cloud settings, the site section or the text are missing.
        /// </summary>
        internal static string GetNotificationText(WpCloudSettings cloudSettings)
        {
            return cloudSettings?.SettingsSite?.AnnouncementBarText ?? string.Empty;
        }

        /// <summary>
        /// Offline mode forces false. Otherwise only full Internet access counts as online.
        /// </summary>
        public bool IsOnline()
        {
            return _session.IsOfflineMode ? false : _connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
        }

        public IList<ProductLicenseTypeModel> AllProductLicenses => GetAllAvailableProductLicenses(supplier: null);

        /// <summary>
        /// The license switch is read from the session supplier's CloudSettings, not from the
        /// supplier passed in. Any exception, including a null Product or null cloud settings,
        /// yields an empty list.
        /// </summary>
        public IList<ProductLicenseTypeModel> GetAllAvailableProductLicenses(Supplier supplier)
        {
            try
            {
                var cloudSetting = CloudSettings;
                if (cloudSetting.Product.EnableProductLicense != true)
                    return new List<ProductLicenseTypeModel>();

                var settingKey = GetSupplierPreferencesKey("AllProductLicenses", supplier);
                var serviceCharges = _preferences.GetObject<IList<ProductLicenseTypeModel>>(settingKey, null);

                if (serviceCharges != null)
                {
                    return serviceCharges;
                }

                // Same non-waiting pattern as GetCloudSettings: a task that is not yet complete
                // returns null and leaves the cache empty.
                var getServiceChargeListTask = _fetchService.GetProductLicenseTypeAsync(supplier);

                if (getServiceChargeListTask.Status != TaskStatus.RanToCompletion)
                {
                    return serviceCharges;
                }

                serviceCharges = getServiceChargeListTask.Result;
                SetAllAvailableProductLicenses(supplier, serviceCharges);

                return serviceCharges;
            }
            catch
            {
                return new List<ProductLicenseTypeModel>();
            }
        }

        public void SetAllAvailableProductLicenses(
            Supplier supplier,
            IList<ProductLicenseTypeModel> newValue)
        {
            var settingKey = GetSupplierPreferencesKey("AllProductLicenses", supplier);
            _preferences.SetObject(settingKey, newValue);
        }

        /// <summary>
        /// A missing site section or version counts as version 1, so only an explicit 2 returns
        /// true.
        /// </summary>
        public bool IsCloudVersion2(WpCloudSettings cloudSettings)
        {
            var cloudVersion = cloudSettings?.Site?.CloudVersion != null ? cloudSettings.Site.CloudVersion : 1;
            return cloudVersion == 2;
        }

        /// <summary>
        /// Output follows the order of documentConfigList. Names with no matching group are
        /// skipped, and only the first group with a given name is used.
        /// </summary>
        public List<DocumentViewGroup> GenerateDocumentViewGroups(IList<WpCloudDocumentViewGroup> groups, List<string> documentConfigList)
        {
            var docViewGroupList = new List<DocumentViewGroup>();

            foreach (var item in documentConfigList)
            {
                var group = groups.FirstOrDefault(x => x.Name == item);

                if (group is not null)
                {
                    docViewGroupList.Add(new DocumentViewGroup()
                    {
                        Name = group.Name,
                        Code = group.Code,
                        DocumentViewCodes = group.DocumentViewCodes ?? new List<string>()
                    });
                }
            }

            return docViewGroupList;
        }

        /// <summary>
        /// Currently the only group name that GenerateDocumentViewGroups will look for.
        /// </summary>
        public List<string> GetDocumentGroupConfigList()
        {
            return new List<string>()
            {
                "Documents"
            };
        }

        /// <summary>
        /// Mutates the given groups in place and returns the same list.
        /// </summary>
        public List<DocumentViewGroup> SetDocuments(IList<WpCloudDocumentView> docTypes, List<DocumentViewGroup> documentViewGroups)
        {
            foreach (var item in documentViewGroups)
            {
                var documents = GetDocuments(docTypes, item.DocumentViewCodes);
                item.Documents = documents;
            }

            return documentViewGroups;
        }

        /// <summary>
        /// Results keep the order of availableViewCodes, not of viewCodes, and codes with no
        /// matching view are simply absent.
        /// </summary>
        public IList<CloudDocumentViewItemViewModel> GetDocuments(IList<WpCloudDocumentView> availableViewCodes, IList<string> viewCodes)
        {
            return availableViewCodes.Where(x => viewCodes.Any(c => x.Code == c))
                                     .Select(x => new CloudDocumentViewItemViewModel(x)).ToList();
        }

        public IList<string> GenerateDocumentViewNames(List<DocumentViewGroup> documentViewGroups)
        {
            return documentViewGroups.Select(x => x.Name).ToList();
        }

        /// <summary>
        /// Returns the slug itself when the portal has no status with that slug.
        /// </summary>
        public string GetStatusDisplayName(string slug)
        {
            // Reading SettingsPortal may block on a fetch; a fetched portal may lack
            // CustomOrderStatuses, so this lookup is null-checked.
            var statusName = SettingsPortal?.CustomOrderStatuses?.FirstOrDefault(s => s.Slug == slug);

            if (statusName != null)
            {
                return statusName.Name;
            }

            return slug;
        }
    }
}
