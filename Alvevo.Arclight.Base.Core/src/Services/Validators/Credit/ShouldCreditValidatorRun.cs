/*
 * Lets a credit validator run only when the order's status needs credit checking, the order has a
 * user, and the exceeded action is "block".
 */
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services.Validators.Credit
{
    public class ShouldCreditValidatorRun
    {
        protected bool ShouldRun(Models.WordPress.WpOrder order, WpCloudSettingsCreditControl settingsCreditControl)
        {
            return !WpOrderStatuses.StatusSlugsThatDoNotRequireCreditLimitChecking.Contains(order.StatusSlug)
                   && order.User != null
                   && settingsCreditControl.UserCreditLimitExceededAction == "block";
        }
    }
}
