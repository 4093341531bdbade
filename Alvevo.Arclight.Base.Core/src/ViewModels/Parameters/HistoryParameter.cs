/*
 * Configures a history screen. Each constructor fills a different subset: a default document view
 * group, an inventory stock operation with its cart, or a user. The filter dates and the document
 * code stay settable and are reset together by ClearFilterParameters.
 */
using System;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class HistoryParameter
    {
        public HistoryParameter()
        {
            
        }

        /// <summary>
        /// The only place SelectedDocumentViewGroup is assigned, since that property has no setter.
        /// </summary>
        public HistoryParameter(string defaultDocumentViewCode)
        {
            SelectedDocumentViewGroup = defaultDocumentViewCode;
        }

        public HistoryParameter(bool isInventoryStockOperation, InventoryMode inventoryStockMode, string cartName)
        {
            IsInventoryStockOperation = isInventoryStockOperation;
            InventoryStockMode = inventoryStockMode;
            CartName = cartName;
        }

        public HistoryParameter(WpUser user)
        {
            User = user;
        }

        public WpUser User { get; set; }
        public bool IsInventoryStockOperation { get; set; }
        public bool IsTripDocumentSelection { get; set; }
        public InventoryMode InventoryStockMode { get; set; }
        public string CartName { get; set; }

        public DateTime? FilterFrom { get; set; }
        public DateTime? FilterTo { get; set; }
        public string DefaultDocumentCode { get; set; }
        /// <summary>
        /// Get-only, so it stays null unless the string constructor was used.
        /// </summary>
        public string SelectedDocumentViewGroup { get; }

        /// <summary>
        /// Resets both dates to null and the document code to an empty string rather than null; the
        /// user, cart and inventory fields keep their values.
        /// </summary>
        public void ClearFilterParameters()
        {
            FilterFrom = null;
            FilterTo = null;
            DefaultDocumentCode = string.Empty;
        }
    }
}
