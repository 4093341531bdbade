/*
 * Pairs a check on whether a validator applies to an order in a named cart with a validation that
 * yields a ValidatorResult.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public interface ITransactionValidator
    {
        bool ShouldRun(WpOrder order, string cartName);
        ValidatorResult Validate(WpOrder order);
    }
}
