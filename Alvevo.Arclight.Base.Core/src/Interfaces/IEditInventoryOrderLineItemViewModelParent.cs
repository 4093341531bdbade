/*
 * Contract a parent view model implements to drive editing of one inventory order line: stepping
 * quantity, confirming or dismissing the popup, adding and selecting batches, and choosing SKU,
 * batch or product variation options. It also exposes read-only state such as selected and total
 * quantities and flags for guided mode, batch mode and whether quantity may change.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Alvevo.Arclight.Base.Core.Interfaces {
    public interface IEditInventoryOrderLineItemViewModelParent {
        ICommand DecreaseQuantityCommand { get; }

        decimal SelectedItemQuantity { get; }

        ICommand IncreaseQuantityCommand { get; }

        ICommand DismissPopupCommand { get; }

        ICommand ConfirmInventoryOrderLineItemCommand { get; }

        /// <summary>
        /// Settable, unlike the command members, so a bound view can write the batch and its
        /// quantity.
        /// </summary>
        string AddedBatch { get; set; }

        decimal AddedBatchQuantity { get; set; }

        ICommand AddBatchCommand { get; }

        bool IsGuidedModeProduct { get; }

        decimal TotalItemsCount { get; }

        ObservableCollection<BatchItem> SelectedBatchItems { get; set; }

        ICommand CancelBatchSelectionCommand { get; }

        ICommand ConfimBatchSelectionCommand { get; }

        EditInventoryLineItemMode EditInventoryLineItemMode { get; set; }

        ICommand SelectSkuOptionCommand { get; }

        ICommand SelectBatchOptionCommand { get; }

        ICommand DeleteScannedBatchNumberCommand { get; }

        decimal OriginalGuidedModeProductQuantity { get; }

        bool CanModifyQuantity { get; }

        ICommand SelectProductVariationCommand { get; }

        ObservableCollection<FilterOptionItemViewModel> SelectedProductVariations { get; set; }

        bool IsBatchModeEnabled { get; }
    }
}
