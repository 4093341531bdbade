/*
 * Extends a cart line item with stock count data: counted and damaged quantities, attribute
 * choices, product id, current price and photos of damaged goods. The constructor adds nothing
 * beyond the base constructor.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class StockCountCartItem : CartLineItem
    {
        public StockCountCartItem()
            : base()
        {

        }

        public decimal StockCountQuantity { get; set; }
        
        public string StockCountSelectedAttributeOption { get; set; }
        
        public string FocSelectedAttributeOption { get; set; }
        
        public int StockCountProductId { get; set; }
        
        public decimal StockCountDamagedQuantity { get; set; }
        
        public decimal StockCountItemCurrentPrice { get; set; }

        public bool IsStockCountQuantityPopulated { get; set; }
        
        /// <summary>
        /// Stays null until a caller assigns a list.
        /// </summary>
        public IList<DamagedStockCountItemPhoto> DamagedItemPhotos { get; set; }
    }
}
