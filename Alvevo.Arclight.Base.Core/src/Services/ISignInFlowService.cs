/*
 * Declares sign-in steps: requesting a verification code for an email or phone, signing in with
 * it, starting a direct white-label sign-in for an app type, and listing related users.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ISignInFlowService
    {
        Task<bool> GenerateVerificationCodeAsync(string emailOrPhone);
        Task<SignInStatus> SignInAsync(string emailOrPhone, string verificationCode, bool isCheckingVerificationCode = false);
        Task<TransactionResult<string>> InitializeDirectWhiteLabelSignInAsync(AppType appType);
        Task<List<UserSuppliers>> GetRelatedUsersAsync(bool isSigningByEmail, string emailOrPhone);
    }
}
