/*
 * Declares what a page hosting finish-good editing offers its item view models. This covers popup
 * control, raw material selection, loading and saving the cart in the local database, and showing
 * location and batch lists on the current page. It extends IBaseViewModel, so every implementer
 * also provides exception handling and foreground running.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.Services.Validators;
using Humanizer;
using MvvmCross;
using MvvmCross.Commands;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels.Interfaces
{
    public interface IFinishGoodContainer : IBaseViewModel
  {
    bool CanEditFinishGood { get; }

    IFinishGoodItemViewModel SelectedFinishGoodItem { get; }

    bool ClosePopup();

    /// <summary>
    /// Opens the popup for the given item at the given tab index; the task yields a bool.
    /// </summary>
    Task<bool> ShowFinishGoodPopupAsync(IFinishGoodItemViewModel edited, int finishGoodTabIndex);

    Task<RawMaterialItemViewModel> SelectRawMaterialAsync(IFinishGoodItemViewModel caller);

    void UpdateUIBasedOnPropertiesChanged();

    Cart GetCartFromLocalDataBase();

    /// <summary>
    /// Stores the updated Cart, which GetCartFromLocalDataBase reads back.
    /// </summary>
    bool SaveCartToLocalDataBase(Cart updated);

    bool DisplayRawMaterialListInCurrentPage(ObservableCollection<LocationBatchItemViewModel> rawMaterialLocationList);

    bool DisplayBatchListInCurrentPage(ObservableCollection<LocationBatchItemViewModel> rawMaterialBatchList);

    /// <summary>
    /// Takes the chosen location and batch as IRawMaterialMeta values.
    /// </summary>
    bool SaveRawMaterialLocationAndBatchOnCurrentPage(IRawMaterialMeta selectedRawMaterialLocation, IRawMaterialMeta selectedRawMaterialBatch);

    /// <summary>
    /// shouldPromptSuccessful decides whether a success prompt is shown for the order result.
    /// </summary>
    Task<bool> HandleTransactionResultAsync(TransactionResult<WpOrder> result, bool shouldPromptSuccessful);
  }
}
