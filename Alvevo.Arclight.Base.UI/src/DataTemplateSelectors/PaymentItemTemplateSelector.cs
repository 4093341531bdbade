/*
 * Splits payment document rows into two templates by IsHaveDocument. A false value gives the
 * owe-document template and a true value gives the have-document template.
 */
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class PaymentItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OweDocumentTemplate { get; set; }
        public DataTemplate HaveDocumentTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var document = item as DocumentItemViewModel;
            if (!document.IsHaveDocument)
            {
                return OweDocumentTemplate;
            }

            return HaveDocumentTemplate;
        }
    }
}
