/*
 * Stock and quantity facts for one product, with nullable annotations enabled so only
 * ConversionRateGroup and ProductName are declared as possibly null.
 */
#nullable enable

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class ProductQuantityMeta
    {
        public int ProductId { get; set; }

        public int Id { get; set; }

        public string? ConversionRateGroup { get; set; }

        public decimal Quantity { get; set; }

        public decimal StockCountQuantity { get; set; }

        public bool IsBackorderAllowed { get; set; }

        public string? ProductName { get; set; }

        public bool IsManagedStock { get; set; }

        public bool IsInStock { get; set; }

        public bool IsComposite { get; set; }

        /// <summary>
        /// ProductId and ConversionRateGroup are not set here and keep their defaults (0 and null)
        /// until assigned; isComposite is false when omitted.
        /// </summary>
        public ProductQuantityMeta(int id, string? productName, decimal quantity, decimal stockCountQuantity, bool isBackorderAllowed, bool isManagedStock, bool isInStock, bool isComposite = false)
        {
            Id = id;
            ProductName = productName;
            Quantity = quantity;
            StockCountQuantity = stockCountQuantity;
            IsBackorderAllowed = isBackorderAllowed;
            IsManagedStock = isManagedStock;
            IsInStock = isInStock;
            IsComposite = isComposite;
        }

        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        public ProductQuantityMeta()
        {
        }
    }
}
