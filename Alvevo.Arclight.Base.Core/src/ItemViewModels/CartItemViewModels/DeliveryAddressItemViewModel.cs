/*
 * Adapts the general delivery-address item view model for cart use by passing the address and null
 * as its first argument.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
namespace Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModels
{
    public class DeliveryAddressItemViewModel : Alvevo.Arclight.Base.Core.ItemViewModels.DeliveryAddressItemViewModel
    {
        public DeliveryAddressItemViewModel(WpAddress address) : base(null, address)
        {

        }
    }
}
