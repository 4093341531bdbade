/*
 * Keeps login and session state in IFastPreferencesService so it persists across app runs. Global
 * values use fixed keys. Supplier-scoped values use keys prefixed with the stored Supplier's
 * Subdomain, and a parallel set is keyed by the previous non-concurrent login supplier. Because
 * those keys are built from whatever supplier is stored at the moment of the call,
 * SetCurrentSupplier must run before CurrentUser, SelectedCustomer, IncotermSelection or similar
 * are set. Those setters throw InvalidOperationException when no supplier is stored, and their
 * getters return null. The first-load and trade-agreement-downloaded flags also pass a shared
 * group name, so each group can be cleared in one call; offline mode and customer changes are
 * broadcast through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class SessionService : ISessionService
    {
        /// <summary>
        /// Group name passed with every per-supplier first-load flag, so RemoveAllIsFirstTimeLoad
        /// can clear the flags for all subdomains in one Clear call.
        /// </summary>
        private const string SharedIsFirstLoadedKey = "SharedIsFirstLoadedKey";
        private readonly IFastPreferencesService _preferences;
        public SessionService(IFastPreferencesService preferences)
        {
            _preferences = preferences;
        }

        /// <summary>
        /// Stored under a fixed key rather than per supplier, so it is unchanged when the selected
        /// supplier changes.
        /// </summary>
        public string AzureUserId
        {
            get { return _preferences.Get<string>("AzureUserId", null); }
            set { _preferences.Set("AzureUserId", value); }
        }

        public string AuthToken
        {
            get { return _preferences.Get<string>("AuthToken", null); }
            set { _preferences.Set("AuthToken", value); }
        }

        /// <summary>
        /// Returns the selected supplier.
        /// 
        /// If NULL, the user logged in the login screen and no supplier was selected.
        /// </summary>
        public Supplier Supplier
        {
            // Deserialized from preferences on every access. Supplier-scoped members call this
            // getter each time, so their keys follow the supplier stored at that moment.
            get { return _preferences.GetObject<Supplier>("Supplier", null); }
            // Routed through SetCurrentSupplier so that null removes the key instead of storing a
            // null object.
            private set { SetCurrentSupplier(value); }
        }
        
        /// <summary>
        /// Returns the supplier selected in the non-concurrent login scenario.
        /// If NULL, either the user has successfully logged in or logout.
        /// </summary>
        public Supplier PreviousNonConcurrentLoginSupplier
        {
            get { return _preferences.GetObject<Supplier>("PreviousNonConcurrentLoginSupplier", null); }
        }

        /// <summary>
        /// Returns the selected language.
        /// </summary>
        public string LanguageCulture
        {
            // Falls back to "en-US" when no culture has been stored yet.
            get { return _preferences.Get<string>("LanguageCulture", "en-US"); }
            set { _preferences.Set("LanguageCulture", value); }
        }

        public bool IsOfflineMode
        {
            get => _preferences.Get<bool>("IsOfflineMode", false);
            set => _preferences.Set("IsOfflineMode", value);
        }

        public bool IsLocationVisible
        {
            get => _preferences.Get<bool>("IsLocationVisible", false);
            set => _preferences.Set("IsLocationVisible", value);
        }

        /// <summary>
        /// Returns the selected incoterm.
        /// </summary>
        public IncotermSelectionBarViewModel IncotermSelection
        {
            get => GetSupplierObjectPreference<IncotermSelectionBarViewModel>("IncotermSelection");
            // Passes the current Supplier explicitly, so with no supplier stored this throws,
            // while the getter returns null in the same case.
            private set => SetSupplierObjectPreference(Supplier,"IncotermSelection", value);
        }

        public void SetIncoterm(IncotermSelectionBarViewModel incotermSelectionBarViewModel)
        {
            IncotermSelection = incotermSelectionBarViewModel;
        }
        
        /// <summary>
        /// Returns the trade agreement
        /// </summary>
        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get => GetSupplierObjectPreference<TradeAgreementValidationModel>("TradeAgreementValidationModel");
            private set => SetSupplierObjectPreference(Supplier,"TradeAgreementValidationModel", value);
        }

        public void SetTradeAgreementValidationModel(TradeAgreementValidationModel tradeAgreementValidationModel)
        {
            TradeAgreementValidationModel = tradeAgreementValidationModel;
        }

        public bool IsFirstTimeLoad
        {
            // Returns false when no supplier is stored, and true for a supplier whose flag has
            // never been written.
            get => GetIsFirstTimeLoad();
            private set => SetIsFirstTimeLoad(value);
        }

        /// <summary>
        /// Sets the currently selected supplier.
        ///
        /// If NULL, the user logged in the login screen and no supplier was selected.
        /// </summary>
        public void SetCurrentSupplier(Supplier supplier)
        {
            if (supplier == null)
            {
                // Removing the key lets the Supplier getter fall back to its null default, which
                // means no supplier is selected.
                RemoveCurrentSupplier();
                return;
            }
            _preferences.SetObject("Supplier", supplier);
        }
        /// <summary>
        /// Sets the previous non-concurrent login supplier.
        /// </summary>
        public void SetPreviousNonConcurrentLoginSupplier(Supplier supplier)
        {
            if (supplier == null)
            {
                RemovePreviousNonConcurrentLoginSupplier();
                return;
            }
            _preferences.SetObject("PreviousNonConcurrentLoginSupplier", supplier);
        }
        
        public void RemoveCurrentSupplier() => _preferences.Remove("Supplier");
        
        public void RemovePreviousNonConcurrentLoginSupplier() => _preferences.Remove("PreviousNonConcurrentLoginSupplier");
        
        /// <summary>
        /// Stored under "{Subdomain}.CurrentUser"; for example, subdomain "shop" gives
        /// "shop.CurrentUser". Each supplier therefore keeps its own user, and changing Supplier
        /// exposes a different one.
        /// </summary>
        public WpUser CurrentUser
        {
            get => GetSupplierObjectPreference<WpUser>("CurrentUser");
            private set => SetSupplierObjectPreference(Supplier,"CurrentUser", value);
        }
        
        public WpUser PreviousNonConcurrentLoginUser
        {
            // Keyed by the previous non-concurrent login supplier's subdomain rather than the
            // current one. The setter throws when that supplier is not stored.
            get => GetPreviousNonConcurrentLoginSupplierObjectPreference<WpUser>("PreviousNonConcurrentLoginUser");
            private set => SetPreviousNonConcurrentLoginSupplierObjectPreference("PreviousNonConcurrentLoginUser", value);
        }

        public WpUser SelectedCustomer
        {
            get => GetSupplierObjectPreference<WpUser>("SelectedCustomer");
            private set => SetSupplierObjectPreference(Supplier,"SelectedCustomer", value);
        }

        public WpUser RegisteredUser
        {
            // Global key, not scoped to a supplier.
            get => _preferences.GetObject<WpUser>("RegisteredUser", null);
            set => _preferences.SetObject("RegisteredUser", value);
        }

        public string SignInPhone
        {
            // Defaults to an empty string rather than null when no phone has been stored.
            get => _preferences.Get<string>("SignInPhone", string.Empty);
            set => _preferences.Set("SignInPhone", value);
        }

        public IAppConfigurationService Appconfigurationservice { get; }

        public WpConsumerParticipatedStampsContainer ParticipatedStamps
        {
            get => _preferences.GetObject<WpConsumerParticipatedStampsContainer>("ParticipatedStamps", null);
            set => _preferences.SetObject("ParticipatedStamps", value);
        }
        
        public WpPointConfiguration CurrentPointConfiguration
        {
            get => _preferences.GetObject<WpPointConfiguration>("CurrentPointConfiguration", null);
            set => _preferences.SetObject("CurrentPointConfiguration", value);
        }

        public List<CustomerCheckoutAddonItem> CustomerCheckoutItems
        {
            // A missing key yields a new empty list, and a null assignment is stored as an empty
            // list, so callers can treat this value as a list without a null check.
            get => _preferences.GetObject("CustomerCheckoutItems", new List<CustomerCheckoutAddonItem>());
            set => _preferences.SetObject("CustomerCheckoutItems", value ?? new List<CustomerCheckoutAddonItem>());
        }

        public WpBranch StockItemAssemblyToBranch
        {
            // Uses the overload with an explicit default, which returns null when no supplier is
            // stored. The public setter still throws in that case.
            get => GetSupplierObjectPreference<WpBranch>(Supplier, "StockItemAssemblyToBranch", null);
            set => SetSupplierObjectPreference(Supplier, "StockItemAssemblyToBranch", value);
        }

        /// <summary>
        /// Sets the selected customer.
        /// </summary>
        /// <param name="customer">The user to set.</param>
        public void SetSelectedCustomer(WpUser customer)
        {
            // Stores the customer first, then refreshes currency settings from the current
            // Supplier rather than from the customer, then broadcasts "SelectedUserChanged" with
            // the customer. Without a stored supplier the first step throws, so no message is
            // sent.
            SelectedCustomer = customer;
            Mvx.IoCProvider.Resolve<ISettingsService>().SetCurrencyCodeAndSymbolSettings(Supplier);
            MessagingCenter.Send((object)this, "SelectedUserChanged", customer);
        }

        public void SetCurrentUser(WpUser user)
        {
            if (user != null)
            {
                // Capabilities are rewritten through Capability.TranslateToNew on the passed
                // object before it is stored. A null user skips this and is stored as null under
                // the supplier key.
                if (user?.Capabilities != null)
                {
                    user.Capabilities = Capability.TranslateToNew(user.Capabilities.ToList());
                } 
            }

            CurrentUser = user;
        }
        
        public void SetPreviousNonConcurrentLoginUser(WpUser user)
        {
            PreviousNonConcurrentLoginUser = user;
        }

        public void SetOfflineMode(bool isOfflineMode)
        {
            IsOfflineMode = isOfflineMode;
            
            // Sent after the value is persisted, so subscribers that read IsOfflineMode see the
            // new value.
            MessagingCenter.Send((object)this, "OfflineModeChanged", isOfflineMode);
        }
        /// <summary>
        /// Sets the active location is visble for consumer or not.
        /// </summary>
        public void SetLocationChange(bool isLocationVisible)
        {
          // Unlike SetOfflineMode, no message is broadcast for this change.
          IsLocationVisible = isLocationVisible;
        }

        public bool GetIsFirstTimeLoad()
        {
            if (Supplier == null)
            {
                return false;
            }
            // The third argument is the shared group. The default of true makes any supplier
            // without a stored flag count as a first load.
            return _preferences.Get($"{Supplier.Subdomain}.IsFirstTimeLoad", true, SharedIsFirstLoadedKey);
        }

        public void SetIsFirstTimeLoad(bool isFirstTimeLoad)
        {
            if (Supplier == null)
            {
                // Silently ignored without a supplier, whereas the object-preference setters
                // throw.
                return;
            }
            _preferences.Set($"{Supplier.Subdomain}.IsFirstTimeLoad", isFirstTimeLoad, SharedIsFirstLoadedKey);
        }

        public void RemoveAllIsFirstTimeLoad()
        {
            // Clears every supplier's first-load flag, so each supplier reads true again
            // afterwards.
            _preferences.Clear(SharedIsFirstLoadedKey);
        }
        
        /// <summary>
        /// The class constraint lets null serve as the missing-supplier result and the default
        /// value.
        /// </summary>
        private T GetSupplierObjectPreference<T>(string key) where T:class
        {
            if (Supplier == null)
            {
                return null;
            }
            return _preferences.GetObject<T>($"{Supplier.Subdomain}.{key}", null);
        }
        /// <summary>
        /// This overload has no class constraint, so value types such as the bool trade-agreement
        /// flag can be read with a caller-chosen default, and the supplier is given explicitly
        /// rather than read from the current Supplier.
        /// </summary>
        private T GetSupplierObjectPreference<T>(Supplier supplier, string key, T defaultValue)
        {
            if (supplier == null)
            {
                return defaultValue;
            }
            return _preferences.GetObject($"{supplier.Subdomain}.{key}", defaultValue);
        }

        private void SetSupplierObjectPreference<T>(Supplier supplier, string key, T value)
        {
            // A write without a supplier would have no subdomain prefix to build the key from, so
            // it fails loudly here instead of writing under an ambiguous key.
            if (supplier == null)
            {
                throw new InvalidOperationException("Unable to set supplier-specific property because we are not in a supplier context.");
            }
            _preferences.SetObject($"{supplier.Subdomain}.{key}", value);
        }
        
        private T GetPreviousNonConcurrentLoginSupplierObjectPreference<T>(string key) where T:class
        {
            if (PreviousNonConcurrentLoginSupplier == null)
            {
                return null;
            }
            // Reads the previous supplier from preferences again to build the key, so the key
            // follows whatever is stored at call time.
            return _preferences.GetObject<T>($"{PreviousNonConcurrentLoginSupplier.Subdomain}.{key}", null);
        }

        private void SetPreviousNonConcurrentLoginSupplierObjectPreference<T>(string key, T value) where T:class
        {
            if (PreviousNonConcurrentLoginSupplier == null)
            {
                throw new InvalidOperationException("Unable to set previous supplier-specific property because we are not in a supplier context.");
            }
            _preferences.SetObject($"{PreviousNonConcurrentLoginSupplier.Subdomain}.{key}", value);
        }
        
        public List<SupplierCustomer> GetSupplierCustomerList(WpUser currentUser)
        {
            var values = new List<SupplierCustomer>();
            if (currentUser == null)
            {
                // A null user returns an empty list without touching preferences.
                return values;
            }
            var key = GetSupplierListKey(currentUser);
            // Keyed by user Id rather than supplier; for example, Id 42 gives
            // "SupplierCustomer_42". The ?? guards against a null value having been stored under
            // that key.
            values = _preferences.GetObject<List<SupplierCustomer>>(key, values) ?? new List<SupplierCustomer>();
            return values;
        }

        private string GetSupplierListKey(WpUser currentUser)
        {
            return $"SupplierCustomer_{currentUser.Id}";
        }
        public void SetSupplierCustomerList(WpUser currentUser, List<SupplierCustomer> values)
        {
            if (currentUser == null)
            {
                // A null user is silently ignored. A null list is passed to SetObject as is, and
                // GetSupplierCustomerList later turns it into an empty list.
                return;
            }

            var key = GetSupplierListKey(currentUser);
            _preferences.SetObject(key, values);
        }
        

        public void SetIsTradeAgreementSuccessfullyFetched(Supplier supplier, bool value)
        {
            // Scoped to the supplier argument rather than the current Supplier, so a flag can be
            // written for a supplier that is not selected. It throws when that supplier is null.
            SetSupplierObjectPreference(supplier,"IsTradeAgreementApiInvokedKey", value);
        }

        public bool IsTradeAgreementSuccessfullyFetched(Supplier supplier)
        {
            // Returns false for a null supplier or for a supplier whose flag has never been
            // written.
            return GetSupplierObjectPreference(supplier, "IsTradeAgreementApiInvokedKey", false);
        }
        
        /// <summary>
        /// Group name shared by every supplier's downloaded flag, cleared as a whole by
        /// RemoveAllExplicitDownloadStatus.
        /// </summary>
        private const string SharedIsTradeAgreementDownloadedKey = "SharedIsTradeAgreementDownloadedKey";
        
        public bool IsTradeAgreementDownloaded
        {
            get => GetIsTradeAgreementDownloaded();
            private set => SetIsTradeAgreementDownloaded(value);
        }

        private bool GetIsTradeAgreementDownloaded()
        {
            if (Supplier == null)
            {
                return false;
            }
            // Defaults to false, so a supplier counts as not downloaded until
            // SetIsTradeAgreementDownloaded marks it.
            return _preferences.Get($"{Supplier.Subdomain}.IsTradeAgreementDownloaded", false, SharedIsTradeAgreementDownloadedKey);
        }

        /// <summary>
        /// Stores the explicit downloaded status of the trade agreement.
        /// </summary>
        public void SetIsTradeAgreementDownloaded(bool isTradeAgreementDownloaded)
        {
            if (Supplier == null)
            {
                // Like SetIsFirstTimeLoad, this is a silent no-op when no supplier is stored.
                return;
            }
            _preferences.Set($"{Supplier.Subdomain}.IsTradeAgreementDownloaded", isTradeAgreementDownloaded, SharedIsTradeAgreementDownloadedKey);
        }

        public void RemoveAllExplicitDownloadStatus()
        {
            // Resets the downloaded status for all suppliers at once, not only for the current
            // one.
            _preferences.Clear(SharedIsTradeAgreementDownloadedKey);
        }
    }
}
