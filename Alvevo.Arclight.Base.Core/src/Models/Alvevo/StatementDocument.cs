using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    /// <summary>
    /// One line of a customer statement; DocumentType is compared against the constants below by
    /// exact string match.
    /// </summary>
    public class StatementDocument
    {
        public const string InvoiceDocumentType = "Invoice";

        public const string CreditNoteDocumentType = "Credit Note";

        public const string PaymentDocumentType = "Payment";

        public const string DebitNoteDocumentType = "Debit Note";

        public string DocumentType { get; set; }

        public decimal DocumentAmount { get; set; }

        public string DocumentNumber { get; set; }

        public int DocumentDays { get; set; }

        public string DocumentDaysHeaderText { get; set; }

        public bool DocumentIsOverdue { get; set; }

        public DateTime DocumentDate { get; set; }

        public string DocumentRemark { get; set; }

        /// <summary>
        /// Gets whether the transaction of the <see cref="StatementDocument"/> is effective.
        /// </summary>
        /// <remarks>
        /// Payment transactions dated after today are considered ineffective. All other types are
        /// seen as effective.
        /// </remarks>
        public bool DocumentIsEffective => DocumentType == PaymentDocumentType ? DocumentDate.Date <= DateTime.Today.Date : true;
    }
}
