/*
 * Drives sign-in by email or phone. SignInAsync can check a verification code through the Azure
 * service, collects the caller's linked users with GetRelatedUsersAsync, signs in, and then checks
 * that the signed-in account fits the app's configured role, signing out again if it does not.
 * GetRelatedUsersAsync keeps only valid linked users (and, for direct B2C, those under the
 * configured subdomain), groups them by email, and keeps either direct-enabled or representative
 * entries depending on configuration. The role check reads the phone and Azure user id from the
 * session, and SignInAsync calls it only after _azure.SignIn.
 * InitializeDirectWhiteLabelSignInAsync separately picks a supplier customer, stores its supplier
 * in the session and initializes supplier context, removing the supplier again if initialization
 * does not complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class SignInFlowService : ISignInFlowService
    {
        #region Local variables

        /// <summary>
        /// Method labels passed to sign-in analytics, one per lookup path in GetRelatedUsersAsync.
        /// </summary>
        private const string EmailMethod = "Email";
        private const string PhoneMethod = "Phone";

        /// <summary>
        /// Reasons recorded with sign-out analytics when the role check fails; the representative
        /// and drive labels are chosen by app configuration.
        /// </summary>
        private const string InvalidRepresentative = "Invalid representative";
        private const string InvalidInventoryUser = "Invalid inventory user";
        private const string InvalidDriveUser = "Invalid drive user";

        private readonly IAzureService _azure;
        private readonly IAnalyticsService _analytics;
        private readonly ISessionService _session;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly ISupplierRepository _supplierRepository;
        private readonly IInitializerService _initializerService;
        private readonly IFetchService _fetchService;

        #endregion

        public SignInFlowService(
            IAzureService azure, IAnalyticsService analytics, ISessionService session, IAppConfigurationService appConfiguration,
            ISupplierRepository supplierRepository, IInitializerService initializerService, IAzureService azureService, IFetchService fetchService)
        {
            _azure = azure;
            _analytics = analytics;
            _session = session;
            _appConfiguration = appConfiguration;
            _supplierRepository = supplierRepository;
            _initializerService = initializerService;
            _fetchService = fetchService;
        }

        #region Public methods

        /// <inheritdoc/>
        public async Task<bool> GenerateVerificationCodeAsync(string emailOrPhone)
        {
            // Delegates entirely to the Azure service; the result says whether a code was
            // generated for the given email or phone.
            var isSuccess = await _azure.GenerateVerificationCodeAsync(emailOrPhone);

            return isSuccess;
        }

        /// <inheritdoc/>
        public async Task<SignInStatus> SignInAsync(string emailOrPhone, string verificationCode, bool isCheckingVerificationCode = false)
        {
            // Input counts as email only if it passes the format check; anything else goes down
            // the phone path in GetRelatedUsersAsync.
            var isEmail = EmailValidationUtil.IsValidEmailFormat(emailOrPhone);
            // When isCheckingVerificationCode is false the code is accepted without calling
            // VerifyUserAsync, because the short-circuit skips it.
            var isCorrectVerificationCode = !isCheckingVerificationCode || await _azure.VerifyUserAsync(emailOrPhone, verificationCode);
            if (isCorrectVerificationCode)
            {
                // A null result is replaced by an empty list, so this path never hands null
                // related users to the status.
                var relatedUsers = await GetRelatedUsersAsync(isEmail, emailOrPhone) ?? new List<UserSuppliers>();

                // Related users are fetched before signing in, while the role check that follows
                // runs after sign-in because it reads session values.
                await _azure.SignIn(emailOrPhone);
                var signInStatus = await GetSignInStatusBasedOnRoleAsync(isCorrectVerificationCode, relatedUsers);

                // A wrong role undoes the sign-in, but the returned status still carries the
                // related users and the error message.
                if (!signInStatus.IsCorrectRole)
                {
                    await _azure.SignOut();
                }

                return signInStatus;
            }
            else
            {
                // Failed code: both flags false, no related users, and the invalid-code message.
                return new SignInStatus(false, false, null, AppResource.InvalidVerificationCodeMessage);
            }
        }

        /// <inheritdoc/>
        public async Task<List<UserSuppliers>> GetRelatedUsersAsync(bool isSigningByEmail, string emailOrPhone)
        {
            // Returned unchanged by every early exit, so callers get an empty list rather than
            // null from those paths.
            var relatedUsers = new List<UserSuppliers>();
            IList<DetailedWcUser> detailedWcUsers;

            if (isSigningByEmail)
            {
                // The sign-in method is tracked before the lookup; email goes in the first
                // argument, while the phone path passes null first and the number second.
                AnalyticsServiceUtil.TrackSignIn(_analytics, EmailMethod);
                detailedWcUsers = (await _azure.GetLinkedDetailedWcUsersAsync(emailOrPhone))
                    .Where(w => w.IsValid)
                    .ToList();
            }
            else
            {
                AnalyticsServiceUtil.TrackSignIn(_analytics, PhoneMethod);
                detailedWcUsers = (await _azure.GetLinkedDetailedWcUsersAsync(null, emailOrPhone))
                    .Where(w => w.IsValid)
                    .ToList();
            }

            var isDirectB2C = _appConfiguration.IsDirectB2C;

            if (isDirectB2C)
            {
                // For direct B2C only users whose supplier subdomain matches the configured one,
                // ignoring case, are kept; a missing supplier or subdomain is compared as an empty
                // string.
                var subdomain = await WhiteLabelConstants.GetNorroVoSubdomainAsync();

                detailedWcUsers = detailedWcUsers.Where(w => subdomain.Equals(w?.Supplier?.Subdomain ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
            }

            if (detailedWcUsers.Count <= 0)
            {
                return relatedUsers;
            }

            // Each group is one email, so a user linked to two suppliers gives one UserSuppliers
            // whose item list can hold both links.
            var detailedWcUserGroups = detailedWcUsers?.GroupBy(g => g.WcUser.Email);

            if (detailedWcUserGroups.IsNullOrEmpty())
            {
                return relatedUsers;
            }

            // Direct, white-label and direct B2C builds keep only direct-enabled entries; other
            // builds keep only representative entries. User comes from the first entry of each
            // group, and a group can end with an empty item list.
            if (_appConfiguration.IsDirectOrWhiteLabel || isDirectB2C)
            {
                return relatedUsers = detailedWcUserGroups
                    .Select(s => new UserSuppliers()
                    {
                        Email = s.Key,
                        User = s.ToList().First().User,
                        UserSuppliersItems = s.Where(item => item.IsDirectEnabled)?.ToList()
                    })?.ToList();
            }

            return relatedUsers = detailedWcUserGroups
                .Select(s => new UserSuppliers()
                {
                    Email = s.Key,
                    User = s.ToList().First().User,
                    UserSuppliersItems = s.Where(item => item.IsRepresentative)?.ToList()
                })?.ToList();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Rep/drive and inventory builds only need a representative supplier for the session's
        /// Azure user id. Other builds are checked only when direct B2C, where the session phone
        /// must map to an active customer under the current supplier; any other configuration
        /// passes with an empty error message.
        /// </summary>
        private async Task<SignInStatus> GetSignInStatusBasedOnRoleAsync(bool isCorrectVerificationCode, IEnumerable<UserSuppliers> relatedUsers)
        {
            var phone = _session.SignInPhone;
            var azureUserId = _session.AzureUserId;
            var errorMessage = string.Empty;
            var isCorrectRole = true;

            // Representative and drive apps share one check and one user message; only the
            // analytics reason differs.
            if (_appConfiguration.IsRepOrDrive)
            {
                var isSuccess = (await _azure.GetRepresentativeSupplier(azureUserId)) != null;
                var message = _appConfiguration.IsRep ? InvalidRepresentative : InvalidDriveUser;

                if (!isSuccess)
                {
                    AnalyticsServiceUtil.TrackSignOut(_analytics, message);
                    isCorrectRole = false;
                    errorMessage = AppResource.InvalidRepresentativeUserMessage;
                }
            }
            else if (_appConfiguration.IsInventory)
            {
                // Same supplier lookup as above, with the inventory-specific reason and message.
                var isSuccess = (await _azure.GetRepresentativeSupplier(azureUserId)) != null;

                if (!isSuccess)
                {
                    AnalyticsServiceUtil.TrackSignOut(_analytics, InvalidInventoryUser);
                    isCorrectRole = false;
                    errorMessage = AppResource.InvalidInventoryUserMessage;
                }
            }
            else
            {
                if (_appConfiguration.IsDirectB2C)
                {
                    // Looks up linked users by the phone stored in the session, not by the sign-in
                    // input; a null result becomes an empty list.
                    var foundUsers = await _azure.GetLinkedDetailedWcUsersAsync(null, phone) ?? new List<DetailedWcUser>();
                    var supplier = _session.Supplier;

                    // With no supplier in session yet, the B2C supplier is fetched, its site
                    // settings are refreshed, and only then is it stored as current.
                    if (supplier == null)
                    {
                        supplier = await _supplierRepository.GetB2CSupplierAsync();

                        await _initializerService.RefreshSiteSettingsAsync(supplier);

                        _session.SetCurrentSupplier(supplier);
                    }

                    var subdomain = supplier?.Subdomain ?? "";

                    // Only users under the current supplier's subdomain count, compared ignoring
                    // case.
                    foundUsers = foundUsers.Where(i => (i?.Supplier?.Subdomain ?? "").Equals(subdomain, StringComparison.OrdinalIgnoreCase)).ToList();

                    if (foundUsers.Any())
                    {
                        // The first match's email picks the customer to fetch; further matches are
                        // ignored.
                        var directEmail = foundUsers[0]?.User?.Email ?? "";
                        var selectedCustomer = await _fetchService.GetUserAsync(supplier, directEmail);

                        // A missing customer and an inactive customer both fail the role check,
                        // each with its own message.
                        if (selectedCustomer == null)
                        {
                            isCorrectRole = false;
                            errorMessage = AppResource.InvalidDirectWhiteLabelUserMessage;
                        }
                        else if (selectedCustomer.IsInactive)
                        {
                            isCorrectRole = false;
                            errorMessage = AppResource.ErrorDeactivatedUser;
                        }
                        else
                        {
                            // Only an active customer is stored, as both the selected customer and
                            // the current user.
                            _session.SetSelectedCustomer(selectedCustomer);
                            _session.SetCurrentUser(selectedCustomer);
                        }
                    }
                    else
                    {
                        isCorrectRole = false;
                        errorMessage = AppResource.InvalidDirectWhiteLabelUserMessage;
                    }
                }
            }

            // The verification flag is passed through unchanged, so a status can have a correct
            // code but a wrong role.
            return new SignInStatus(isCorrectVerificationCode, isCorrectRole, relatedUsers, errorMessage);
        }

        #endregion

        #region /*** Direct White Label ***/

        /// <inheritdoc/>
        public async Task<TransactionResult<string>> InitializeDirectWhiteLabelSignInAsync(AppType appType)
        {
            // Method and app names are captured up front for the analytics events below.
            var methodName = MethodInfo.GetCurrentMethod().Name;
            var applicationName = _appConfiguration.Type;
            var currentUser = _session.CurrentUser;
            var supplierCustomers = _supplierRepository.GetSupplierCustomers();

            // The supplier customer list is fetched and cached only when the cached list is empty;
            // a web failure returns the no-internet result, and other exceptions propagate.
            if (supplierCustomers.IsNullOrEmpty())
            {
                try
                {
                    await _supplierRepository.FetchAndCacheFullSuppliersCutomersAsync();

                    supplierCustomers = _supplierRepository.GetSupplierCustomers();
                }
                catch (Exception ex) when (ex.IsWebException())
                {
                    return TransactionResult<string>.GetFailedDueToInternetTransactionResult(ex);
                }
            }

            SupplierCustomer filteredSupplierCustomer = null;

            // App types other than the two handled cases leave the filter null and end in the
            // invalid-user failure.
            switch (appType)
            {
                case AppType.DirectWhiteLabel:
                {
                    // Direct white label takes the first non-representative, direct-enabled entry
                    // for a fixed subdomain.
                    filteredSupplierCustomer = supplierCustomers?.FirstOrDefault(s => s.Supplier.Subdomain.EqualsIgnoreCase("examplewholesaler")
                                                                                         && !s.IsRepresentative && s.IsDirectEnabled);
                    break;
                }
                case AppType.DirectB2C:
                {
                    var subdomain = await WhiteLabelConstants.GetNorroVoSubdomainAsync();

                    // Direct B2C matches by the configured subdomain alone, with no representative
                    // or direct-enabled test.
                    filteredSupplierCustomer = supplierCustomers?.FirstOrDefault(s => s.Supplier.Subdomain.EqualsIgnoreCase(subdomain));
                    break;
                }
            }

            if (filteredSupplierCustomer == null)
            {
                return TransactionResult<string>.GetFailedTransactionResult(new InvalidOperationException(AppResource.InvalidDirectWhiteLabelUserMessage));
            }

            var supplier = filteredSupplierCustomer.Supplier;
            var supplierName = filteredSupplierCustomer.Supplier.Name;

            // The supplier goes into the session before initialization and is removed again below
            // if initialization does not complete.
            _session.SetCurrentSupplier(supplier);

            // Initialization runs only when not yet done; an exception is logged, not rethrown, so
            // IsInitialized decides the outcome below.
            if (!_initializerService.IsInitialized)
            {
                try
                {
                    await _initializerService.InitializePreSupplierContextAsync(supplier);
                }
                catch (Exception ex)
                {
                    var user = _session.SelectedCustomer;
                    var supplier1 = _session.Supplier;

                    AnalyticsServiceUtil.TrackUnableToLoadSettings<SignInFlowService>(_analytics, methodName, applicationName, supplier1, user, currentUser, ex);
                }
            }

            // Rechecked because the step above may have failed; on success, subscription and
            // activity setup run and the supplier's subdomain is returned.
            if (_initializerService.IsInitialized)
            {
                await _initializerService.InitialSubscriptionAndActivityEventSetupAsync();

                return TransactionResult<string>.GetSuccessfulTransactionResult(filteredSupplierCustomer.Supplier.Subdomain);
            }
            else
            {
                // Failure path: logs a settings-load failure, removes the supplier set above and
                // returns a failed result.
                var ex = new InvalidOperationException(AppResource.UnableToLoadSettings);
                var user = _session.SelectedCustomer;
                var supplier1 = _session.Supplier;

                AnalyticsServiceUtil.TrackUnableToLoadSettings<SignInFlowService>(_analytics, methodName, applicationName, supplier1, user, currentUser, ex);

                _session.RemoveCurrentSupplier();

                return TransactionResult<string>.GetFailedTransactionResult(ex);
            }
        }

        #endregion
    }
}
