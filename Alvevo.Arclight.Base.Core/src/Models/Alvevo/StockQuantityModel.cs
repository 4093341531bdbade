/*
 * Holds sellable, physical and overall stock quantities in one mutable object.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class StockQuantityModel
    {
        public decimal SellableStockQuantity { get; set; }
        public decimal PhysicalStockQuantity { get; set; }
        public decimal StockQuantity { get; set; }

        /// <summary>
        /// Each omitted argument defaults to zero, so StockQuantityModel(5) sets only the sellable
        /// quantity and leaves the other two at 0.
        /// </summary>
        public StockQuantityModel(
            decimal sellableStockQuantity = 0, 
            decimal physicalStockQuantity = 0, 
            decimal stockQuantity = 0)
        {
            SellableStockQuantity = sellableStockQuantity;
            PhysicalStockQuantity = physicalStockQuantity;
            StockQuantity = stockQuantity;
        }
    }
}
