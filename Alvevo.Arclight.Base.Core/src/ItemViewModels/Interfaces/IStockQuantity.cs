/*
 * Exposes a product's stock quantity both as a view model and as a decimal.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    public interface IStockQuantity {
        StockQuantityItemViewModel ProductStockQuantityItemViewModel { get; set; }
        decimal ProductStockQuantity { get; set; }
    }
}
