/*
 * Checks that an order being edited carries every checkout add-on that workflow constraints demand
 * for the current user's roles and for the order's status change. ShouldRun limits the check to
 * edit carts that have add-ons when constraints are configured. Validate keeps only complete
 * constraints, filters them by role and by stored versus requested status, and gathers their
 * required add-on keys. It then reports each key that is absent, or present but unfilled. The
 * stored status comes from the order repository for each role-matching constraint, so the order
 * must already exist there.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class CheckoutAddonValidator : ITransactionValidator
    {
        private readonly ISettingsService _settings;
        private readonly IOrderRepository _orderRepository;
        private readonly ISessionService _session;
      
        public CheckoutAddonValidator (ISettingsService settings, IOrderRepository orderRepository, ISessionService session)
        {
            _settings = settings;
            _orderRepository = orderRepository;
            _session = session;
        }

        public bool ShouldRun (WpOrder order, string cartName)
        {
            // A cart counts as an edit cart when its name contains "_Edit", matched
            // case-sensitively. All three conditions must hold, or Validate is skipped.
            bool isEditingCart = cartName.Contains("_Edit");
            bool orderHasCheckoutAddons = order.CheckoutAddOns != null && order.CheckoutAddOns.Any();
            IList<WpCloudWorkflowConstraint> workflowConstraints = _settings.CloudSettings.Ordering.WorkflowConstraints;
            bool hasWorkflowConstraints = workflowConstraints != null && workflowConstraints.Any();
            return isEditingCart && orderHasCheckoutAddons && hasWorkflowConstraints;
        }

        public ValidatorResult Validate (WpOrder order)
        {
            IList<WpRole> currentRoles = _session.CurrentUser.Roles;
            // Completeness is filtered first so the applicability check never reads null role or
            // status lists. Duplicate keys are kept, so an add-on required by two constraints can
            // appear twice in the message.
            List<string> requiredAddons = _settings.CloudSettings.Ordering.WorkflowConstraints
                             .Where(IsConstraintComplete)
                             .ToList()
                             .Where(x => IsConstraintAplicable(currentRoles, x, order))
                             .SelectMany(x => x.OrderCheckoutAddons)
                             .ToList();
            
            List<string> missingAddons = new List<string>();
            // For each required key, the first add-on with that exact key decides the outcome, and
            // a key with no add-on at all is reported as is. Example: if [a, b] are required and
            // the order has a filled and no b, only b is listed.
            foreach (string requiredAddon in requiredAddons)
            {
                bool orderHasRequestedAddon = false;
                foreach (KeyValuePair<string, WpCheckoutAddOn> keyValuePair in order.CheckoutAddOns)
                {
                    if (keyValuePair.Key == requiredAddon)
                    {
                        string addonErrorMessage = GetAddonErrorMessage(keyValuePair);
                        if (!string.IsNullOrEmpty(addonErrorMessage))
                        {
                            missingAddons.Add(addonErrorMessage);
                        }
                        orderHasRequestedAddon = true;
                        break;
                    }
                }
                
                if (!orderHasRequestedAddon)
                {
                    missingAddons.Add(requiredAddon);
                }
            }

            bool isValidationFailed = missingAddons.Any();

            // Missing keys are joined with ", " after the resource prefix. A passing result
            // carries an empty string, not null.
            string message = isValidationFailed
                                 ? $"{AppResource.PleaseCompleteAddons}: {string.Join(", ", missingAddons.ToArray())}"
                                 : string.Empty;

            return new ValidatorResult(isValidationFailed, message);
        }

        private string GetAddonErrorMessage (KeyValuePair<string, WpCheckoutAddOn> addon)
        {
            string key = addon.Key ?? "";
            
            // Text and select add-ons count as unfilled when their Value is null or empty. File
            // add-ons count as unfilled when they have no Urls and no paths waiting to upload. Any
            // other type always counts as filled.
            switch (addon.Value.Type)
            {
                case "text":
                case "select":
                    if (string.IsNullOrEmpty(addon.Value.Value))
                    {
                        return key;
                    }
                    break;
                    
                case "file":
                    if ((addon.Value.Urls == null || !addon.Value.Urls.Any()) && 
                        addon.Value.FilePathsToUpload.IsNullOrEmpty())
                    {
                        return key;
                    }
                    break;
                    
                default:
                    return string.Empty;
            }

            return string.Empty;
        }

        private bool IsConstraintAplicable (IList<WpRole> currentRoles, WpCloudWorkflowConstraint constraint, WpOrder order)
        {
            // Applies only when the user holds one of the constraint's role Ids, the stored status
            // is in From and the requested status is in To. For example, From [pending] and To
            // [approved] matches moving a pending order to approved.
            if (currentRoles.Select(x => x.Id).Intersect(constraint.UserRoles).Any())
            {
                // has the right role!
                string fromStatus =
                    _orderRepository.GetOrder(_session.Supplier, order.Id).StatusSlug; // get the current status slug from the db
                string toStatus = order.StatusSlug; // get the requested status slug

                bool hasMatchingFromStatus = constraint.OrderStatuses.From.Where(x => x == fromStatus).Any();
                bool hasMatchingToStatus = constraint.OrderStatuses.To.Where(x => x == toStatus).Any();
                if (hasMatchingFromStatus && hasMatchingToStatus)
                {
                    // Statuses match the constraint from & to rule
                    return true;
                }
            }

            return false;
        }

        public bool IsConstraintComplete (WpCloudWorkflowConstraint constraint)
        {
            // Complete means the From, To, add-on and role lists are all non-null and non-empty.
            // Incomplete constraints are ignored by Validate rather than failing it.
            IList<string> fromStatuses = constraint.OrderStatuses.From;
            IList<string> toStatuses = constraint.OrderStatuses.To;
            IList<string> requiredAddons = constraint.OrderCheckoutAddons;
            IList<string> userRoles = constraint.UserRoles;

            bool hasFromStatusRule = fromStatuses != null && fromStatuses.Any();
            bool hasToStatusRule = toStatuses != null && toStatuses.Any();
            bool hasStatusRule = hasFromStatusRule && hasToStatusRule;

            bool hasCheckoutAddonRule = requiredAddons != null && requiredAddons.Any();
            bool hasUserRoleRule = userRoles != null && userRoles.Any();

            return hasStatusRule && hasCheckoutAddonRule && hasUserRoleRule;
        }
    }
}
