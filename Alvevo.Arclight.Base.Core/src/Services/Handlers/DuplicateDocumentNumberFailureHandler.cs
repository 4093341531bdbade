/*
 * Recovers from an order placement that was rejected because a document number is already taken.
 * ShouldHandle recognises the rejection from phrases in the exception message.
 * SetDuplicateDocumentNumberAsync then appends a random suffix to the matching number and places
 * the order again through the transaction manager. The outcome comes back as a HandlerResult
 * rather than being thrown, so the caller can inspect success, the committed order and any
 * exception.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services.Handlers
{
    public class DuplicateDocumentNumberFailureHandler : IOrderFailureHandler
    {
        /// <summary>
        /// Either phrase alone, matched case-insensitively, is enough for ShouldHandle to claim the
        /// failure.
        /// </summary>
        private const string AlreadyUsingThisErrorMessage = "already using this";
        private const string DuplicateDocumentNumberErrorMessage = "with this document number";

        /// <summary>
        /// Tested in the order invoice, credit note, payment, temporary; the first word found in
        /// the message decides which number gets renamed.
        /// </summary>
        private const string InvoiceWord = "invoice";
        private const string CreditNoteWord = "credit note";
        private const string PaymentWord = "payment";
        private const string TemporaryWord = "temporary";

        private readonly ITransactionManager _transaction;
        private readonly IAnalyticsService _analytics;
        public DuplicateDocumentNumberFailureHandler(ITransactionManager transaction, IAnalyticsService analytics)
        {
            _transaction = transaction;
            _analytics = analytics;
        }

        public bool ShouldHandle(WpOrder order, Exception exception)
        {
            // The order argument is not consulted; the decision rests only on the message text.
            var duplicateFound = exception.Message.Contains(DuplicateDocumentNumberErrorMessage, StringComparison.OrdinalIgnoreCase);
            var usingThisFound = exception.Message.Contains(AlreadyUsingThisErrorMessage, StringComparison.OrdinalIgnoreCase);
            return duplicateFound || usingThisFound;
        }

        public async Task<HandlerResult> SetDuplicateDocumentNumberAsync(WpOrder order, Exception exception)
        {
            try
            {
                var debugText = "SetDuplicateDocumentNumberAsync";

                var newDocumentNumber = string.Empty;

                // Example: a message mentioning both an invoice and a payment renames only
                // InvoiceId, because the invoice branch is tested first.
                if (exception.Message.Contains("Invoice ID", StringComparison.OrdinalIgnoreCase)
                    || exception.Message.Contains(InvoiceWord, StringComparison.OrdinalIgnoreCase))
                {
                    newDocumentNumber = GetNewAppendedDocumentNumber(order.InvoiceId);
                    order.InvoiceId = newDocumentNumber;
                }
                else if (exception.Message.Contains("Credit Note ID", StringComparison.OrdinalIgnoreCase)
                         || exception.Message.Contains(CreditNoteWord, StringComparison.OrdinalIgnoreCase))
                {
                    newDocumentNumber = GetNewAppendedDocumentNumber(order.CreditNoteId);
                    order.CreditNoteId = newDocumentNumber;
                }
                else if (exception.Message.Contains("Payment ID", StringComparison.OrdinalIgnoreCase)
                         || exception.Message.Contains(PaymentWord, StringComparison.OrdinalIgnoreCase))
                {
                    newDocumentNumber = GetNewAppendedDocumentNumber(order.PaymentId);
                    order.PaymentId = newDocumentNumber;
                }
                else if (exception.Message.Contains("Temporary Receipt No", StringComparison.OrdinalIgnoreCase)
                         || exception.Message.Contains(TemporaryWord, StringComparison.OrdinalIgnoreCase))
                {
                    newDocumentNumber = GetNewAppendedDocumentNumber(order.TemporaryReceiptNumber);
                    order.TemporaryReceiptNumber = newDocumentNumber;
                }
                else
                {
                    // No specific document word matched, so the suffix is built from the general
                    // document number.
                    newDocumentNumber = GetNewAppendedDocumentNumber(order.DocumentNumber);
                }

                var textToDisplay = debugText + " newDocumentNumber[" + newDocumentNumber + "]";
                AnalyticsServiceUtil.TrackDebugInfo(_analytics, textToDisplay);

                // Every branch ends here, so DocumentNumber always takes the new value; after an
                // invoice rename it equals the suffixed InvoiceId.
                order.DocumentNumber = newDocumentNumber;

                // This is a single retry; if it fails again, the failure comes back inside the
                // result and is not handled here.
                var result = await _transaction.PlaceOrderAsync(order);

                return new HandlerResult(result.IsSuccessful, result.Value, result.Exception);
            }
            catch (InvoiceIdException ex)
            {
                // Both catch paths turn the exception into a failed result with no committed order
                // instead of rethrowing.
                DebugUtils.PrintDebugInfo(ex);
                return new HandlerResult(false, null, ex);
            }
            catch (Exception ex)
            {
                DebugUtils.PrintDebugInfo(ex);
                return new HandlerResult(false, null, ex);
            }
        }

        /// <summary>
        /// Example: "INV-100" becomes "INV-100-DUP-" plus four characters drawn from digits and
        /// both letter cases, such as "INV-100-DUP-7aQz". A null original gives just "-DUP-" and
        /// the four characters, since interpolation renders null as empty.
        /// </summary>
        private static string GetNewAppendedDocumentNumber(string originalDocumentNumber)
        {
            var randomChars = StringUtil.GenerateRandomString(4, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz");
            return $"{originalDocumentNumber}-DUP-{randomChars}";
        }
    }
}
