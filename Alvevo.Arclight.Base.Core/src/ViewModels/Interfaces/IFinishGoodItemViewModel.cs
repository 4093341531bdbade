/*
 * Declares two contracts. The first is a base for view models that handle exceptions and run
 * actions in the foreground. The second holds the state and commands of one finish-good item being
 * edited. That item contract pairs bindable lists, such as raw materials, their locations and
 * batches, and filtered views of these, with commands and methods for the raw material popup,
 * attachments and photos. The source location and batch lists have setters, while their filtered
 * counterparts are read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels.Interfaces
{
    public interface IBaseViewModel
    {
        /// <summary>
        /// shouldPromptWhenNoInternet defaults to false here and in the synchronous form, so a
        /// caller must opt in to the prompt.
        /// </summary>
        Task<bool> HandleExceptionAsync(Exception ex, bool shouldPromptWhenNoInternet = false);

        bool HandleException(Exception ex, bool shouldPromptWhenNoInternet = false);

        /// <summary>
        /// Takes the same no-internet flag as the two exception handlers.
        /// </summary>
        void RunInForeground(Action action, bool shouldPromptWhenNoInternet = false);
    }

    public interface IFinishGoodItemViewModel
    {
        ObservableCollection<MediaAttachmentItemViewModel> MediaAttachmentItems { get; }

        bool IsAttachmentsVisible { get; }

        bool IsError { get; }

        string Remarks { get; set; }

        bool CanEditFinishGood { get; }

        bool IsAddRawMaterialVisible { get; }

        bool IsAttachmentSupported { get; }

        bool IsConfirmButtonEnabled { get; }

        bool IsRemarkInputVisible { get; }

        bool IsReadOnly { get; }

        string ProductSku { get; }

        string Uom { get; }

        string ProductName { get; }

        string ProductImageUrl { get; }

        int? LineItemId { get; }

        decimal Quantity { get; set; }

        bool IsEditingLocation { get; }

        bool IsEditingBatch { get; }

        /// <summary>
        /// Settable, unlike most members here, so a caller can switch which kind of raw material
        /// popup is used.
        /// </summary>
        PopupType RawMaterialPopupType { get; set; }

        Command ClosePopupCommand { get; }

        int TabHeaderSelectedIndex { get; set; }

        bool IsPopupTabHeaderVisible { get; }

        bool IsOverviewOrAttachmentTabVisible { get; }

        bool IsOverviewTabVisible { get; }
        
        bool IsAttachmentTabVisibe { get; }

        ObservableCollection<RawMaterialItemViewModel> RawMaterialItems { get; }

        /// <summary>
        /// Replacing this list through its setter does not replace FilteredRawMaterialLocationList,
        /// which has only a getter.
        /// </summary>
        ObservableCollection<LocationBatchItemViewModel> RawMaterialLocationList { get; set; }

        ObservableCollection<LocationBatchItemViewModel> FilteredRawMaterialLocationList { get; }

        ObservableCollection<LocationBatchItemViewModel> RawMaterialBatchList { get; set; }

        ObservableCollection<LocationBatchItemViewModel> FilteredRawMaterialBatchList { get; }

        ObservableCollection<string> LocationTabHeaders { get; }

        Command CloseEditLocationCommand { get; }

        int SelectedRawMaterialPopupTabHeaderIndex { get; set; }

        Command ReloadCommand { get; }

        Command ClearRawMaterialPopupSearchCommand { get; }

        Command AutoFillRawMaterialsQuantityCommand { get; }

        string RawMaterialMetaSearchText { get; set; }

        bool IsRefreshing { get; }

        /// <summary>
        /// Typed as the interface, while RawMaterialItems holds the concrete
        /// RawMaterialItemViewModel.
        /// </summary>
        IRawMaterialItemViewModel EditedRawMaterial { get; }

        bool IsRawMaterialPopupVisible { get; }

        bool IsConfirmRawMaterialButtonVisible { get; }

        ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns { get; }

        bool IsSelectingAttachmentSourcePopupVisible { get; }

        bool IsEmptyRawMaterials { get; }

        bool IsRawMaterialError { get; }

        string SaveButtonText { get; }

        bool IsGuidedStockItemAssembly { get; }

        bool IsAddRawMaterialButtonVisible { get; }

        string FinishGoodErrorMessage { get; }

        bool IsDeleteRawMaterialButtonVisible { get; }

        /// <summary>
        /// Holds error text keyed by Guid.
        /// </summary>
        Dictionary<Guid, string> RawMaterialErrors { get; }

        bool IsAutoFillRawMaterialsButtonVisible { get; }

        bool UpdateUi();

        Task<bool> AddRawMaterialViaProductSelectionAsync();

        bool ClosePopupAndRevertChanges();

        Task<bool> ConfirmRawMaterialsAsync();

        /// <summary>
        /// Takes the updated raw material as the interface type and returns a bool.
        /// </summary>
        bool EditLocationOfRawMaterial(IRawMaterialItemViewModel updated);

        void CloseRawMaterialMetaPopup();

        Task<bool> UpdateRawMaterialsViaBillOfMaterialsAsync();

        bool ShowFilePicker(CheckoutAddonFileItemViewModel sender);

        bool TakePhoto();

        bool PickPhoto();

        bool PickFiles();

        void ShowDefaultRawMaterialPopup(bool isSavingCurrentQuantity);

        /// <summary>
        /// Takes the concrete RawMaterialItemViewModel rather than IRawMaterialItemViewModel.
        /// </summary>
        Task<bool> DeleteRawMaterialAsync(RawMaterialItemViewModel rawMaterialItemViewModel);
    }
}
