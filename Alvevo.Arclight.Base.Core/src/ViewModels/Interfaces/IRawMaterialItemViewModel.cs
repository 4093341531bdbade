/*
 * Declares one raw material row. It holds the row's product, quantity and unit of measure with
 * conversion items, the chosen location and batch, and stock figures, plus commands to edit the
 * location or pick an attribute option.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels.Interfaces
{
    public interface IRawMaterialItemViewModel
    {
        string ProductSku { get; }

        string ProductName { get; }

        decimal Quantity { get; set; }

        string Uom { get; set; }

        string ImageUrl { get; }

        bool CanEditRawMaterial { get; }
        
        WpProduct Product { get; }

        ObservableCollection<string> UomCodeList { get; }

        bool IsUomVisible { get; }

        ObservableCollection<UomConversionItem> UomConversionItems { get; }

        Command EditLocationCommand { get; }

        Command SelectAttributeOptionPopupCommand { get; }

        /// <summary>
        /// Location and LocationBatch hold the chosen IRawMaterialMeta objects, while LocationId
        /// and BatchId hold integer ids alongside them; all four are settable.
        /// </summary>
        IRawMaterialMeta Location { get; set; }

        IRawMaterialMeta LocationBatch { get; set; }

        string MetaText { get; }

        int BatchId { get; set; }

        int LocationId { get; set; }

        decimal AvailableStock { get; set; }

        bool IsError { get; }

        /// <summary>
        /// Read-only, unlike Quantity and FinishGoodQuantity, which have setters.
        /// </summary>
        decimal BillOfMaterialQuantity { get; }

        /// <summary>
        /// This is utilized within the Finish Good popup.
        /// </summary>
        decimal FinishGoodQuantity { get; set; }

        string RequiredQuantityTextPerOneFinishGood { get; }

        bool SaveMeta();

        bool UpdateUi();
    }
}
