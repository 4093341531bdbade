/*
 * Holds human-readable document type names as string constants, with spaces and capitals.
 * ProductLicenseDocumentStatuses groups the sales order and invoice names.
 */
namespace Alvevo.Arclight.Base.Core.Enums
{
    public static class DocumentType
    {
        public const string DeliveryOrder = "Delivery Order";

        public const string CreditNote = "Credit Note";

        public const string Quotation = "Quotation";

        public const string SalesOrder = "Sales Order";

        public const string CashSales = "Cash Sales";

        public const string Invoice = "Invoice";

        public const string PurchaseOrder = "Purchase Order";

        public const string Warranty = "Warranty";

        public const string GoodsReceivedNote = "Goods Received Note";

        public const string TemporaryInvoice = "Temporary Invoice";

        /// <summary>
        /// Built from the SalesOrder and Invoice constants, so any membership check against this
        /// array uses those exact texts.
        /// </summary>
        public static readonly string[] ProductLicenseDocumentStatuses =
        {
            SalesOrder,
            Invoice,
        };
    }
}
