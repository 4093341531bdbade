/*
 * Runs every validator that the factory supplies for a cart name and that agrees to run on the
 * order, merging their results into one AggregatedValidatorResult. In the "DocumentTransfer" cart,
 * a DocumentTransferValidator's message is split into one result per line; all other results are
 * merged whole.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services.Validators;
using Alvevo.Arclight.Base.Core.Models.Laravel;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class TransactionValidatorService : ITransactionValidationService
    {
        public AggregatedValidatorResult Validate(WpOrder order, string cartName)
        {
            var finalResult = new AggregatedValidatorResult();
            var validators = ValidatorFactory.GetValidators(cartName);

            foreach (var validator in validators)
            {
                if (!validator.ShouldRun(order, cartName))
                {
                    continue;
                }

                // When the helper has already added the split results, this validator's result is
                // not merged again.
                if (IsDocumentTransferValidate(order, finalResult, validator, cartName))
                {
                    continue;
                }
                
                finalResult.UpdateResult(validator.Validate(order));
            }

            return finalResult;
        }

        private bool IsDocumentTransferValidate(
            WpOrder order,
            AggregatedValidatorResult result,
            ITransactionValidator validator,
            string cartName
            )
        {
            // The helper runs the validator itself; when it returns false, Validate runs the same
            // validator again to merge its result, so such a validator is called twice.
            var validateResult = validator.Validate(order);
            string msg = validateResult.Message;

            if (string.IsNullOrEmpty(msg)) { return false; }
            if (cartName != "DocumentTransfer" ) { return false; }
            if (validator is not DocumentTransferValidator) { return false; }

            // For example, a message "Missing item\nBad quantity" becomes two results, each
            // keeping the original IsFailed flag.
            string[] errors = msg.Split("\n");


            foreach ( var e in errors)
            {
                var v = new ValidatorResult(validateResult.IsFailed, e);
                result.UpdateResult(v);
            }

            return true;
        }
    }
}
