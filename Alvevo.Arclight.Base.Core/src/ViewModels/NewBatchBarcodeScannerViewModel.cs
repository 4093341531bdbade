/*
 * A view model that scans batch barcodes for one product and returns the scanned batch numbers
 * with their counts as its navigation result. In ScanOnce mode the first decoded barcode closes
 * the screen right away with a single BatchItem whose Count is left unset. In other modes each
 * scan, or a manual entry through AddToScannedBarcodesCommand, is merged into
 * ScannedBarcodesItems: the current Quantity is added to a batch with the same number, or a new
 * batch is created. A popup edits one batch's count through TemporaryQuantity and writes it back
 * only on confirm. Confirm refuses to close a guided-mode product whose summed counts exceed the
 * original guided quantity, and Cancel and back ask before discarding scanned items.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Enums;
using ZXing.Mobile;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class NewBatchBarcodeScannerViewModel : BaseViewModel<NewBarcodeScannerParameter, System.Collections.Generic.IList<BatchItem>>
    {
        #region Fields

        private readonly IBarcodeScannerService _barcodeScanner;
        /// <summary>
        /// Starts as an empty collection, so HasScannedBarcodeItems and the sums work before any
        /// scan.
        /// </summary>
        private ObservableCollection<BatchItem> _scannedBarcodeItems = new ObservableCollection<BatchItem>();
        /// <summary>
        /// Holds the count being edited in the popup; it is copied into SelectedBatch only by
        /// ConfirmQuantityChanges, so cancelling leaves the batch unchanged.
        /// </summary>
        private decimal _temporaryQuantity;
        private string _scannedBarcode;
        private decimal _quantity;
        private BatchItem _selectedBatch;

        #endregion

        #region Constructor

        public NewBatchBarcodeScannerViewModel(IBarcodeScannerService barcodeScanner)
        {
            _barcodeScanner = barcodeScanner;
        }

        #endregion

        #region Properties

        public override string Title => AppResource.BarcodeScanner;

        /// <summary>
        /// InitialParameter must be set before any of these getters run; Product itself may be
        /// null, which the null-conditional getters below pass on as null.
        /// </summary>
        public BatchesSerialNumberProductItemViewModel Product => InitialParameter.Product;

        public string ProductSku => Product?.ProductSku;

        public string ProductName => Product?.ProductName;

        public string ProductImageUrl => Product?.ImageUrl;

        public bool? ProductHasImage => Product?.HasImage;

        public decimal TemporaryQuantity
        {
            get => _temporaryQuantity;
            set
            {
                if (decimal.Equals(_temporaryQuantity, value))
                    return;

                _temporaryQuantity = value;
                // Each command property returns a new Command on every read, so raising change for
                // it makes bindings fetch a fresh instance.
                RaisePropertyChanged(() => ConfirmQuantityChangesCommand);
                RaisePropertyChanged(() => IncreaseQuantityCommand);
                RaisePropertyChanged(() => DecreaseQuantityCommand);
                RaisePropertyChanged(() => TemporaryQuantity);
            }
        }

        public string ScannedBarcode
        {
            get => _scannedBarcode;
            set
            {
                if (string.Equals(_scannedBarcode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _scannedBarcode = value;
                RaisePropertyChanged(() => AddToScannedBarcodesCommand);
                RaisePropertyChanged(() => ScannedBarcode);
            }
        }

        public ObservableCollection<BatchItem> ScannedBarcodesItems
        {
            get => _scannedBarcodeItems;
            set
            {
                // ObservableCollection keeps reference equality, so assigning the same instance
                // again raises nothing.
                if (Equals(ScannedBarcodesItems, value))
                {
                    return;
                }

                _scannedBarcodeItems = value;
                RaisePropertyChanged(() => HasScannedBarcodeItems);
                RaisePropertyChanged(() => GuidedModeBatchesItemsCount);
                RaisePropertyChanged(() => TotalScannedBarcodesItemsCount);
                RaisePropertyChanged(() => AddToScannedBarcodesCommand);
                RaisePropertyChanged(() => DeleteScannedBatchCommand);
                RaisePropertyChanged(() => ScannedBarcodesItems);
            }
        }

        public bool HasScannedBarcodeItems => ScannedBarcodesItems.Any();

        public string DisplayedVariation => InitialParameter.Product?.SelectedAttributeOption;

        public decimal Quantity
        {
            get => _quantity;
            set
            {
                if (decimal.Equals(_quantity, value))
                    return;

                _quantity = value;
                RaisePropertyChanged(() => AddToScannedBarcodesCommand);
                RaisePropertyChanged(() => Quantity);
            }
        }

        /// <summary>
        /// Sums every batch regardless of mode, for example counts 2 and 3.5 give 5.5.
        /// </summary>
        public decimal GuidedModeBatchesItemsCount => ScannedBarcodesItems.Sum(item => item.Count);

        public decimal? TotalScannedBarcodesItemsCount
        {
            get
            {
                // A null or false IsGuidedModeProduct gives the scanned sum; only true returns the
                // product's original guided quantity instead of the scanned total.
                if (IsGuidedModeProduct != true)
                {
                    return ScannedBarcodesItems.Sum(item => item.Count);
                }

                return Product?.OriginalGuidedStockOperationQuantity;
            }
        }
        public bool? IsGuidedModeProduct => Product?.IsGuidedStockOperationItem;

        public decimal? OriginalGuidedModeItemsCount => Product?.OriginalGuidedStockOperationQuantity;

        public BatchItem SelectedBatch
        {
            get => _selectedBatch;
            set
            {
                if (Equals(_selectedBatch, value))
                {
                    return;
                }

                _selectedBatch = value;
                RaisePropertyChanged(() => ConfirmQuantityChangesCommand);
                RaisePropertyChanged(() => SelectedBatch);
            }
        }

        public MobileBarcodeScanningOptions ScanningOptions => ZxingBarcodeScannerService.GetScanningOptions();

        public MobileBarcodeScanningOptions AdjustableScanningOptions => _barcodeScanner.GetAdjustableScanningOptions();
        #endregion

        #region Back handling method
        public override bool OnBack()
        {
            // Back goes through Cancel, so it gets the same discard prompt.
            Cancel();
            return true;
        }
        #endregion

        #region Commands

        public ICommand ConfirmQuantityChangesCommand => new Command(ConfirmQuantityChanges);

        public ICommand CancelQuantityChangeCommand => new Command(CancelQuantityChange);

        public ICommand OnBarcodeScannedCommand => new Command<ZXing.Result>(async (result) => await OnBarcodeScannedAsync(result));

        public ICommand AddToScannedBarcodesCommand => new Command(AddToScannedBarcodes);

        public ICommand CancelCommand => new Command(Cancel);

        public ICommand ConfirmCommand => new Command(Confirm);

        public ICommand ShowBatchQuantityPopupCommand => new Command<BatchItem>(batch => ShowBatchQuantityPopup(batch));

        public ICommand IncreaseQuantityCommand => new Command(IncreaseQuantity);

        public ICommand DecreaseQuantityCommand => new Command(DecreaseQuantity);

        public ICommand DeleteScannedBatchCommand => new Command<BatchItem>(batch => DeleteScannedBatch(batch));
        #endregion

        #region Helper methods
        private void ConfirmQuantityChanges()
        {
            // Relies on ShowBatchQuantityPopup having set SelectedBatch; the sum is raised again
            // because a batch count changed in place.
            SelectedBatch.Count = TemporaryQuantity;
            HidePopup();
            RaisePropertyChanged(() => GuidedModeBatchesItemsCount);
        }

        private void CancelQuantityChange()
        {
            HidePopup();
        }

        private void HidePopup()
        {
            IsPopupVisible = false;
        }

        private async Task OnBarcodeScannedAsync(ZXing.Result result)
        {
            // A null result or a result without text is ignored.
            if (result?.Text == null)
            {
                return;
            }

            ScannedBarcode = result.Text;

            if (InitialParameter.ScanningMode == ScanningMode.ScanOnce)
            {
                var barcodes = new ObservableCollection<BatchItem> { new BatchItem { BatchNumber = ScannedBarcode } };
                await Navigation.Close(this, barcodes);
                return;
            }

            // Adding changes bound state, so it runs through RunInForeground rather than directly
            // on the scan callback.
            RunInForeground(() => AddToScannedBarcodes());
        }

        private void AddToScannedBarcodes()
        {
            // Needs a non-zero Quantity and a non-blank barcode; otherwise nothing is added and
            // ScannedBarcode keeps the scanned text.
            if (Quantity != decimal.Zero && !string.IsNullOrWhiteSpace(ScannedBarcode))
            {
                // Matches by ordinal string equality on BatchNumber; with "A1" at count 2 and
                // Quantity 3, the existing batch becomes 5 and no new item is added.
                var barcodeAlreadyExist = ScannedBarcodesItems.FirstOrDefault(barcode => barcode.BatchNumber == ScannedBarcode);

                if (barcodeAlreadyExist != null)
                {
                    barcodeAlreadyExist.Count += Quantity;
                }
                else
                {
                    var barcodeToAdd = new BatchItem { BatchNumber = ScannedBarcode, Count = Quantity };
                    ScannedBarcodesItems.Add(barcodeToAdd);
                }
                // Clearing Quantity means the next scan is only added once a new quantity is
                // entered.
                Quantity = decimal.Zero;
                ScannedBarcode = string.Empty;

                // These values are computed from the collection, so adding to it or changing a
                // Count does not notify them by itself.
                RaisePropertyChanged(() => HasScannedBarcodeItems);
                RaisePropertyChanged(() => TotalScannedBarcodesItemsCount);
                RaisePropertyChanged(() => GuidedModeBatchesItemsCount);
            }
        }

        private void Cancel()
        {
            RunInBackground(async () =>
            {
                // Asks only when something was scanned; declining leaves the screen open.
                if (HasScannedBarcodeItems)
                {
                    if (!await Dialog.ConfirmAsync(AppResource.DiscardChangesQuestion, AppResource.DiscardChanges, AppResource.Confirm))
                    {
                        return;
                    }
                }
                // Closes without a result.
                await Navigation.Close(this);
            });
        }
        private void Confirm()
        {
            RunInBackground(async () =>
            {
                // If OriginalGuidedModeItemsCount is null the lifted comparison is false and the
                // screen closes; with an original 10 and scanned 12 the alert shows and the screen
                // stays open.
                if (IsGuidedModeProduct == true && GuidedModeBatchesItemsCount > OriginalGuidedModeItemsCount)
                {
                    await Dialog.AlertAsync(AppResource.QuantityExceededMessage, AppResource.QuantityExceeded, AppResource.Close);
                    return;
                }
                // Returns the live collection instance as the result.
                await Navigation.Close(this, ScannedBarcodesItems);
            });
        }

        private void ShowBatchQuantityPopup(BatchItem batch)
        {
            // The popup is shown, then the batch is selected, then its current count is copied
            // into TemporaryQuantity for editing.
            IsPopupVisible = true;
            SelectedBatch = batch;
            TemporaryQuantity = batch.Count;
        }

        private void IncreaseQuantity()
        {
            TemporaryQuantity++;
        }

        private void DecreaseQuantity()
        {
            // Decrements only while the value is above zero.
            if (TemporaryQuantity > decimal.Zero)
            {
                TemporaryQuantity--;
            }
        }

        private void DeleteScannedBatch(BatchItem batch)
        {
            // Removing a batch not in the collection changes nothing.
            ScannedBarcodesItems.Remove(batch);
            RaisePropertyChanged(() => TotalScannedBarcodesItemsCount);
        }

        #endregion
    }
}
