/*
 * Finds payment methods by slug or name, lists them for a payment mode and user, and picks the
 * preferred one or those needing no approval.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment {
    public interface IPaymentMethodFactory {
        /// <summary>
        /// User defaults to null, so slug and name lookups can be made without one.
        /// </summary>
        IPaymentMethod GetPaymentMethodFromSlug(string paymentMethodSlug, WpUser user = null);
        IList<IPaymentMethod> GetPaymentMethods(PaymentMode mode, WpUser user);
        IPaymentMethod GetPreferredPaymentMethod(PaymentMode mode, WpUser user);
        IList<IPaymentMethod> GetNoApprovalRequiredPaymentMethods(PaymentMode mode, WpUser user);
        IPaymentMethod GetPaymentMethodFromName(string paymentMethodName, WpUser user = null);
    }
}
