/*
 * Chooses a map marker template from the MapMarkerTemplate value on a CustomMarker.
 * CurrentLocation gets the current-location template, and AddressLocation and every other value
 * get the address template.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.UI.Elements;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class MapMarkerDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CurrentLocationMarkerTemplate { get; set; }
        public DataTemplate AddressLocationMarkerTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item is cast directly, so the bound marker collection is expected to hold
            // CustomMarker instances.
            var viewCell = (CustomMarker)item;
            if (viewCell.MapMarkerTemplate == MapMarkerTemplate.CurrentLocation)
                return CurrentLocationMarkerTemplate;
            else if (viewCell.MapMarkerTemplate == MapMarkerTemplate.AddressLocation)
                return AddressLocationMarkerTemplate;
            else
                return AddressLocationMarkerTemplate;
        }
    }
}
