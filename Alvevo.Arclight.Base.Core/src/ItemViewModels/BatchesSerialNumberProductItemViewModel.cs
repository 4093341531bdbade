/*
 * Plain data holder for a product line with its batches and serial numbers. It does not derive
 * from BaseItemViewModel, so setting its properties raises no change notifications.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class BatchesSerialNumberProductItemViewModel
    {
        public string ProductName { get; set; }
        public string Remark { get; set; }
        public string ImageUrl { get; set; }
        public string ProductSku { get; set; }
        public bool HasImage { get; set; }
        public bool IsRemarksVisible { get; set; }
        public bool IsGuidedStockOperationItem { get; set; }
        public decimal OriginalGuidedStockOperationQuantity { get; set; }
        /// <summary>
        /// Quantity can be set only from within this assembly, unlike the other properties.
        /// </summary>
        public decimal Quantity { get; internal set; }
        public string SelectedAttributeOption { get; set; }
        public IList<BatchItem> Batches { get; set; }
        public string Barcode { get; set; }
        public string VariationShelf { get; set; }
        public IList<string> SerialNumbers { get; set; }
    }
}
