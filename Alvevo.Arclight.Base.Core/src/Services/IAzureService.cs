/*
 * Declares user verification by email or phone, sign-in state, and sign-in and sign-out. It also
 * covers lookups of the signed-in user, suppliers and users, and push installation registration
 * for Android and iOS. The remaining calls fetch linked DetailedWcUser records and send and verify
 * SMS one-time codes. Most calls are asynchronous and report success as a bool.
 */
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IAzureService
    {
        // User Verification
        Task<bool> GenerateVerificationCodeAsync(string emailOrPhone);

        /// <summary>
        /// Takes the same emailOrPhone as GenerateVerificationCodeAsync together with the code the
        /// user received.
        /// </summary>
        Task<bool> VerifyUserAsync(string emailOrPhone, string verificationCode);

        //User Sign In
        bool IsSignedIn { get; }

        Task<bool> SignIn(string emailOrPhone);
        /// <summary>
        /// isForced defaults to false.
        /// </summary>
        Task<Models.Azure.User> GetSignedInUser(bool isForced = false);
        Task<List<Models.Azure.Supplier>> GetSuppliers();
        /// <summary>
        /// Models.Azure.Supplier is a different type from the Models.Alvevo.Supplier used by the
        /// SMS calls below, so both are written fully qualified.
        /// </summary>
        Task<Models.Azure.Supplier> GetRepresentativeSupplier(string representativeEmail);
        Task<bool> SignOut();
        Task<List<WcUser>> GetWcUsers();
        /// <summary>
        /// email and phone both default to null, so either filter or neither may be supplied.
        /// </summary>
        Task<IList<Models.Azure.User>> GetUsers(string email = null, string phone = null);

        // User Installation
        Task<bool> CreateOrUpdateInstallationAndroid(string deviceToken);
        Task CreateOrUpdateInstallationFromPreferencesAsync();
        Task<bool> CreateOrUpdateInstallationIos(string deviceToken);
        Task<bool> RefreshPushTagsAsync();

        // User's linked Woocommerce customer data
        Task<IList<DetailedWcUser>> GetLinkedDetailedWcUsersAsync(string email = null, string phone = null);
        /// <summary>
        /// Returns a concrete List and takes only a phone, unlike GetLinkedDetailedWcUsersAsync
        /// above, which returns an IList.
        /// </summary>
        Task<List<DetailedWcUser>> GetLinkedDetailedWcUsersByPhoneViaHttpClientAsync(string phone);

        #region Mobile

        /// <summary>
        /// token is optional and defaults to null.
        /// </summary>
        Task<bool> PostRegisterForPushesWithFirebaseCloudMessaging(string email, string deviceId, string token = null);

        // Mobile SMS OTP
        Task<bool> PostSmsOtpSend(Models.Alvevo.Supplier supplier, string phone);
        /// <summary>
        /// Takes the same supplier and phone as PostSmsOtpSend plus the received code.
        /// </summary>
        Task<bool> PostSmsOtpVerify(Models.Alvevo.Supplier supplier, string phone, string verificationCode);

        #endregion Mobile
    }
}
