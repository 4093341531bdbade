/*
 * Contract that every payment method offers to callers. It covers display data (icon path, name,
 * slug and an optional description), whether a checkout payment flow runs and what it does, and
 * extra charges for an amount. It also provides availability, enablement and approval checks
 * against a PaymentMode and user. InitializeParameters lets a method take in its user and cloud
 * configuration before those checks.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public interface IPaymentMethod
    {
        string SvgIconPath { get; }

        string Description { get; }
        bool HasDescription { get; }

        string Name { get; }

        string Slug { get; }

        bool HasPaymentFlow { get; }

        bool CanModifyAmount(PaymentMode mode);
        decimal GetCharges(decimal amount);

        Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder order);

        void InitializeParameters(WpUser user);

        void InitializeParameters(WpUser user, WpCloudPaymentMethod cloudPaymentMethod);

        bool IsAvailableFor(PaymentMode mode, WpUser user);

        bool IsApprovalRequired();

        bool IsEnabledFor(PaymentMode mode, WpUser user, decimal amount);
    }
}
