/*
 * Resolves the credit provider that applies to a given payment mode and user.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit
{
    public interface IMangoCreditProviderFactory
    {
        IMangoCreditProvider GetMangoCreditProvider(PaymentMode mode, WpUser user);
    }
}
