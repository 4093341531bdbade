/*
 * Backs the settings ("More") screen. Initialize reads the session user and supplier, then fills
 * SettingMenuItems in the background. Which entries appear depends on the app configuration flags
 * and the current user's permissions. Tapping a list row runs that entry's action through
 * SelectSettingMenuItem, and the commands handle sign-out, offline mode and release notes.
 * Clearing the cache is split between ClearCacheAsync and ClearCacheAndGoToOldSupplierPageAsync: a
 * rep goes through the first, and every other user goes through the second. Both then clear local
 * data and end with a fresh sign-in, a sign-out, a site re-initialisation or a navigation that
 * resets the stack.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Presenters;
using MvvmCross.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using static Alvevo.Arclight.Base.Core.ViewModels.Presenters.Presentation;
using AppResource = Alvevo.Arclight.Base.Core.Resources.AppResource;
using ICommand = System.Windows.Input.ICommand;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class MoreViewModel : BaseViewModel
    {
        readonly ISignOutService _signOut;
        readonly ISupportService _support;
        readonly IReleaseNotesService _releaseNotes;
        readonly IAppVersionService _appVersion;
        readonly IAppConfigurationService _appConfiguration;
        readonly ISignInFlowService _signInFlowService;
        readonly IConnectivity _connectivity;
        readonly ISupplierRepository _supplierRepository;
        
        /// <summary>
        /// Backing fields for the bindable properties below; each setter raises PropertyChanged
        /// only when the value really changes.
        /// </summary>
        string _userName, _supplierName, _supplierLogoUrl;
        bool _isOfflineMode;
        /// <summary>
        /// Created at construction so PopulateSettingsMenuItems can add to it straight away without
        /// a null check.
        /// </summary>
        ObservableCollection<SettingMenuItemViewModel> _settingMenuItems = new ObservableCollection<SettingMenuItemViewModel>();

        public MoreViewModel(
            ISignOutService signOut, 
            ISupportService support, 
            IReleaseNotesService releaseNotes, 
            IAppVersionService appVersion, 
            IAppConfigurationService appConfiguration,
            ISignInFlowService signInFlowService,
            IConnectivity connectivity,
            ISupplierRepository supplierRepository)
        {
            _signOut = signOut;
            _support = support;
            _releaseNotes = releaseNotes;
            _appVersion = appVersion;
            _appConfiguration = appConfiguration;
            _signInFlowService = signInFlowService;
            _connectivity = connectivity;
            _supplierRepository = supplierRepository;
        }

        public override string Title => AppResource.Settings;

        public string UserName
        {
            get => _userName;
            set
            {
                // Ordinal comparison, so a change of letter case still counts as a change and
                // raises PropertyChanged, while setting the same string again raises nothing.
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        public string SupplierName
        {
            get => _supplierName;
            set
            {
                if (string.Equals(_supplierName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _supplierName = value;
                RaisePropertyChanged(() => SupplierName);
            }
        }

        public string SupplierLogoUrl
        {
            get => _supplierLogoUrl;
            set
            {
                if (string.Equals(_supplierLogoUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _supplierLogoUrl = value;
                RaisePropertyChanged(() => SupplierLogoUrl);
            }
        }

        /// <summary>
        /// Built on each read from the configured name and the version service, for example a name
        /// "Shop" and version "2.3.1" give "Shop 2.3.1".
        /// </summary>
        public string AppVersion => $"{AppName} {_appVersion.GetCurrentAppVersionString()}";
        public string AppName => AppConfiguration.Name;
        public string AppLogoPath => AppConfiguration.AppLogoPath;

        public bool IsOfflineMode
        {
            get => _isOfflineMode;
            set
            {
                if (_isOfflineMode == value)
                {
                    return;
                }

                _isOfflineMode = value;
                RaisePropertyChanged(() => IsOfflineMode);
            }
        }

        public ObservableCollection<SettingMenuItemViewModel> SettingMenuItems
        {
            get => _settingMenuItems;
            set
            {
                // Compares the current collection with the new one using object.Equals;
                // ObservableCollection does not override Equals, so only assigning the same
                // instance is skipped.
                if (object.Equals(SettingMenuItems, value))
                {
                    return;
                }

                _settingMenuItems = value;
                RaisePropertyChanged(() => SettingMenuItems);
            }
        }

        /// <summary>
        /// Each read of a command property creates a new Command instance, so bindings that read it
        /// more than once get separate objects.
        /// </summary>
        public ICommand SelectSettingMenuItemCommand =>
            new Xamarin.Forms.Command<ItemTappedEventArgs>(item =>
            {
                SelectSettingMenuItem(item);
            });

        public ICommand SignOutCommand =>
            new Xamarin.Forms.Command(async () => await SignOutAsync());

        public ICommand ToggleOfflineModeCommand =>
            new Xamarin.Forms.Command(() => ToggleOfflineMode());

        /// <summary>
        /// The offline toggle is hidden for direct B2C and direct configurations and shown for all
        /// others.
        /// </summary>
        public bool IsOfflineModeButtonVisible => !IsDirectB2C && !IsDirect;

        public ICommand ViewReleaseNotesCommand =>
            new Xamarin.Forms.Command(async () => await ViewReleaseNotesAsync());

        public override Task Initialize()
        {
            // The session values are read here, on the calling thread, before the background work
            // starts; a missing user or supplier gives empty strings instead of null.
            var fullName = Session.CurrentUser?.GetFullName() ?? string.Empty;
            var supplierName = Session.Supplier?.Name ?? string.Empty;
            var logoUrl = Session.Supplier?.LogoUrl ?? string.Empty;

            // Initialize returns a completed task at once, so the menu and the header text appear
            // later, once the background work has run.
            RunInBackground(() =>
            {
                try
                {
                    // The menu is built before the names are assigned. If it throws, for example
                    // when Session.CurrentUser is null and the permission checks fail, the catch
                    // takes over and the three header properties keep their previous values.
                    PopulateSettingsMenuItems();

                    UserName = fullName;
                    SupplierName = supplierName;
                    SupplierLogoUrl = logoUrl;
                }
                catch (Exception ex)
                {
                    HandleExceptionAsync(ex);
                }
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs every time the view is shown, because offline mode can be changed elsewhere through
        /// Session while this page is not visible.
        /// </summary>
        public override void ViewAppearing()
        {
            UpdateIsOfflineModeStatus();
        }

        void UpdateIsOfflineModeStatus()
        {
            IsOfflineMode = Session.IsOfflineMode;
        }

        /// <summary>
        /// Entries are collected in display order, each with a visibility flag. Only the visible
        /// ones are appended to the existing SettingMenuItems collection, which is never cleared
        /// here.
        /// </summary>
        void PopulateSettingsMenuItems()
        {
            var settingMenuItemsList = new System.Collections.Generic.List<SettingMenuItemViewModel>();
            // Read once and reused for both the membership entry and the invite entry.
            var isDirectB2C = IsDirectB2C;
            
            var userDetails = new SettingMenuItemViewModel(
                AppResource.UserDetails,
				"\uE84A",
                GoToUserDetailsAsync,
                true,
                MenuCategory.Settings);

            settingMenuItemsList.Add(userDetails);

            // Sub User item should Be Visible Only When Create Update OR Delete Sub user Is granted
            var isSubUserAccessible = Session.CurrentUser.Can("create_subusers") ||
                                      Session.CurrentUser.Can("update_subusers") ||
                                      Session.CurrentUser.Can("delete_subusers");

            // The sub-user entry is only added when the user has at least one of the three
            // sub-user permissions; otherwise it never enters the list at all.
            if (isSubUserAccessible)
            {
                var itemsSubUser = new SettingMenuItemViewModel(AppResource.SubUser,
                "\uE91D",
                GoToSubUserAsync,
                true,
                MenuCategory.Settings);

                settingMenuItemsList.Add(itemsSubUser);
            }

            // Membership is created for every configuration but stays visible only for direct B2C,
            // so the final filter drops it elsewhere.
            var itemsMembership = new SettingMenuItemViewModel(AppResource.Membership,
			"\uE87E",
                GoToMembershipAsync,
                isDirectB2C,
                MenuCategory.Settings);
            
            settingMenuItemsList.Add(itemsMembership);

            var languageSettings = new SettingMenuItemViewModel(AppResource.LanguageSettings,
			"\uE874",
                GoToLanguageSettingsAsync,
                true,
                MenuCategory.Settings);

            settingMenuItemsList.Add(languageSettings);

            var itemSales = new SettingMenuItemViewModel(AppResource.Invite,
			"\uE898",
                GoToReferralAsync,
                isDirectB2C,
                MenuCategory.Tools);

            settingMenuItemsList.Add(itemSales);
            
            // The whole Tools block (insights, sync manager, switch companies, barcode scanner
            // settings, clear cache) exists only in B2B. Within it, insights is shown only to
            // reps.
            if (IsB2B)
            {
                var itemInsights = new SettingMenuItemViewModel(AppResource.Insights,
				"\uE872",
                    () => GoToInsightsAsync(DetailsMode.Report),
                    AppConfiguration.IsRep,
                    MenuCategory.Tools);
                
                settingMenuItemsList.Add(itemInsights);

                var syncManager = new SettingMenuItemViewModel(AppResource.SyncManager,
				"\uE824",
                    () => GoToSyncManagerAsync(),
                    isVisible: true,
                    MenuCategory.Tools);
                
                settingMenuItemsList.Add(syncManager);

                var itemSwitchCompanies = new SettingMenuItemViewModel(AppResource.SwitchCompanies,
				"\uE820",
                    () => SwitchCompaniesAsync(),
                    isVisible: true,
                    MenuCategory.Tools);

                settingMenuItemsList.Add(itemSwitchCompanies);

                var barcodeScannerSettings = new SettingMenuItemViewModel(AppResource.BarcodeScannerSettings,
				"\uE803",
                    () => GoToBarcodeScannerSettingsAsync(),
                    true,
                    MenuCategory.Tools);

                settingMenuItemsList.Add(barcodeScannerSettings);

                var itemClearCache = new SettingMenuItemViewModel(AppResource.ClearCache,
				"\uE855",
                    () => ClearCacheAsync(),
                    isVisible: true,
                    MenuCategory.Tools);

                settingMenuItemsList.Add(itemClearCache);
                
            }

            // Contact support is hidden when the configuration is direct or white label.
            var itemSupport = new SettingMenuItemViewModel(
                AppResource.ContactSupport,
                "\uE8CA",
                NavigateToSupportAsync,
                !AppConfiguration.IsDirectOrWhiteLabel,
                MenuCategory.Support);

			
			settingMenuItemsList.Add(itemSupport);

            var itemAbout = new SettingMenuItemViewModel(AppResource.About,
			"\uE86F",
                () => GoToDetailsAsync(DetailsMode.About,
                        Session.CurrentUser),
                true,
                MenuCategory.About);

            settingMenuItemsList.Add(itemAbout);

            var itemsTermsOfService = new SettingMenuItemViewModel(AppResource.TermsOfService,
			"\uE81D",
                () => GoToDetailsAsync(DetailsMode.TermsOfService,
                        Session.CurrentUser),
                true,
                MenuCategory.About);

            settingMenuItemsList.Add(itemsTermsOfService);

            var itemsPrivacyPolicy = new SettingMenuItemViewModel(AppResource.PrivacyPolicy,
			"\uE882",
                () => GoToDetailsAsync(DetailsMode.PrivacyPolicy,
                        Session.CurrentUser),
                true,
                MenuCategory.About);

            settingMenuItemsList.Add(itemsPrivacyPolicy);


            // This filter removes every entry whose visibility flag is false, for example
            // membership and invite outside direct B2C.
            foreach (var settingMenuItem in settingMenuItemsList.Where(s => s.IsVisible))
            {
                SettingMenuItems.Add(settingMenuItem);
            }


        }
    
        /// <summary>
        /// Asks for confirmation first; declining leaves the current page as it is, and any failure
        /// goes to HandleExceptionAsync.
        /// </summary>
        async Task SwitchCompaniesAsync()
        {
            try
            {
                if (!await Dialog.ConfirmAsync(
                                    AppResource.ConfirmSwitchCompanies,
                                    AppResource.SwitchCompanies))
                {
                    return;
                }
                await Navigation.GoToOldSupplierPageAsync();
            }
            catch (Exception ex)
            {
                HandleExceptionAsync(ex);
            }
        }
        
        /// <summary>
        /// ClearCacheAndGoToOldSupplierPageAsync returns false only for a rep with
        /// mustGoToOldSupplierPage false. With false passed here, the rest of this method runs only
        /// when that call returns false.
        /// </summary>
        async Task ClearCacheAsync()
        {
            // Passing false means a non-rep user runs the whole clearing flow inside the helper,
            // which returns true and ends this method. Only a rep continues below.
            try
            {
                //Check if Current App should go To New Supplier Page to show available markets
                if (await ClearCacheAndGoToOldSupplierPageAsync(false)) return;

                // Declining the confirmation stops the method before any data is touched.
                if (!await Dialog.ConfirmAsync(AppResource.ClearCacheConfirmationMessage, AppResource.ClearCache))
                {
                    return;
                }

                //Check For Internet connection first for DIRECT AND WHITELABEL ONLY (as they want to keep offline features)
                if (_appConfiguration.IsDirectOrWhiteLabel)
                {
                    // Any network state other than full internet access, or offline mode switched
                    // on in the session, blocks the clearing step.
                    if (_connectivity.NetworkAccess != NetworkAccess.Internet || Session.IsOfflineMode)
                    {
                        Dialog.ShowNoInternetMessage();
                        return;
                    }
                }

                // The analytics event is recorded before the local data is cleared and the toast
                // is shown.
                AnalyticsServiceUtil.TrackClearCache(Analytics);

                DataClearance.ClearSafeLocalData();

                ShowToast(AppResource.CacheClearedMessage);

                //Check If IS DirectWhiteLabel OR B2C.D2C (DirectB2c) to Initialize White Label SignIn Process
                if (_appConfiguration.IsDirectWhiteLabel | _appConfiguration.IsDirectB2C)
                {
                    // Unlike the helper, this branch does not check for a single white-label
                    // supplier subdomain: any direct white-label or direct B2C rep signs in again
                    // here.
                    var login = await _signInFlowService.InitializeDirectWhiteLabelSignInAsync(_appConfiguration.Type);
                    // The sign-in result has three outcomes: success resets navigation to the root
                    // page, an explicit failure signs the user out, and anything else is reported
                    // as no internet.
                    if (login.IsSuccessful)
                    {
                        //CLEAR THE NAVIGATION HISTORY AND GO TO ROOT/HOME PAGE
                        var rootParam = new RootViewModelParameter(false);
                        // ClearNavigationStack removes the pages behind, so the user cannot
                        // navigate back into screens built from the cleared data.
                        await Navigation.Navigate<RootViewModel, RootViewModelParameter>(rootParam, Presentation.ClearNavigationStack);
                    }
                    else if (login.IsFailed)
                    {
                        // The default isClearingCache value is used, so a failed sign-out still
                        // shows its alert.
                        await SignOutOperationAsync();
                    }
                    else
                    {
                        // if InitializeDirectWhiteLabelSignInAsync was not successfull then there is no internet connection
                        Dialog.ShowNoInternetMessage();
                    }
                    // This early return keeps direct and B2C reps out of the customer-list check
                    // and the supplier-page step below.
                    return;
                }

                // when Supplier has Multiple Registered Customer List nothing more is done here
                var currentUser = Session.CurrentUser;
                // A rep with at least one supplier customer stays on the current view after
                // clearing; with none, the helper below runs.
                var isHomeView = Session.GetSupplierCustomerList(currentUser).Count > 0;
                if (isHomeView)
                {
                    return;
                }

                // With true, the helper does not take its rep shortcut: it shows its own
                // confirmation and runs its clearing steps before choosing the next page.
                await ClearCacheAndGoToOldSupplierPageAsync(mustGoToOldSupplierPage: true);
            }//end of try
            catch (Exception ex)
            {
                HandleExceptionAsync(ex); 
            }
        }//end of CLEAR CACHE HANDLER

        async Task GoToSubUserAsync()
        {
            await EnsureSingleNavigationAsync(async () => await Navigation.Navigate<SubUserViewModel>());
        }

        async Task GoToMembershipAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new TierBenefitPageParameter(isShowingPendingApproval: false);
                await Navigation.GoToMembershipPage(parameter);
            });
        }

        async Task GoToLanguageSettingsAsync()
        {
            await EnsureSingleNavigationAsync(async () => await Navigation.Navigate<LanguageSettingsViewModel>());
        }

        /// <summary>
        /// Unlike the other handlers, this navigation is wrapped in RunInForegroundAsync.
        /// </summary>
        async Task GoToUserDetailsAsync()
        {
            await RunInForegroundAsync(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // The view model itself is passed in the parameter together with the edit mode
                    // and title; the numeric argument is zero here.
                    var parameter = new UserDetailsParameter(UserDetailsMode.EditMode, AppResource.UserDetails, 0, this);
                    await Navigation.GoToUserDetailPageAsync(parameter);
                });
            });
            
        }

        /// <summary>
        /// The parameter carries the mode and the user's Id. About, terms of service and privacy
        /// policy all pass the current session user.
        /// </summary>
        async Task GoToDetailsAsync(DetailsMode mode, WpUser user)
        {
            await EnsureSingleNavigationAsync(async () => await Navigation.Navigate<DetailsViewModel, DetailsParameter>(GetDetailsParameter(mode, user)));

        }
        async Task GoToAgeingReportAsync()
        {
            await EnsureSingleNavigationAsync(async () => await Navigation.Navigate<CustomerStatementViewModel, CustomerStatementParameter>(GetCustomerStatementParameter(Session.CurrentUser)));

        }

        /// <summary>
        /// Builds the statement parameter in the external ageing report mode for the given user.
        /// </summary>
        private CustomerStatementParameter GetCustomerStatementParameter(WpUser user)
        {
            return new CustomerStatementParameter() { Mode = DetailsMode.AgeingReportExternal, User = user };
        }


		async Task GoToReferralAsync()
		{
		    await EnsureSingleNavigationAsync(async () => await Navigation.Navigate<ReferralViewModel>());
		}

		/// <summary>
		/// Insights passes a null user, so the parameter's CustomerId is null.
		/// </summary>
		async Task GoToInsightsAsync(DetailsMode mode)
		{
			await EnsureSingleNavigationAsync(async () => await Navigation.Navigate<InsightsViewModel, DetailsParameter>(GetDetailsParameter(mode, null)));
		}

		async Task GoToSyncManagerAsync()
        {
            await EnsureSingleNavigationAsync(async () => await Navigation.Navigate<SyncManagerViewModel>());
        }

        /// <summary>
        /// The tap is handled in the background, so the list's tap event returns before the entry's
        /// action finishes.
        /// </summary>
        void SelectSettingMenuItem(ItemTappedEventArgs item)
        {
            RunInBackground(async () =>
            {
                // Group headers and other non-record rows of the list are ignored; only data rows
                // run an action.
                if (item.ItemType != ItemType.Record)
                {
                    return;
                }

                // The tapped row's data is cast to a menu entry and its action is run.
                await (item.ItemData as SettingMenuItemViewModel).ExecuteAsync();
            });

        }

        DetailsParameter GetDetailsParameter(DetailsMode mode, WpUser user)
        {
            // The null-conditional keeps a null user from throwing and leaves CustomerId null.
            return new DetailsParameter { Mode = mode, CustomerId = user?.Id };
        }

        /// <summary>
        /// Contact support hands off to the support service's WhatsApp launch instead of navigating
        /// to a page in the app.
        /// </summary>
        async Task NavigateToSupportAsync()
        {
            await _support.LaunchWhatsappSupportAsync();
        }

        /// <summary>
        /// Opens the release-notes URL from the service in the in-app web view, titled as the
        /// version history.
        /// </summary>
        async Task ViewReleaseNotesAsync()
        {
            await EnsureSingleNavigationAsync(async () => 
                await Navigation.Navigate<WebViewViewModel, WebViewParameter>(new WebViewParameter
                {
                    Title = AppResource.VersionHistory,
                    Url = _releaseNotes.GetReleaseNotesUrl()
                })
            );
            
        }

        /// <summary>
        /// Returns false only for a rep called with mustGoToOldSupplierPage false, without showing
        /// any dialog. Every other path returns true, including a declined confirmation and the
        /// no-internet case, so the first caller stops after it.
        /// </summary>
        private async Task<bool> ClearCacheAndGoToOldSupplierPageAsync(bool mustGoToOldSupplierPage)
        {
            //if it is a rep and it is not required to go to the old supplier page, no need to proceed
            if (AppConfiguration.IsRep && !mustGoToOldSupplierPage)
            {
                // This is the only false result, and it is what lets ClearCacheAsync carry on with
                // its own rep flow.
                return false;
            }
            //For b2b (no customers or max 1 customer) // D2C/D2B
            if (await Dialog.ConfirmAsync(Resources.AppResource.ClearCacheConfirmationMessage, Resources.AppResource.ClearCache))
            {
                //Check For Internet connection first for DIRECT AND WHITELABEL ONLY (as they want to keep offline features)
                if (_appConfiguration.IsDirectOrWhiteLabel)
                {
                    // The same connectivity rule as in ClearCacheAsync: anything other than full
                    // internet access, or session offline mode, stops the clearing.
                    if (_connectivity.NetworkAccess != NetworkAccess.Internet || Session.IsOfflineMode)
                    {
                        Dialog.ShowNoInternetMessage();
                        // True here means "handled", so the caller does not continue even though
                        // nothing was cleared.
                        return true;
                    }
                }
                    

                // Tracking, clearing and the toast happen in the same order as in ClearCacheAsync.
                AnalyticsServiceUtil.TrackClearCache(Analytics);

                DataClearance.ClearSafeLocalData();

                ShowToast(AppResource.CacheClearedMessage);

                //Check If DIRECT WHITE LABEL WITH SINGLE REGISTERED WHITE LABEL SUPPLIER SUBDOMAIN  OR DIRECT B2C
                if ((_appConfiguration.IsDirectWhiteLabel && InitializerService.HasSingleWhiteLabelSupplierSubdomain) || _appConfiguration.IsDirectB2C)
                {
                    // Reached only by direct white label with a single white-label supplier
                    // subdomain, or by direct B2C. The three outcomes are handled as in
                    // ClearCacheAsync, then control falls through to the final return true.
                    var login = await _signInFlowService.InitializeDirectWhiteLabelSignInAsync(_appConfiguration.Type);
                    if (login.IsSuccessful)
                    {
                        //CLEAR THE NAVIGATION HISTORY AND GO TO ROOT/HOME PAGE
                        var rootParam = new RootViewModelParameter(false);
                        await Navigation.Navigate<RootViewModel, RootViewModelParameter>(rootParam, Presentation.ClearNavigationStack);
                    }
                    else if (login.IsFailed)
                    {
                        await SignOutOperationAsync();
                    }
                    else
                    {
                        // if InitializeDirectWhiteLabelSignInAsync was not successfull then there is no internet connection
                        Dialog.ShowNoInternetMessage();
                    }
                }
                else
                {
                    // When the new home page is in use, the current supplier's site is
                    // re-initialised in place instead of navigating away.
                    if (IsLoadingNewHomePage)
                    {
                        await _supplierRepository.InitializeSupplierSite(Session.Supplier, false, true, true);
                        return true;
                    }
                    //B2B (No Customers)
                    //Go to New Supplier Page (Clear Navigation Stack, If there is an old Supplier page!)
                    await Navigation.Navigate<SuppliersViewModel>(Presentation.ClearNavigationStack);
                    // Navigates to the suppliers list and clears the navigation stack, so no page
                    // built on the old data stays reachable through back navigation.
                    return true;
                }
            }//end of (await Dialog.ConfirmAsync(Resources.AppResource.ClearCacheConfirmationMessage, Resources.AppResource.ClearCache))

            // Also reached after the sign-in branch and when the confirmation is declined.
            return true;
        }

        async Task GoToBarcodeScannerSettingsAsync()
        {
            // This handler navigates directly, without the EnsureSingleNavigationAsync wrapper
            // that most other menu handlers use.
            await Navigation.Navigate<ZxingBarcodeScannerSettingViewModel>();
        }

        Task ToggleOfflineMode()
        {
            // The new value is taken from the session, not from the bound property, so a stale
            // IsOfflineMode cannot invert the toggle.
            var isOfflineMode = !Session.IsOfflineMode;
            Session.SetOfflineMode(isOfflineMode);

            // The property is read back from the session after saving, so the binding shows the
            // stored value.
            UpdateIsOfflineModeStatus();

            // The toast reports the new state: on when offline mode was just enabled, off when it
            // was disabled.
            if (isOfflineMode)
            {
                ShowToast(AppResource.OfflineModeIsNowOn);
            }
            else
            {
                ShowToast(AppResource.OfflineModeIsNowOff);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns a completed task at once; the confirmation and the sign-out run later in the
        /// background.
        /// </summary>
        Task SignOutAsync()
        {
            RunInBackground(async () =>
            {
                if (!await Dialog.ConfirmAsync(AppResource.SignOutConfirmationMessage, AppResource.SignOut))
                {
                    return;
                }

                // False means a failed sign-out shows the connection alert to the user.
                await SignOutOperationAsync(false); 
            }, false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Used by the sign-out command and by the cache-clearing paths when a fresh sign-in
        /// explicitly fails.
        /// </summary>
        async Task SignOutOperationAsync(bool isClearingCache = false)
        {
            // Tracked before the try, so the event is recorded even when signing out then fails.
            AnalyticsServiceUtil.TrackSignOut(Analytics);

            try
            {
                // Navigation to the sign-in page only happens once the sign-out service call has
                // completed without throwing.
                await _signOut.SignOut();
                await Navigation.GoToSignInPageAsync();
            }
            catch
            {
                // Every exception from signing out or navigating is caught. The alert is shown
                // only when isClearingCache is false, and the method then returns normally without
                // rethrowing.
                if (!isClearingCache)
                {
                    Dialog.Alert(AppResource.LogOutFailedDueToInternetConnectionMessage);
                }
                // Just swallow. We don't want to do anything about logout failing for now
                return;
            }
        }
    }
}
