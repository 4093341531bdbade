using System;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// Product inventory by branch
    /// </summary>
    public class WpProductInventory
    {
        /// <summary>
        /// Branch ID
        /// </summary>
        [JsonProperty("branch_id")]
        public int BranchId { get; set; }

        /// <summary>
        /// Batch Number
        /// </summary>
        [JsonProperty("batch_id")]
        public string BatchNumber { get; set; }

        /// <summary>
        /// Stock Quantity
        /// </summary>
        [JsonProperty("stock_quantity")]
        public decimal SellableStockQuantity { get; set; }

        /// <summary>
        /// Stock Quantity
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public decimal StockQuantity => ConstantValues.IsInventory ? this.PhysicalStockQuantity : this.SellableStockQuantity;

        /// <summary>
        /// Physical Stock Quantity
        /// </summary>
        [JsonProperty("physical_stock_quantity")]
        public decimal PhysicalStockQuantity { get; set; }

        /// <summary>
        /// Updated timestamp
        /// </summary>
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
    }
}
