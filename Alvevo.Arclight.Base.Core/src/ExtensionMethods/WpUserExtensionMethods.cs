/*
 * Provides predicates over a WpUser. They check for a placeholder email, cash or credit terms, the
 * super sales representative role, whether one user is managed by another representative, and an
 * email match.
 */
using Alvevo.Arclight.Base.Core.Utils;
using System;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class WpUserExtensionMethods
    {
        public static bool HasPlaceholderEmail(this WpUser user)
        {
            return EmailUtil.IsPlaceholder(user.Email);
        }

        /// <summary>
        /// If PaymentMethods is null, the ?? makes the result false instead of null.
        /// </summary>
        public static bool IsOnCashTerms(this WpUser user)
        {
            return user.PaymentMethods?.Contains("Cash") ?? false;
        }

        public static bool IsOnCreditTerms(this WpUser user)
        {
            return user.PaymentMethods?.Contains("CreditTerms") ?? false;
        }

        public static bool IsSuperRepresentative(this WpUser user)
        {
            // This returns true only when some role's Id is exactly "super_sales_rep_role". A null
            // user or null Roles gives false.
            return user?.Roles?.Any(r => r.Id == "super_sales_rep_role") == true;
        }

        /// <summary>
        /// A user is managed by a representative either through RepresentativeId or through
        /// OtherRepresentativeIds.
        /// </summary>
        public static bool IsManagedBy(this WpUser user, WpUser representative)
        {
            if (user?.RepresentativeId == representative.Id)
            {
                return true;
            }

            if (user?.OtherRepresentativeIds?.Contains(representative.Id) == true)
            {
                return true;
            }

            return false;
        }

        internal static bool IsMatchingEmail(this WpUser searched, string text)
        {
            // Only the stored email is trimmed, with null treated as empty, before the
            // case-insensitive ordinal comparison. Spaces around the stored email are ignored, but
            // spaces in text make the match fail.
            var lowerText = (searched.Email ?? "").Trim();

            return lowerText.Equals(text, StringComparison.OrdinalIgnoreCase);
        }
    }
}
