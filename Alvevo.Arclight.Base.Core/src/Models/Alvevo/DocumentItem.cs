/*
 * Flat, mutable record for one document row holding dates, amounts, payment details and selection
 * flags, with no logic of its own.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Plugin.Media.Abstractions;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class DocumentItem 
    {
        #region Properties
        public bool CanSelect { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// PaymentDate and ValueDate may be null, while Date and DueDate fall back to
        /// DateTime.MinValue when never set.
        /// </summary>
        public DateTime? PaymentDate { get; set; }

        public string ChequeNumber { get; set; }

        public string CurrencySymbol { get; set; }

        public DateTime Date { get; set; }

        public string DocumentNumber { get; set; }

        public DateTime DueDate { get; set; }

        public DateTime? ValueDate { get; set; }

        public bool HasCompleteData { get; set; }

        public bool IsNewPayment { get; set; }

        public bool IsOverdue { get; set; }

        public bool IsSelected { get; set; }

        public decimal KnockedOffAmount { get; set; }

        public WpOrder Order { get; set; }

        public decimal OutstandingAmount { get; set; }

        public string PaymentMethodName { get; set; }

        public string PaymentMethodSlug { get; set; }

        public string SvgIconPath { get; set; }

        /// <summary>
        /// Proof of payment can be held as a captured media file, as a URL or as both; nothing here
        /// keeps the two in step.
        /// </summary>
        public MediaFile ProofOfPaymentImageFile { get; set; }

        public string ProofOfPaymentImageUrl { get; set; }

        public string DocumentDescription { get; set; }

        public decimal EarlyPaymentDiscountPercentage { get; set; }

        public decimal DocumentTotal { get; set; }

        public decimal DiscountedAmount { get; set; }

        public bool IsHaveDocument { get; set; }

        public string DisplayDocumentDetails { get; set; }
        #endregion
    }
}
