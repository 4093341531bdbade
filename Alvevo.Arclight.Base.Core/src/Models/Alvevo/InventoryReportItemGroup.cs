/*
 * Per-product totals for an inventory report: stock-in, stock-out, sales and return quantities and
 * amounts, adjustment variance, and opening and closing balances.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class InventoryReportItemGroup
    {
        #region Properties
        public string ProductSkuName { get; set; }
        public string ProductName { get; set; }
        public string ProductBaseUom { get; set; }
        /// <summary>
        /// All figures start at zero, and nothing here derives one from another, so the closing
        /// balance is whatever the code filling this object sets.
        /// </summary>
        public decimal TotalStockInQuantity { get; set; }
        public decimal TotalStockOutQuantity { get; set; }
        public decimal TotalSalesQuantity { get; set; }
        public decimal TotalReturnQuantity { get; set; }
        public decimal TotalStockInAmount { get; set; }
        public decimal TotalStockOutAmount { get; set; }
        public decimal TotalSalesAmount { get; set; }
        public decimal TotalReturnAmount { get; set; }
        public decimal StockAdjustmentsVariance { get; set; }
        public decimal OpenBalance { get; set; }
        public decimal CloseBalance { get; set; }
        #endregion
    }
}
