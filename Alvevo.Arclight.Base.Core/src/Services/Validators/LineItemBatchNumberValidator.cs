/*
 * Requires a batch number on every line of a sales-report order when the cloud ordering setting
 * asks for it. ShouldRun checks the setting and the status slug, and Validate returns one fixed
 * message if any line lacks a batch number.
 */
#region    <<< USING >>>

using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

#endregion

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class LineItemBatchNumberValidator : ITransactionValidator
    {
        #region  <<< PRIVATE READONLY FIELDS  >>>

        private readonly ISettingsService _settings;

        #endregion  <<< PRIVATE READONLY FIELDS  >>>

        #region  <<< CONSTRUCTOR >>>

        public LineItemBatchNumberValidator(ISettingsService settings)
        {
            _settings = settings;
        }

        #endregion  <<< CONSTRUCTOR >>>

        #region <<< PUBLlC METHODS >>>

        public bool ShouldRun(WpOrder order, string cartName)
        {
            return _settings.CloudSettings.Ordering.ValidateSalesReportLineItemBatchNumber &&      
                order.StatusSlug == "sales-report";
        }

        public ValidatorResult Validate(WpOrder order)
        {
            // A null LineItems collection makes this null, which the next line turns into a pass.
            // A batch number that is empty or only whitespace counts as missing.
            var incompleteBatchNumber = order.LineItems?.Any(lineItem => string.IsNullOrWhiteSpace(lineItem.GetBatchNumber()));
            var isValidationFailed = incompleteBatchNumber ?? false;
            var validationMessage = isValidationFailed ? AppResource.PleaseFillInBatchNumberForEveryLineItem : null;
            return new ValidatorResult(isValidationFailed, validationMessage);
        }

        #endregion <<< PUBLlC METHODS >>>
    }
}
