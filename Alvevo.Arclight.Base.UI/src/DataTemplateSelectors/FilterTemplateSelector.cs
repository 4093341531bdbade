/*
 * Maps each filter model to its template by runtime type. The six filter classes are tested in a
 * fixed order, and the first match is returned.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class FilterTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MultiselectionTemplate { get; set; }
        public DataTemplate DateRangeTemplate { get; set; }
        public DataTemplate ListSelectionTemplate { get; set; }
        public DataTemplate ListMultipleSelectionTemplate { get; set; }
        public DataTemplate PriceRangeTemplate { get; set; }
        public DataTemplate ToggleTemplate { get; set; }
        public DataTemplate ToggleMultiSelectionTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The order only matters if one filter class derives from another, because the earlier
            // check would then claim the subclass.
            if (item is ListSelectionFilter)
            {
                return ListSelectionTemplate;
            }
            else if (item is ListMultipleSelectionFilter)
            {
                return ListMultipleSelectionTemplate;
            }
            else if (item is MultiSelectionFilter)
            {
                return MultiselectionTemplate;
            }
            else if (item is ValuesRangeFilter)
            {
                // ValuesRangeFilter items are shown with the price-range template.
                return PriceRangeTemplate;
            }
            else if (item is ToggleFilter)
            {
                return ToggleTemplate;
            }
            else if (item is ToggleMultiSelectionFilter)
            {
                return ToggleMultiSelectionTemplate;
            }
            // Every item that matches none of the six types, null included, gets the date-range
            // template.
            return DateRangeTemplate;
        }
    }
}
