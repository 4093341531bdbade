/*
 * Chooses a template for each checkout add-on row in two steps. The add-on's IsEditable flag first
 * splits editable rows from read-only ones, then its runtime type picks the layout. Editable rows
 * have six layouts (file, customer, epod, selection, date, text), and read-only rows have three
 * (file, epod, text).
 */
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class CheckoutAddonsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate DateTemplate { get; set; }
        public DataTemplate FileTemplate { get; set; }
        public DataTemplate CustomerTemplate { get; set; }
        public DataTemplate SelectionTemplate { get; set; }
        public DataTemplate EpodTemplate { get; set; }
        public DataTemplate NotEditableTextTemplate { get; set; }
        public DataTemplate NotEditableFileTemplate { get; set; }
        public DataTemplate NotEditableEpodTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var addon = item as BaseCheckoutAddonItemViewModel;
            // IsEditable is read through the base add-on view model before any concrete type is
            // tested, so this flag decides which set of branches applies.
            if (addon.IsEditable)
            {
                if (item is CheckoutAddonFileItemViewModel)
                {
                    return FileTemplate;
                }
                else if (item is CheckoutAddonCustomerItemViewModel)
                {
                    return CustomerTemplate;
                }
                else if(item is CheckoutAddonEpodItemViewModel)
                {
                    return EpodTemplate;
                }
                else if (item is CheckoutAddonSelectionItemViewModel)
                {
                    return SelectionTemplate;
                }
                else if (item is CheckoutAddonDateItemViewModel)
                {
                    return DateTemplate;
                }
                else
                {
                    // Any editable add-on not matched above uses the text template.
                    return TextTemplate;
                }
            }
            else
            {
                if (item is CheckoutAddonFileItemViewModel)
                {
                    return NotEditableFileTemplate;
                }
                else if (item is CheckoutAddonEpodItemViewModel)
                {
                    return NotEditableEpodTemplate;
                }
                // Read-only customer, selection and date add-ons, and any other unmatched type,
                // all share the non-editable text template.
                return NotEditableTextTemplate;
            }
        }
    }
}
