/*
 * Groups document views under a name and code and produces display names and codes for them.
 * GetDocumentNames copies each document's name into a new list and passes it through Translate,
 * which replaces known English names with localised resource strings. GetDocumentCodes returns the
 * codes unchanged, so both lists follow the order of Documents.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class DocumentViewGroup
    {
        #region Properties
        /// <summary>
        /// Fixed code strings for the guided stock-in and stock-out flows.
        /// </summary>
        public const string GuidedStockOutToCustomerCode = "guided_stock_out_to_customer";
        public const string GuidedStockOutToLocationCode = "guided_stock_out_to_location";
        public const string GuidedStockOutToCustomerInvoiceCode = "guided_stock_out_to_customer_invoice";
        public const string GuidedStockInFromCustomerCode = "guided_stock_in_from_customer";
        public const string GuidedStockInFromSupplierCode = "guided_stock_in_from_supplier";
        public const string GuidedStockInFromLocationCode = "guided_stock_in_from_location";

        public string Name { get; set; }

        public string Code { get; set; }

        public IList<CloudDocumentViewItemViewModel> Documents { get; set; }

        /// <summary>
        /// Starts as an empty list so callers can add to it without a null check; only code in this
        /// assembly can replace it.
        /// </summary>
        public IList<string> DocumentViewCodes { get; internal set; } = new List<string>();
        #endregion

        #region Methods
        /// <summary>
        /// Documents must be set before calling, or Select throws ArgumentNullException.
        /// </summary>
        public List<string> GetDocumentNames() => Translate(Documents.Select(x => x.Name).ToList());

        public List<string> GetDocumentCodes() => Documents.Select(x => x.Code).ToList();

        /// <summary>
        /// Rewrites the given list in place and returns the same instance. Matching is exact and
        /// case-sensitive, and unmatched text is left unchanged, so ["Invoice", "Other"] becomes
        /// [AppResource.Invoice, "Other"].
        /// </summary>
        List<string> Translate(List<string> texts)
        {
            for (int i = 0; i < texts.Count; i++)
            {
                switch (texts[i])
                {
                    case "Quotation":
                        texts[i] = AppResource.Quotation;
                        break;
                    case "Sales Order":
                        texts[i] = AppResource.SalesOrder;
                        break;
                    case "Transfer Request":
                        texts[i] = AppResource.TransferRequest;
                        break;
                    case "Invoice":
                        texts[i] = AppResource.Invoice;
                        break;
                    case "Credit Note":
                        texts[i] = AppResource.CreditNote;
                        break;
                    case "Payment":
                        texts[i] = AppResource.Payment;
                        break;
                    case "Purchase Order":
                        texts[i] = AppResource.PurchaseOrder;
                        break;
                    case "Case Sales":
                        texts[i] = AppResource.CashSales;
                        break;
                    case "Delivery Order":
                        texts[i] = AppResource.DeliveryOrder;
                        break;
                    case "Submission":
                        texts[i] = AppResource.Submission;
                        break;
                    default:
                        break;
                };
            }
            return texts;
        }
        #endregion
    }
}
