/*
 * Holds a replaceable observable collection of line item discount view models.
 */
using System.Collections.ObjectModel;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    public interface IDiscountItemViewModel {
        ObservableCollection<LineItemDiscountItemViewModel> DiscountItems { get; set; }
    }
}
