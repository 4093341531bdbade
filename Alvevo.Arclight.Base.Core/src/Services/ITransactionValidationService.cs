/*
 * Declares validation of an order under a cart name, returning a result aggregated across
 * validators.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services.Validators;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ITransactionValidationService
    {
        AggregatedValidatorResult Validate(WpOrder order, string cartName);
    }
}
