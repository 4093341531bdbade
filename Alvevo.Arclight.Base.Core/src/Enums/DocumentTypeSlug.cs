/*
 * Holds the lowercase, underscore-separated slug forms of document types, plus payment. Two arrays
 * group slugs for product licensing and for claims.
 */
namespace Alvevo.Arclight.Base.Core.Enums
{
    public static class DocumentTypeSlug
    {
        public const string DeliveryOrder = "delivery_order";

        public const string CreditNote = "credit_note";

        public const string SalesOrder = "sales_order";

        public const string Quotation = "quotation";

        public const string CashSales = "cash_sales";

        public const string Invoice = "invoice";

        public const string PurchaseOrder = "purchase_order";

        public const string Payment = "payment";

        public const string Warranty = "warranty";

        public const string GoodsReceived = "goods_received";

        /// <summary>
        /// Slug counterpart of the same-named array in DocumentType, holding the sales order and
        /// invoice slugs.
        /// </summary>
        public static readonly string[] ProductLicenseDocumentStatuses =
        {
            SalesOrder,
            Invoice,
        };

        /// <summary>
        /// Lists the invoice and warranty slugs; membership tests compare against these exact
        /// strings.
        /// </summary>
        public static readonly string[] ClaimableDocumentTypes =
        {
            Invoice,
            Warranty,
        };
    }
}
