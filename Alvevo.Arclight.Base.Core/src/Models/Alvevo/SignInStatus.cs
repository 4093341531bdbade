using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    /// <summary>
    /// Outcome of a sign-in check, which needs both the verification code and the role to pass.
    /// </summary>
    public class SignInStatus
    {
        public SignInStatus(bool isCorrectVerificationCode, bool isCorrectRole, IEnumerable<UserSuppliers> relatedUsers = null, string errorMessage = null)
        {
            IsCorrectVerificationCode = isCorrectVerificationCode;
            IsCorrectRole = isCorrectRole;
            // May be null; RelatedUsersCount reads null as zero.
            RelatedUsers = relatedUsers;
            ErrorMessage = errorMessage;
        }

        // Combined logic for overall success.
        public bool IsSuccessful => IsCorrectVerificationCode && IsCorrectRole;

        // True if the verification code was correct.
        public bool IsCorrectVerificationCode { get; }

        // Flag indicating if the user's role is correct.
        public bool IsCorrectRole { get; }

        // The list of related user accounts; null if not applicable.
        public IEnumerable<UserSuppliers> RelatedUsers { get; }

        // Number of related users (0 if none).
        public int RelatedUsersCount => RelatedUsers?.Count() ?? 0;

        // Any error message; null if no error.
        public string ErrorMessage { get; }
    }
}
