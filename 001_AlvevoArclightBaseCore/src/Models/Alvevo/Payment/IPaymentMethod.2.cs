using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment {
    /// <summary>
    /// Contract every payment method meets: display data, charges, availability and an optional
    /// payment flow.
    /// </summary>
    public interface IPaymentMethod {
        string Description { get; }
        string SvgIconPath { get; }
        bool HasDescription { get; }
        string Name { get; }
        string Slug { get; }
        /// <summary>
        /// When false, ExecutePaymentFlowAsync is not expected to be part of checkout.
        /// </summary>
        bool HasPaymentFlow { get; }

        void InitializeParameters(WpUser user);
        void InitializeParameters(WpUser user, WpCloudPaymentMethod paymentMethod);
        /// <summary>
        /// Charges for the given amount, kept apart from the amount itself.
        /// </summary>
        decimal GetCharges(decimal amount);
        bool CanModifyAmount(PaymentMode mode);
        Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder order);
        /// <summary>
        /// IsAvailableFor omits the amount; IsEnabledFor adds it, so a method can be listed yet
        /// disabled.
        /// </summary>
        bool IsAvailableFor(PaymentMode mode, WpUser user);
        bool IsEnabledFor(PaymentMode mode, WpUser user, decimal amount);
        bool IsApprovalRequired();
    }
}
