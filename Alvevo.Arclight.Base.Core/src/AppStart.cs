/*
 * Decides which screen the app opens on at startup. NavigateToFirstViewModel first runs the
 * supplier-page routine, and falls back to RedirectToDefaultPageAsync only when that routine
 * returns false. Both routines send signed-out users to sign-in. For signed-in users they choose
 * the suppliers list, a home page, the survey or the root page, based on app configuration,
 * session state and platform, and iOS usually gets the suppliers list. A non-null hint is cast to
 * string and passed on as a SuppliersParameter.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core
{
    public class AppStart : MvxAppStart
    {
        private readonly IAzureService _azure;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly ISessionService _sessionService;
        private readonly ISettingsService _settingsService;

        public AppStart(
            IMvxApplication application,
            IMvxNavigationService navigationService,
            IAzureService azure,
            IAppConfigurationService appConfiguration,
            ISessionService sessionService,
            ISettingsService settingsService)
            : base(application, navigationService)
        {
            _azure = azure;
            _appConfiguration = appConfiguration;
            _sessionService = sessionService;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Order matters here. The supplier-page routine returns false up front for rep and direct
        /// B2C configurations, so those are what normally reach RedirectToDefaultPageAsync. Its one
        /// other false result is the iOS white-label navigation result it passes back.
        /// </summary>
        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            if (await NavigateToFirstViewModelOldSupplierPageAsync(hint))
            {
                return;
            }

            await RedirectToDefaultPageAsync(hint);
        }

        /// <summary>
        /// Checks run in priority order, and the first match returns its navigation result: signed
        /// out, direct white label, direct B2C, an existing supplier with cloud settings, then a
        /// hint. If none match, the unparameterized suppliers navigation runs and the method still
        /// returns false. Any exception is printed through PrintingService and swallowed, which
        /// also gives false.
        /// </summary>
        private async Task<bool> RedirectToDefaultPageAsync(object hint)
        {
            try
            {
                if (!_azure.IsSignedIn)
                {
                    return await NavigationService.GoToSignInPageAsync();
                }

                if (_appConfiguration.IsDirectWhiteLabel)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        return await NavigationService.Navigate<SuppliersViewModel>();
                    }

                    return await NavigationService.GoToNewHomePageAndClearNavigationStackAsync(_appConfiguration.Type);
                }

                if (IsDirectB2C)
                {
                    // Within direct B2C, a customer that must fill the survey is sent there before
                    // any platform-specific home routing.
                    if (_sessionService.SelectedCustomer.MustFillSurveyPage())
                    {
                        return await NavigationService.GoToSurveyPageAsync();
                    }
                    
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        return await NavigationService.Navigate<SuppliersViewModel>();
                    }

                    return await NavigationService.GoToNewHomePageAndClearNavigationStackAsync(_appConfiguration.Type);
                }

                // A supplier is only treated as already chosen when both the session supplier and
                // the cloud settings are present; if either is null, routing continues to the hint
                // or the plain suppliers list.
                if (_sessionService.Supplier != null && _settingsService.CloudSettings != null)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        return await NavigationService.Navigate<SuppliersViewModel>();
                    }

                    return await NavigationService.GoToNewHomePageAsync();
                }

                if (hint != null)
                {
                    // The hint must be a string, since a cast from any other type throws
                    // InvalidCastException. That exception is caught below and the method returns
                    // false.
                    var supplierParameter = new SuppliersParameter((string) hint);
                    return await NavigationService.Navigate<SuppliersViewModel, SuppliersParameter>(supplierParameter);
                }

                await NavigationService.Navigate<SuppliersViewModel>();
            }
            catch (Exception ee)
            {
                PrintingService.PrintDebugInfo(ee);
            }

            return false;
        }

        private bool IsDirectB2C => _appConfiguration.IsDirectB2C;

        /// <summary>
        /// Other configurations always resolve here. Signed-out users go to sign-in and the method
        /// returns true. The iOS white-label branch instead returns the navigation result, so a
        /// false result there lets the caller fall back to the default routing.
        /// </summary>
        protected async Task<bool> NavigateToFirstViewModelOldSupplierPageAsync(object hint = null)
        {
            if (_appConfiguration.IsRep || IsDirectB2C)
            {
                return false;
            }

            if (_azure.IsSignedIn)
            {
                // When exactly one white-label supplier subdomain exists, non-iOS platforms skip
                // supplier selection and open RootViewModel directly.
                if (_appConfiguration.IsDirectWhiteLabel && InitializerService.HasSingleWhiteLabelSupplierSubdomain)
                {
                    //This is for iOS because if didn't select a company it will close the app
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        return await NavigationService.Navigate<SuppliersViewModel>();
                    }

                    var initialParameterForWhiteLabel = new RootViewModelParameter(false);
                    await NavigationService.Navigate<RootViewModel, RootViewModelParameter>(initialParameterForWhiteLabel);
                    return true;
                }

                if (hint != null)
                {
                    var initialParameter = new SuppliersParameter((string) hint);
                    await NavigationService.Navigate<SuppliersViewModel, SuppliersParameter>(initialParameter);
                    return true;
                }

                await NavigationService.Navigate<SuppliersViewModel>();
            }
            else
            {
                await NavigationService.GoToSignInPageAsync();
            }

            return true;
        }
    }
}
