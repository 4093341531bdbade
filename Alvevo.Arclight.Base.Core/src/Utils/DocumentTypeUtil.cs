/*
 * Converts between five document type display names and their snake_case slugs, in both
 * directions. Both methods use fixed, case-sensitive comparisons, and for these five values each
 * method undoes the other. Any other input, including null, yields an empty string rather than an
 * error.
 */
using Humanizer;

namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class DocumentTypeUtil
    {
        public static string GetDocumentTypeSlugFromName(string documentTypeName)
        {
            var arcBootstrapApiValue = string.Empty;

            if (documentTypeName == "Credit Note")
            {
                arcBootstrapApiValue = "credit_note";
            }
            else if (documentTypeName == "Sales Order")
            {
                arcBootstrapApiValue = "sales_order";
            }
            else if (documentTypeName == "Quotation")
            {
                arcBootstrapApiValue = "quotation";
            }
            else if (documentTypeName == "Cash Sales")
            {
                arcBootstrapApiValue = "cash_sales";
            }
            else if (documentTypeName == "Invoice")
            {
                arcBootstrapApiValue = "invoice";
            }

            // The empty string set above is what an unmatched name returns.
            return arcBootstrapApiValue;
        }


        public static string GetDocumentTypeNameFromSlug(string documentTypeSlug)
        {
            // This mirrors GetDocumentTypeSlugFromName. When a type is added, both mappings must
            // change together, or a round trip will stop returning the original value.
            var arcBootstrapApiValue = string.Empty;

            if (documentTypeSlug == "credit_note")
            {
                arcBootstrapApiValue = "Credit Note";
            }
            else if (documentTypeSlug == "sales_order")
            {
                arcBootstrapApiValue = "Sales Order";
            }
            else if (documentTypeSlug == "quotation")
            {
                arcBootstrapApiValue = "Quotation";
            }
            else if (documentTypeSlug == "cash_sales")
            {
                arcBootstrapApiValue = "Cash Sales";
            }
            else if (documentTypeSlug == "invoice")
            {
                arcBootstrapApiValue = "Invoice";
            }

            return arcBootstrapApiValue;
        }
    }
}
