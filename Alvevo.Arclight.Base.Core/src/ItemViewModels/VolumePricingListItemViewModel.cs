/*
 * Pairs a display name with an observable collection of volume pricing tiers; both are freely
 * settable and raise no change notices.
 */
using System.Collections.ObjectModel;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class VolumePricingListItemViewModel
    {
        public ObservableCollection<VolumePricingItemViewModel> VolumePricing { get; set; }
        public string Name { get; set; }
    }
}
