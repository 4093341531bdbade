/*
 * Payment method contract whose setup step takes the user and that user's cloud payment-method
 * settings.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment {
    public interface IPaymentMethod {
        void InitializeParameters(WpUser user, WpCloudPaymentMethod paymentMethod);
    }
}
