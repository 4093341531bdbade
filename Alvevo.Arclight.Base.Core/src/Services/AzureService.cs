/*
 * Wraps a mobile backend client for sign-up, sign-in and sign-out, push registration, and reads of
 * suppliers, users and linked users. The constructor restores the client's current user from the
 * session's stored id and token, or clears both from the session when no signed-in user is known.
 * SignIn gets a token, stores it in the session, prepares the local SQLite store, registers the
 * installation and push channels, and then caches the signed-in user; SignOut undoes these steps
 * and purges the local tables. Signed-in state is held in three places: an in-memory user, the
 * client's current user and a user object saved in fast preferences. The static members call the
 * backend directly over HttpClient with formatted URLs instead of going through the client.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Essentials.Interfaces;
using Microsoft.AppCenter;
using Xamarin.Essentials;
using System.Linq;

using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Web;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Supplier = Alvevo.Arclight.Base.Core.Models.Azure.Supplier;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class AzureService : IAzureService
    {
        /// <summary>
        /// Base address for the client built in the constructor, and the first placeholder of the
        /// supplier URL format and the push-to-consumer URL.
        /// </summary>
        public const string AzureMobileAppUrl = "https://mobile-backend.example";

        /// <summary>
        /// Has one placeholder, {0}, which receives the URL-encoded phone number in
        /// GetLinkedDetailedWcUsersByPhoneViaHttpClient.
        /// </summary>
        private static readonly string GetLinkedDetailedWcUsersByPhoneUrlFormat = "https://mobile-backend.example/api/GetLinkedDetailedWcUsers?phone={0}&api_key=YOUR_API_KEY";

        public static readonly string AlvevoAzureUrl = "https://mobile-backend.example/api/";

        /// <summary>
        /// Placeholders in order: {0} base address, {1} subdomain, {2} key, as filled in
        /// PostSupplierBySubdomainAsyncViaHttpClient.
        /// </summary>
        private const string GetSupplierBySubdomainUrlFormat = "{0}/api/GetSupplier?subdomain={1}&api_key={2}";

        /// <summary>
        /// File name handed to the SQLite store that backs the client's sync context.
        /// </summary>
        private const string LocalDatabaseFilename = "localstore.db";

        /// <summary>
        /// Preference key under which the signed-in user is saved by GetSignedInUser, read by
        /// SignedInUserInPreference and removed by SignOut.
        /// </summary>
        private const string UserKey = "UserKey";

        private const string ApiKey = "YOUR_API_KEY";

        private readonly ISessionService _session;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly INotificationCenterService _notificationCenter;
        private readonly IDeviceInfo _device;
        private readonly IDeviceService _deviceService;
        private readonly IFastPreferencesService _fastPreferencesService;

        private readonly MobileServiceClient _client;

        /// <summary>
        /// Set only after the sync context has been initialized, so a failed initialization is
        /// attempted again on the next call.
        /// </summary>
        private bool _isLocalDatabaseInitialized;

        /// <summary>
        /// In-memory copy of the signed-in user, filled by GetSignedInUser and set to null by
        /// SignOut.
        /// </summary>
        private User _signedInUser;

        /// <summary>
        /// The client's current user is restored only when the session holds both a user id and a
        /// token and IsSignedIn is true. At this point _signedInUser is still null, so IsSignedIn
        /// depends on the client's current user or the user saved in preferences.
        /// </summary>
        public AzureService(
            ISessionService session,
            IAppConfigurationService appConfiguration,
            INotificationCenterService notificationCenter,
            IDeviceInfo device,
            IFastPreferencesService fastPreferencesService,
            IDeviceService deviceService
        )
        {
            _session = session;
            _appConfiguration = appConfiguration;
            _notificationCenter = notificationCenter;
            _device = device;
            _fastPreferencesService = fastPreferencesService;

            var userId = _session.AzureUserId;
            var authToken = _session.AuthToken;
            _client = new MobileServiceClient(AzureMobileAppUrl, new AzureAuthHandler());

            if (!string.IsNullOrEmpty(userId)
                && !string.IsNullOrEmpty(authToken)
                && IsSignedIn
            )
            {
                _client.CurrentUser = new MobileServiceUser(userId)
                {
                    MobileServiceAuthenticationToken = authToken
                };
            }
            else
            {
                // When the id or the token is missing but IsSignedIn is still true, the session is
                // left as it is and the client has no current user. Example: a user saved in
                // preferences with no stored token keeps the session's values.
                if (!IsSignedIn)
                {
                    _session.AzureUserId = null;
                    _session.AuthToken = null;
                }
            }

            _deviceService = deviceService;
        }

        /// <summary>
        /// Needs to be called when something required the local database to be ready
        /// </summary>
        private async Task InitializeLocalDatabaseAsync()
        {
            // Returning early keeps the tables from being defined and the sync context from being
            // initialized a second time on this instance.
            if (_isLocalDatabaseInitialized)
            {
                return;
            }

            var store = new MobileServiceSQLiteStore(LocalDatabaseFilename);
            // The three table types defined here are the same ones purged in SignOut, so a new
            // synced type must be added in both places.
            store.DefineTable<Supplier>();
            store.DefineTable<User>();
            store.DefineTable<WcUser>();
            await _client.SyncContext.InitializeAsync(store);
            _isLocalDatabaseInitialized = true;
        }

        #region SignUp

        /// <summary>
        /// Any exception, from the network or the server, becomes false, so callers learn only
        /// whether the call succeeded.
        /// </summary>
        public async Task<bool> GenerateVerificationCodeAsync(string emailOrPhone)
        {
            try
            {
                await _client.InvokeApiAsync("SendVerificationCode", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "appName", _appConfiguration.Name },
                    { "emailOrPhone", emailOrPhone }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern as GenerateVerificationCodeAsync, with the code the user entered added to
        /// the body.
        /// </summary>
        public async Task<bool> VerifyUserAsync(string emailOrPhone, string verificationCode)
        {
            try
            {
                await _client.InvokeApiAsync("VerifyUser", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "appName", _appConfiguration.Name },
                    { "emailOrPhone", emailOrPhone },
                    { "verificationCode", verificationCode }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region SignIn

        /// <summary>
        /// Steps run in order, and an exception in any of them returns false. Assignments already
        /// made to the client and the session stay in place. The email or phone doubles as the user
        /// id of the new client user.
        /// </summary>
        public async Task<bool> SignIn(string emailOrPhone)
        {
            try
            {
                var authToken = await _client.InvokeApiAsync("GetTokenForUser", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "emailOrPhone", emailOrPhone }
                });

                var newUser = new MobileServiceUser(emailOrPhone)
                {
                    MobileServiceAuthenticationToken = authToken.Value<string>()
                };

                _client.CurrentUser = newUser;

                _session.AzureUserId = newUser.UserId;
                _session.AuthToken = newUser.MobileServiceAuthenticationToken;

                // This call will prepare the database to use it
                await InitializeLocalDatabaseAsync();

                // We create or update the installation right away
                await CreateOrUpdateInstallationFromPreferencesAsync();

                // On platforms other than Android this returns false without a call. Its result is
                // not checked, and it catches its own exceptions, so sign-in continues either way.
                await PostRegisterForPushesWithFirebaseCloudMessaging(emailOrPhone, _deviceService.GetId());

                // And then finally we register the device for pushes
                await RegisterForPushesAsync();

                // A forced reload reads the User table after the database is ready. App Center
                // then gets that user's email, or an empty string when there is no user or no
                // email.
                AppCenter.SetUserId((await GetSignedInUser(true))?.Email ?? String.Empty);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Read from preferences on each access, with null when nothing is stored under UserKey.
        /// </summary>
        private User SignedInUserInPreference => _fastPreferencesService.GetObject<User>(UserKey, null);

        /// <summary>
        /// True if any of the three stores holds a user. SignOut clears all three, so the value
        /// turns false only after a sign-out that gets past those steps.
        /// </summary>
        public bool IsSignedIn => _signedInUser != null || _client.CurrentUser != null || SignedInUserInPreference != null;

        public async Task<User> GetSignedInUser(bool isForced = false)
        {
            // Fast path used after a restart: when nothing is cached in memory, the user saved in
            // preferences is copied into memory and returned without reading the database. A
            // non-forced call with a user already in memory skips both branches and returns that
            // user.
            if (!isForced && _signedInUser == null && SignedInUserInPreference != null)
            {
                _signedInUser = SignedInUserInPreference;
                return _signedInUser;
            }
            // A forced reload, or an empty cache, reads the first row of the local User table. The
            // result overwrites both the in-memory user and the preference.
            if (isForced || _signedInUser == null)
            {
                await InitializeLocalDatabaseAsync();
                var userData = await GetDataFromTableAsync<User>();
                // A read that returns no user (the server cannot be reached, e.g. offline) keeps
                // the user already held in memory or in the preference.
                var user = userData?.FirstOrDefault() ?? _signedInUser ?? SignedInUserInPreference;

                _signedInUser = user;
                _fastPreferencesService.SetObject(UserKey, user);
            }

            return _signedInUser;
        }

        /// <summary>
        /// Sends the client's InstallationId, which is the same id the installation is created
        /// under in CreateOrUpdateInstallationAsync, so both calls refer to one device
        /// registration.
        /// </summary>
        private async Task<bool> RegisterForPushesAsync()
        {
            try
            {
                await _client.InvokeApiAsync("RegisterForPushes", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "installationId", _client.InstallationId },
                    { "appName", _appConfiguration.Name }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mirror of RegisterForPushesAsync, called first in SignOut; failures become false and are
        /// not checked there.
        /// </summary>
        private async Task<bool> UnregisterForPushesAsync()
        {
            try
            {
                await _client.InvokeApiAsync("UnregisterForPushes", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "installationId", _client.InstallationId },
                    { "appName", _appConfiguration.Name }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing when the stored token is null or empty, or when the platform is neither
        /// Android nor iOS.
        /// </summary>
        public async Task CreateOrUpdateInstallationFromPreferencesAsync()
        {
            var token = _notificationCenter.GetNotificationTokenFromPreferences();

            if (token == null || token == string.Empty)
            {
                return;
            }

            if (_device.Platform == DevicePlatform.Android)
            {
                await CreateOrUpdateInstallationAndroid(token);
            }
            else if (_device.Platform == DevicePlatform.iOS)
            {
                await CreateOrUpdateInstallationIos(token);
            }
        }

        /// <summary>
        /// Returns true whenever CreateOrUpdateInstallationAsync completes, even if that call
        /// returned false, because that method catches its own exceptions. The $(…) entries are
        /// template parameters filled in when a templated notification is sent.
        /// </summary>
        public async Task<bool> CreateOrUpdateInstallationIos(string deviceToken)
        {
            try
            {
                await CreateOrUpdateInstallationAsync(
                    deviceToken,
                    "Apns",
                    "{\"aps\":{\"alert\":\"$(messageParam)\",\"sound\":\"default\",\"content-available\":1,\"target_subdomain\":\"$(targetSubdomain)\",\"target_view\":\"$(targetView)\",\"target_category_id\":\"$(targetCategoryId)\",\"target_category_name\":\"$(targetCategoryName)\",\"target_product_id\":\"$(targetProductId)\",\"target_order_id\":\"$(targetOrderId)\"}}"
                );

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same as the iOS variant, but uses the Fcm platform and a data payload instead of an aps
        /// alert.
        /// </summary>
        public async Task<bool> CreateOrUpdateInstallationAndroid(string deviceToken)
        {
            try
            {
                await CreateOrUpdateInstallationAsync(
                    deviceToken,
                    "Fcm",
                    "{\"data\":{\"message\":\"$(messageParam)\",\"target_subdomain\":\"$(targetSubdomain)\",\"target_view\":\"$(targetView)\",\"target_category_id\":\"$(targetCategoryId)\",\"target_category_name\":\"$(targetCategoryName)\",\"target_product_id\":\"$(targetProductId)\",\"target_order_id\":\"$(targetOrderId)\"}}"
                );

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Both platforms register the template under the same name, genericMessage, so a send by
        /// that name can reach iOS and Android installations.
        /// </summary>
        private async Task<bool> CreateOrUpdateInstallationAsync(string deviceToken, string notificationPlatform, string templateBody)
        {
            try
            {
                await _client.InvokeApiAsync("CreateOrUpdateInstallation", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "installationId", _client.InstallationId },
                    { "platform", notificationPlatform },
                    { "pushChannel", deviceToken },
                    { "templateName", "genericMessage" },
                    { "templateBody", templateBody },
                    { "appName", _appConfiguration.Name }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the backend to recompute the tags of this installation for the app named in
        /// configuration.
        /// </summary>
        public async Task<bool> RefreshPushTagsAsync()
        {
            try
            {
                await _client.InvokeApiAsync("RefreshPushTags", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "installationId", _client.InstallationId },
                    { "appName", _appConfiguration.Name }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the remote table through GetTable, not the local sync table. On failure it returns
        /// an empty list instead of throwing.
        /// </summary>
        public async Task<List<Supplier>> GetSuppliers()
        {
            return await GetDataFromTableAsync<Supplier>();
        }

        /// <summary>
        /// The POST has no body, and the JSON response is converted to a Supplier. Exceptions are
        /// not caught here and reach the caller.
        /// </summary>
        public async Task<Supplier> GetRepresentativeSupplier(string representativeEmail)
        {
            var serverResponse = await _client.InvokeApiAsync("GetRepresentativeSupplier", HttpMethod.Post, null);
            return serverResponse.ToObject<Supplier>();
        }

        /// <summary>
        /// Push registrations are removed first, while _signedInUser still holds the email sent to
        /// the FCM unregistration. An exception at any step returns false and skips the remaining
        /// steps. Example: a failed purge leaves the session id and token set.
        /// </summary>
        public async Task<bool> SignOut()
        {
            var isSuccessful = false;

            try
            {
                await UnregisterForPushesAsync();
                // If GetSignedInUser never ran in this process, _signedInUser is null and a null
                // email is sent.
                await PostUnregisterForPushesWithFirebaseCloudMessaging(_signedInUser?.Email, _deviceService.GetId());

                _signedInUser = null;
                _client.CurrentUser = null;
                _fastPreferencesService.Remove(UserKey);

                // Purging needs the local store to be initialized, so it is initialized here if
                // this process has not done so yet.
                await InitializeLocalDatabaseAsync();
                await _client.GetSyncTable<Supplier>().PurgeAsync();
                await _client.GetSyncTable<User>().PurgeAsync();
                await _client.GetSyncTable<WcUser>().PurgeAsync();
                await _client.LogoutAsync();

                _session.AzureUserId = null;
                _session.AuthToken = null;

                AppCenter.SetUserId(String.Empty);

                _notificationCenter.ClearNotificationCount();

                isSuccessful = true;
            }
            catch
            {
                isSuccessful = false;
            }

            return isSuccessful;
        }

        public Task<List<WcUser>> GetWcUsers()
        {
            return GetDataFromTableAsync<WcUser>();
        }

        /// <summary>
        /// Shared read helper. Exceptions are logged and turned into an empty list, so callers
        /// cannot tell a failed read from an empty table.
        /// </summary>
        private async Task<List<T>> GetDataFromTableAsync<T>()
        {
            try
            {
                return await _client
                    .GetTable<T>()
                    .ToListAsync();
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);
            }

            return new List<T>();
        }

        /// <summary>
        /// Only non-null arguments become query parameters, so calling with neither sends no
        /// filter. Exceptions from the call or from deserialization reach the caller.
        /// </summary>
        public async Task<IList<User>> GetUsers(string email = default, string phone = default)
        {
            var queryParams = new Dictionary<string, string>();
            if (email != null) queryParams["email"] = email;
            if (phone != null) queryParams["phone"] = phone;
            var response = await _client.InvokeApiAsync("GetUsers", HttpMethod.Get, queryParams);

            return response.ToObject<List<User>>();
        }

        /// <summary>
        /// Same parameter handling as GetUsers, but the result is deserialized into linked detailed
        /// users.
        /// </summary>
        public async Task<IList<DetailedWcUser>> GetLinkedDetailedWcUsersAsync(string email = default, string phone = default)
        {
            var queryParams = new Dictionary<string, string>();
            if (email != null) queryParams["email"] = email;
            if (phone != null) queryParams["phone"] = phone;

            var response = await _client.InvokeApiAsync("GetLinkedDetailedWcUsers", HttpMethod.Get, queryParams);

            return response.ToObject<List<DetailedWcUser>>();
        }

        /// <summary>
        /// Delegates to the static method, which waits on the HTTP task's Result before returning.
        /// </summary>
        public async Task<List<DetailedWcUser>> GetLinkedDetailedWcUsersByPhoneViaHttpClientAsync(string phone)
        {
            return GetLinkedDetailedWcUsersByPhoneViaHttpClient(phone);
        }

        public static List<DetailedWcUser> GetLinkedDetailedWcUsersByPhoneViaHttpClient(string phone)
        {
            // The phone is encoded before formatting so characters such as '+' survive as a query
            // value. Example: "+15550100" becomes "%2b15550100".
            phone = HttpUtility.UrlEncode(phone);
            return HttpRequestExtensionMethods.InvokeUrlViaHttpClientAsync<List<DetailedWcUser>, string>(
                string.Format(GetLinkedDetailedWcUsersByPhoneUrlFormat, phone),
                default,
                HttpMethod.Get
            )?.Result;
        }

        /// <summary>
        /// Waits on the async request. That method catches its own exceptions and returns null, so
        /// a failed lookup yields null here.
        /// </summary>
        public static Supplier GetSupplierBySubdomainViaHttpClient(string subdomain)
        {
            return PostSupplierBySubdomainAsyncViaHttpClient(subdomain)?.Result;
        }

        /// <summary>
        /// Sends a POST to the formatted URL and deserializes the response content as JSON into a
        /// Supplier. Any exception is logged and gives null.
        /// </summary>
        private static async Task<Supplier> PostSupplierBySubdomainAsyncViaHttpClient(string subdomain)
        {
            try
            {
                var url = string.Format(GetSupplierBySubdomainUrlFormat, AzureMobileAppUrl, subdomain, ApiKey);
                var serverResponse = await HttpRequestExtensionMethods.InvokeUrlViaHttpClientAsyncAndGetResponseContentAsync<object>(url, default, HttpMethod.Post);

                return JsonConvert.DeserializeObject<Supplier>(serverResponse);
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);

                return null;
            }
        }

        /// <summary>
        /// Returns the response content on success and the exception message on failure, so callers
        /// always get a string and must inspect it to tell the two apart.
        /// </summary>
        internal static async Task<string> SendPushToConsumerViaHttpClientAsync(
            string message,
            Core.Models.Alvevo.Supplier supplier,
            WpUser user,
            string title
        ) {
            try
            {
                var url = ConstantValues.GetPushToConsumerUrl(AzureMobileAppUrl, supplier, user, message, ApiKey, title);

                return await HttpRequestExtensionMethods.InvokeUrlViaHttpClientAsyncAndGetResponseContentAsync<object>(
                    url,
                    default,
                    HttpMethod.Post
                );
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);

                return DebugUtils.GetExceptionMessage(e);
            }
        }

        /// <summary>
        /// Only Android registers with FCM; other platforms return false without a call. When no
        /// token is passed, the current one is fetched from the platform's IFcmGetTokenService.
        /// </summary>
        public async Task<bool> PostRegisterForPushesWithFirebaseCloudMessaging(string emailOrPhone, string deviceId, string token = default(string))
        {
            if (_device.Platform != DevicePlatform.Android)
            {
                return false;
            }

            try
            {
                if (token == default(string))
                {
                    token = DependencyService.Get<IFcmGetTokenService>().GetFcmToken();
                }

                await _client.InvokeApiAsync("RegisterForPushesWithFirebaseCloudMessaging", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "emailOrPhone", emailOrPhone },
                    { "appName", _appConfiguration.Name },
                    { "deviceId", deviceId },
                    { "token", token }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the registration, this always fetches a fresh token and takes no token argument.
        /// </summary>
        private async Task<bool> PostUnregisterForPushesWithFirebaseCloudMessaging(string emailOrPhone, string deviceId)
        {
            if (_device.Platform != DevicePlatform.Android)
            {
                return false;
            }

            try
            {
                var token = DependencyService.Get<IFcmGetTokenService>().GetFcmToken();

                await _client.InvokeApiAsync("UnregisterForPushesWithFirebaseCloudMessaging", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "emailOrPhone", emailOrPhone },
                    { "appName", _appConfiguration.Name },
                    { "deviceId", deviceId },
                    { "token", token }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A null supplier throws inside the try when Subdomain is read, and the call returns
        /// false.
        /// </summary>
        public async Task<bool> PostSmsOtpSend(Core.Models.Alvevo.Supplier supplier, string phone)
        {
            try
            {
                await _client.InvokeApiAsync("SmsOtpSend", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "supplierSubdomain", supplier.Subdomain },
                    { "phone", phone }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same as PostSmsOtpSend, with the entered code added to the body.
        /// </summary>
        public async Task<bool> PostSmsOtpVerify(Core.Models.Alvevo.Supplier supplier, string phone, string verificationCode)
        {
            try
            {
                await _client.InvokeApiAsync("SmsOtpVerify", HttpMethod.Post, new Dictionary<string, string>()
                {
                    { "supplierSubdomain", supplier.Subdomain },
                    { "phone", phone },
                    { "verificationCode", verificationCode }
                });

                return true;
            }
            catch
            {
                return false;
            }
        }


        #endregion

    }
}
