/*
 * Holds the payment amount, optional payment date, cheque number and proof of payment image,
 * matching the same-named fields of NewPaymentParameter.
 */
using System;

using Plugin.Media.Abstractions;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class NewPaymentResult
    {
        public decimal Amount { get; set; }
        public DateTime? PaymentDate { get; set; }
        public string ChequeNumber { get; set; }
        public MediaFile ProofOfPaymentImageFile { get; set; }
    }
}
