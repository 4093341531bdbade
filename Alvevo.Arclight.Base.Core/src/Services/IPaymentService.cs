/*
 * Declares payment operations over WordPress models. It can build a payment link asynchronously as
 * a string from a supplier, a selected user id and a link container. It can list the payment
 * methods available for a PaymentMode and user, and resolve the one method tied to a given order.
 */
using Alvevo.Arclight.Base.Core.Enums;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPaymentService
    {
        Task<string> GeneratePaymentLinkAsync(Models.Alvevo.Supplier supplier, int selectedUser, WpGeneratePaymentLinkContainer payment);

        IList<IPaymentMethod> GetPaymentMethods(PaymentMode mode, WpUser user);

        IPaymentMethod GetPaymentMethod(WpOrder paymentOrder);
    }
}
