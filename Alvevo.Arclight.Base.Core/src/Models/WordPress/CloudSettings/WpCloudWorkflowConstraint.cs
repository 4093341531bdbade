/*
 * Describes one order workflow constraint, made up of the user roles it applies to, the order
 * statuses it moves from and to, and its checkout add-ons. Its three methods answer separate
 * questions on that data and share no state.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudWorkflowConstraint
    {
        [Newtonsoft.Json.JsonProperty("user_roles")]
        public IList<string> UserRoles { get; set; }

        [Newtonsoft.Json.JsonProperty("order_statuses")]
        public WpCloudOrderStatuses OrderStatuses { get; set; }

        [Newtonsoft.Json.JsonProperty("order_checkout_addons")]
        public IList<string> OrderCheckoutAddons { get; set; }

        /// <summary>
        /// Example: From null and To ["processing"] gives true, while From ["pending"] or a
        /// two-element To gives false.
        /// </summary>
        public bool IsDefaultForOrdering()
        {
            // "default" is true if "from" is null or an empty array, and has only 1 element in "to"
            var isFromEmtpy = OrderStatuses?.From == null || OrderStatuses.From.Count == 0;
            // When OrderStatuses or To is null, the count is null, which is not equal to 1, so the
            // result is false.
            var isToOnly1 = OrderStatuses?.To?.Count() == 1;

            return isFromEmtpy && isToOnly1;
        }

        /// <summary>
        /// A null or empty role list means the constraint applies to every user.
        /// </summary>
        public bool IsFor(WpUser user)
        {
            if (UserRoles == null || UserRoles.Count == 0)
            {
                return true;
            }
            if (user.Roles == null)
            {
                return false;
            }
            foreach (var role in user.Roles)
            {
                // Matches on each role's Id; one match is enough.
                if (UserRoles.Contains(role.Id))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsFrom(string statusSlug)
        {
            // A missing OrderStatuses or From list counts as not matching.
            return OrderStatuses?.From?.Contains(statusSlug) ?? false;
        }
    }
}
