/*
 * Prefills a new payment form and marks which fields it requires: payment date, cheque number and
 * proof of payment image. It also says whether the amount may be changed. NewPaymentResult holds
 * the same four values back.
 */
using System;
using Plugin.Media.Abstractions;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class NewPaymentParameter
    {
        public decimal Amount { get; set; }
        public DateTime? PaymentDate { get; set; }
        public bool CanModifyAmount { get; set; }
        public string ChequeNumber { get; set; }
        public bool IsPaymentDateRequired { get; set; }
        public bool IsChequeNumberRequired { get; set; }
        public bool IsChequePaymentMethod { get; set; }
        public bool IsProofOfPaymentRequired { get; set; }
        public Mode Mode { get; set; }
        public MediaFile ProofOfPaymentImageFile { get; set; }
    }
}
