/*
 * Names three customer segments: overview, product license and shipping address.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels {
    public enum CustomerSegmentItemEnum {
        Overview,
        ProductLicense,
        ShippingAddress
    }
}
