/*
 * Cart item with settable quantity, remark, batch number and serial number.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    public interface ICartItemViewModel {
        decimal Quantity { get; set; }
        string Remark { get; set; }
        string BatchNumber { get; set; }
        string SerialNumber { get; set; }
    }
}
