/*
 * Picks a trip-summary row template for a WpOrder from its Status text, separating payment rows
 * from other documents.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class TripSummaryDocumentDataTemplateSelector : DataTemplateSelector
    {

        public DataTemplate GeneralDocumentItemTemplate { get; set; }

        public DataTemplate PaymentDocumentItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws if the item is not a WpOrder.
            WpOrder document = (WpOrder)item;
            if (document.Status.IsNullOrEmpty())
            {
                return GeneralDocumentItemTemplate;
            }

            // "payment" matches in any case through ToLower, while "payment-to-appro" must match
            // exactly. For example, "Payment" gets the payment template, but "Payment-To-Appro"
            // does not.
            if(document.Status.ToLower() == "payment" || document.Status == "payment-to-appro")
            {
                return PaymentDocumentItemTemplate;
            }

            return GeneralDocumentItemTemplate;
        }
    }
}
