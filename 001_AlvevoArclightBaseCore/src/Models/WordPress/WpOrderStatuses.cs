namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// Status slugs exchanged with the back end. Each value must match the server's slug exactly,
    /// so renaming a constant is safe but changing its string is not.
    /// </summary>
    public static class WpOrderStatuses
    {
        public const string ProcessingStatusSlug = "processing";
        public const string CompletedStatusSlug = "completed";
        public const string PendingPaymentStatusSlug = "pending";

        public const string ApprovedStatusSlug = "approved";
        public const string CancelledStatusSlug = "cancelled";
        public const string CentralPurchaseOrderStatusSlug = "central-po";
        public const string ConfirmedStatusSlug = "confirmed";
        public const string CompletedPickupStatusSlug = "completed-pickup";
        public const string GoodsReceivedActionRequiredStatusSlug = "goods-received-ar";
        public const string GoodsReceivedStatusSlug = "goods-received";
        public const string QuotationStatusSlug = "quotation";
        public const string PurchaseOrderStatusSlug = "purchase-order";
        public const string PurchaseReturnStatusSlug = "purchase-return";
        public const string PickupOnGoingStatusSlug = "pickup-on-going";
        public const string ReadyForPickupStatusSlug = "ready-for-pickup";
        public const string GrnGeneratedStatusSlug = "grn-generated";
        public const string GrnDraftStatusSlug = "grn-draft";
        public const string TransferNoteStatusSlug = "transfer-note";
        public const string TransferRequestStatusSlug = "transfer-request";
        public const string TnGeneratedStatusSlug = "tn-generated";
        public const string ReconfirmStatusSlug = "reconfirm";
        public const string ReturnStatusSlug = "return";
        public const string SalesReportStatusSlug = "sales-report";
        public const string SalesReportCancelledStatusSlug = "sales-report-cancelled";
        public const string SalesReturnStatusSlug = "sales-return";
        public const string SalesReturnApprovedStatusSlug = "sales-return-approved";
        public const string SalesReturnConfirmedStatusSlug = "sales-return-confirmed";
        public const string StockIssueStatusSlug = "stock-issue";
        public const string StockReceiveStatusSlug = "stock-receive";
        public const string SubmissionStatusSlug = "submission";
        public const string SubmissionCancelledStatusSlug = "submission-cancelled";
        public const string OrderReceivedStatusSlug = "order-received";
        public const string OrderConfirmedStatusSlug = "order-confirmed";
        public const string OrderRequestStatusSlug = "order-request";
        public const string OrderSentStatusSlug = "order-sent";
        public const string TransferReceivedStatusSlug = "transfer-received";

        public const string InvoiceCancelledStatusSlug = "invoice-cancelled";
        public const string InvoiceStatusSlug = "invoice";
        public const string TemporaryInvoiceStatusSlug = "temporary-invoice";
        public const string CreditNoteCancelledStatusSlug = "credit-note-cancelled";
        public const string CreditNoteStatusSlug = "credit-note";
        public const string TemporaryCreditNoteStatusSlug = "temporary-credit-note";
        public const string CashSaleCancelledStatusSlug = "cash-sale-cancelled";
        public const string CashSaleStatusSlug = "cash-sale";
        public const string PaymentStatusSlug = "payment";
        public const string PaymentOnGoingStatusSlug = "payment-on-going";
        public const string PaymentGeneratedStatusSlug = "payment-generated";
        public const string PaymentCancelledStatusSlug = "payment-cancelled";
        /// <summary>
        /// The value is "payment-to-appro", not "payment-to-approve". It must be matched as
        /// written, whereas the loan counterpart spells out "approve".
        /// </summary>
        public const string PaymentToApproveStatusSlug = "payment-to-appro";
        public const string PaymentRejectedStatusSlug = "payment-rejected";

        public const string RedemptionStatusSlug = "redemption";
        public const string RedemptionCompletedStatusSlug = "redemption-completed";
        public const string RedemptionCancelledStatusSlug = "redemption-cancelled";

        public const string BookedStatusSlug = "booked";
        public const string FulfilledStatusSlug = "fulfilled";
        public const string DroppedStatusSlug = "dropped";
        public const string UserCancelledStatusSlug = "user-cancelled";

        public const string StGeneratedStatusSlug = "st-generated";

        public const string BiddingStatusSlug = "bidding";

        public const string DeliveryOrderStatusSlug = "delivery-order";
        public const string DeliveryOrderDeliveredStatusSlug = "do-delivered";
        public const string StockIssueGeneratedStatusSlug = "stock-issue-generated";
        public const string StockReceiveGeneratedStatusSlug = "stock-receive-generated";
        public const string DeliveringStatusSlug = "delivering";

        public const string LoanInvoiceStatusSlug = "loan-invoice";
        public const string LoanPaymentCancelledStatusSlug = "loan-payment-cancelled";
        public const string LoanPaymentRejectedStatusSlug = "loan-payment-rejected";
        public const string LoanPaymentStatusSlug = "loan-payment";
        public const string LoanPaymentToApproveStatusSlug = "loan-payment-to-approve";

        public const string RequestForApprovalStatusSlug = "request-for-approval";
        public const string RequestRejectedStatusSlug = "request-rejected";

        public const string PickListStatusSlug = "pick-list";

        /// <summary>
        /// Statuses that mark a record as a financial document rather than an order: cash sales,
        /// credit notes, payments, invoices and loan documents, including cancelled and temporary
        /// forms.
        /// </summary>
        public static readonly string[] DocumentStatusSlugs =
        {
            CashSaleCancelledStatusSlug,
            CashSaleStatusSlug,
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
            CreditNoteCancelledStatusSlug,
            PaymentCancelledStatusSlug,
            PaymentGeneratedStatusSlug,
            PaymentOnGoingStatusSlug,
            PaymentRejectedStatusSlug,
            PaymentStatusSlug,
            PaymentToApproveStatusSlug,
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            InvoiceCancelledStatusSlug,
            LoanInvoiceStatusSlug,
            LoanPaymentCancelledStatusSlug,
            LoanPaymentRejectedStatusSlug,
            LoanPaymentStatusSlug,
            LoanPaymentToApproveStatusSlug,
        };

        /// <summary>
        /// All regular and loan payment statuses, cancelled ones included.
        /// </summary>
        public static readonly string[] PaymentAndLoanPaymentStatusSlugs =
        {
            PaymentCancelledStatusSlug,
            PaymentGeneratedStatusSlug,
            PaymentOnGoingStatusSlug,
            PaymentRejectedStatusSlug,
            PaymentStatusSlug,
            PaymentToApproveStatusSlug,
            LoanPaymentCancelledStatusSlug,
            LoanPaymentRejectedStatusSlug,
            LoanPaymentStatusSlug,
            LoanPaymentToApproveStatusSlug,
        };
        
        /// <summary>
        /// Regular payment statuses only. Loan payments are excluded.
        /// </summary>
        public static readonly string[] PaymentRelatedStatusSlugs =
        {
            PaymentCancelledStatusSlug,
            PaymentGeneratedStatusSlug,
            PaymentOnGoingStatusSlug,
            PaymentRejectedStatusSlug,
            PaymentStatusSlug,
            PaymentToApproveStatusSlug,
        };

        /// <summary>
        /// Leaves out the cancelled and ongoing payment statuses, but keeps rejected.
        /// </summary>
        public static readonly string[] ValidPaymentStatusSlugs =
        {
            PaymentGeneratedStatusSlug,
            PaymentRejectedStatusSlug,
            PaymentStatusSlug,
            PaymentToApproveStatusSlug,
        };

        /// <summary>
        /// Customer view: active invoices, credit notes, payments and cash sales. Cancelled,
        /// to-approve and rejected states are left out.
        /// </summary>
        public static readonly string[] CustomerPaymentStatusSlugs =
        {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            PaymentOnGoingStatusSlug,
            PaymentStatusSlug,
            PaymentGeneratedStatusSlug,
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
            CashSaleStatusSlug,
        };

        /// <summary>
        /// Rep view: unlike the customer list, this includes cancelled invoices and payments
        /// awaiting approval or rejected, but not cash sales.
        /// </summary>
        public static readonly string[] RepPaymentStatusSlugs =
        {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            InvoiceCancelledStatusSlug,
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
            PaymentOnGoingStatusSlug,
            PaymentStatusSlug,
            PaymentGeneratedStatusSlug,
            PaymentToApproveStatusSlug,
            PaymentRejectedStatusSlug,
        };

        public static readonly string[] InvoiceAndCreditNoteStatusSlugs =
        {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
        };

        /// <summary>
        /// Contains only the generic processing status.
        /// </summary>
        public static readonly string[] TestingStatusSlugs =
        {
            ProcessingStatusSlug,
        };

        public static readonly string[] InventoryStatusSlugs =
        {
            TransferReceivedStatusSlug,
            TnGeneratedStatusSlug,
            TransferNoteStatusSlug,
            StGeneratedStatusSlug,
            TransferRequestStatusSlug,
        };

        /// <summary>
        /// Orders in these statuses are exempt from credit limit checks.
        /// </summary>
        public static readonly string[] StatusSlugsThatDoNotRequireCreditLimitChecking =
        {
            QuotationStatusSlug,
            RedemptionStatusSlug,
        };

        public static readonly string[] RedemptionRelatedStatusSlugs =
        {
            RedemptionStatusSlug,
            RedemptionCancelledStatusSlug,
            RedemptionCompletedStatusSlug,
        };

        public static readonly string[] SalesReturnRelatedStatusSlugs =
        {
            SalesReturnStatusSlug,
            SalesReturnApprovedStatusSlug,
            SalesReturnConfirmedStatusSlug,
        };

        public static readonly string[] CreditNoteRelatedStatusSlugs =
        {
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
            CreditNoteCancelledStatusSlug,
        };

        /// <summary>
        /// The union of the sales return and credit note groups.
        /// </summary>
        public static readonly string[] SalesReturnCreditNoteRelatedStatusSlugs =
        {
            SalesReturnStatusSlug,
            SalesReturnApprovedStatusSlug,
            SalesReturnConfirmedStatusSlug,
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
            CreditNoteCancelledStatusSlug,
        };

        public static readonly string[] InvoiceRelatedStatusSlugs =
        {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            InvoiceCancelledStatusSlug,
        };

        public static readonly string[] CreditNoteStatusSlugs =
        {
            CreditNoteStatusSlug,
            TemporaryCreditNoteStatusSlug,
        };

        public static readonly string[] InvoiceStatusSlugs =
        {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
        };

        public static readonly string[] InvoiceCashSalesStatusSlugs =
        {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            CashSaleStatusSlug,
        };
    }
}
