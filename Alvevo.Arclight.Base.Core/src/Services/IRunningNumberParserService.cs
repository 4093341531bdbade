/*
 * Turns a temporary-number format and a payment-related document type into an offline number
 * string.
 */
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IRunningNumberParserService
    {
        string GetOfflineTemporaryNumber(string temporaryNumberFormat, PaymentRelatedDocumentType documentType);
    }
}
