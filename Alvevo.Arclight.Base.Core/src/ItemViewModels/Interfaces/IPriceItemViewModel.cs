/*
 * Exposes regular, unit and base unit prices as settable decimals for a priced item.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    public interface IPriceItemViewModel {
        decimal ProductRegularPrice { get; set; }
        decimal ProductUnitPrice { get; set; }
        decimal ProductBaseUnitPrice { get; set; }
    }
}
