/*
 * Signs the current user out. It clears the current user and supplier from the session and resets
 * a stored previous non-concurrent login by blanking its device id and saving it remotely and
 * locally. It then signs out of Azure and clears local data and cookies. The current user is
 * deep-cloned first, so the copy outlives the session change and can be passed to the user update.
 * Any failure is rethrown as an InvalidOperationException with the original as inner exception.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Force.DeepCloner;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class SignOutService : ISignOutService
    {
        private readonly IAzureService _azure;
        private readonly IDataClearanceService _dataClearance;
        private readonly ISessionService _session;
        private readonly ICookieManager _cookieManager;
        private readonly IUserRepository _userRepository;

        public SignOutService(
            IAzureService azure, IDataClearanceService dataClearance, ISessionService session, ICookieManager cookieManager,
            IUserRepository userRepository)
        {
            _azure = azure;
            _dataClearance = dataClearance;
            _session = session;
            _cookieManager = cookieManager;
            _userRepository = userRepository;
        }

        public async Task SignOut()
        {
            // Previous-login values are read before any session change so the update below still
            // has them.
            var cloneUser = _session.CurrentUser.DeepClone();
            var previousNonConcurrentLoginSupplier = _session.PreviousNonConcurrentLoginSupplier;
            var previousNonConcurrentLoginUser = _session.PreviousNonConcurrentLoginUser;

            try
            {
                if (cloneUser != null)
                {
                    // The clone is handed to the supplier-customer list before the current user is
                    // cleared.
                    _session.SetSupplierCustomerList(cloneUser);
                    _session.SetCurrentUser(null);
                }

                if (_session.Supplier != null)
                {
                    _session.RemoveCurrentSupplier();
                }

                // Runs only when both previous supplier and user exist; the device id is blanked,
                // saved remotely then locally, and both are then removed from the session.
                if (previousNonConcurrentLoginSupplier != null && previousNonConcurrentLoginUser != null)
                {
                    previousNonConcurrentLoginUser.DeviceId = string.Empty;

                    await _userRepository.UpdateUserDetailsAsync(previousNonConcurrentLoginSupplier, previousNonConcurrentLoginUser, cloneUser);
                    _userRepository.AddOrUpdateUserToLocalDatabase(previousNonConcurrentLoginSupplier, previousNonConcurrentLoginUser);

                    _session.SetPreviousNonConcurrentLoginUser(null);
                    _session.RemovePreviousNonConcurrentLoginSupplier();
                }

                // Azure sign-out and local clearing run last, so they are skipped if the remote
                // update throws.
                await _azure.SignOut();

                _dataClearance.ClearSafeLocalData();
                _cookieManager.ClearCookies();
            }
            catch (Exception ex)
            {
                // Every exception, whatever its cause, is wrapped with the same connection
                // message.
                throw new InvalidOperationException("Unable to log out due to no internet connection", ex);
            }
        }
    }
}
