/*
 * Groups order status slugs into fixed arrays so callers can test or filter orders by family:
 * inventory transfers, redemptions, sales returns, credit notes and invoices. Each array holds
 * slug strings referenced by name, and several families share members.
 */
namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public static class WpOrderStatuses
    {
        public static readonly string[] InventoryStatusSlugs =
        {
            TransferReceivedStatusSlug,
            TnGeneratedStatusSlug,
            TransferNoteStatusSlug,
            StGeneratedStatusSlug,
            TransferRequestStatusSlug,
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
        /// Union of the sales return group and the credit note group, in the same order, so a
        /// change to either of those arrays has to be repeated here.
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

        /// <summary>
        /// Shares the invoice and temporary invoice slugs with InvoiceRelatedStatusSlugs, but has
        /// the cash sale slug where that group has the cancelled one.
        /// </summary>
        public static readonly string[] InvoiceCashSalesStatusSlugs =
        {
            InvoiceStatusSlug,
            TemporaryInvoiceStatusSlug,
            CashSaleStatusSlug,
        };
    }
}
