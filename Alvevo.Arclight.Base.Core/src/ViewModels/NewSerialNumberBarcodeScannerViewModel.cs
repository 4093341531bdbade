/*
 * Collects serial-number barcodes for one product. It either returns the first scan immediately or
 * builds a list with no duplicates that the user confirms. Camera results arrive through
 * OnBarcodeScannedCommand. In ScanOnce mode the screen closes with a one-item list. In other modes
 * the text goes into ScannedBarcode and AddToScannedBarcodes appends it. Manual entry uses the
 * same ScannedBarcode property and AddToScannedBarcodesCommand. Confirm returns the list, but a
 * guided stock operation item is rejected if more serials were scanned than its original guided
 * quantity. Cancel and back navigation ask before discarding a non-empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class NewSerialNumberBarcodeScannerViewModel : BaseViewModel<NewBarcodeScannerParameter, IList<string>>
    {
        #region Private Fields

        private readonly IBarcodeScannerService _barcodeScanner;
        private decimal _temporaryQuantity;
        private string _scannedBarcode;
        private decimal _quantity;
        /// <summary>
        /// Starts as an empty collection, so HasScannedBarcodeItems and the counts work before any
        /// scan.
        /// </summary>
        private ObservableCollection<string> _scannedBarcodesItems = new ObservableCollection<string>();

        #endregion Private Fields

        #region Public Properties

        public NewSerialNumberBarcodeScannerViewModel(IBarcodeScannerService barcodeScanner)
        {
            _barcodeScanner = barcodeScanner;
        }

        public override string Title => AppResource.BarcodeScanner;

        /// <summary>
        /// Reads from InitialParameter, so it is only valid once the parameter is set. The derived
        /// properties use ?. to cope with a null Product.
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
                if (Equals(_temporaryQuantity, value))
                    return;

                _temporaryQuantity = value;
                RaisePropertyChanged(() => TemporaryQuantity);
            }
        }

        public string ScannedBarcode
        {
            get => _scannedBarcode;
            set
            {
                if (string.Equals(_scannedBarcode, value))
                    return;

                _scannedBarcode = value;
                RaisePropertyChanged(() => AddToScannedBarcodesCommand);
                RaisePropertyChanged(() => ScannedBarcode);
            }
        }

        public ObservableCollection<string> ScannedBarcodesItems
        {
            get => _scannedBarcodesItems;
            set
            {
                if (Equals(ScannedBarcodesItems, value))
                    return;

                _scannedBarcodesItems = value;
                // Replacing the whole collection notifies every dependent property. Adding items
                // through AddToScannedBarcodes raises these notifications by hand, because
                // changing the ObservableCollection only notifies its own bound list.
                RaisePropertyChanged(() => HasScannedBarcodeItems);
                RaisePropertyChanged(() => GuidedModeSerialNumberItemsCount);
                RaisePropertyChanged(() => TotalScannedBarcodesItemsCount);
                RaisePropertyChanged(() => AddToScannedBarcodesCommand);
                RaisePropertyChanged(() => DeleteScannedSerialNumberCommand);
                RaisePropertyChanged(() => ScannedBarcodesItems);
            }
        }

        /// <summary>
        /// True only when the collection is neither null nor empty.
        /// </summary>
        public bool HasScannedBarcodeItems => !ScannedBarcodesItems.IsNullOrEmpty();

        public string DisplayedVariation => InitialParameter.Product?.SelectedAttributeOption;

        public decimal Quantity
        {
            get => _quantity;
            set
            {
                if (Equals(_quantity, value))
                    return;

                _quantity = value;
                RaisePropertyChanged(() => Quantity);
            }
        }

        /// <summary>
        /// Gets the count of current scanned items in the guided product mode.
        /// </summary>
        public decimal GuidedModeSerialNumberItemsCount => ScannedBarcodesItems.Count;

        /// <summary>
        /// Gets the total count of current scanned items.
        /// </summary>
        public decimal? TotalScannedBarcodesItemsCount =>
            IsGuidedModeProduct != true ? ScannedBarcodesItems.Count : Product?.OriginalGuidedStockOperationQuantity;

        /// <summary>
        /// Gets a value indicating whether the product is in a guided mode.
        /// </summary>
        public bool? IsGuidedModeProduct => Product?.IsGuidedStockOperationItem;

        /// <summary>
        /// Gets the original guided mode items count.
        /// </summary>
        public decimal? OriginalGuidedModeItemsCount => Product?.OriginalGuidedStockOperationQuantity;

        public MobileBarcodeScanningOptions ScanningOptions =>
            ZxingBarcodeScannerService.GetScanningOptions();

        public MobileBarcodeScanningOptions AdjustableScanningOptions =>
            _barcodeScanner.GetAdjustableScanningOptions();


        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Back navigation goes through Cancel, so a non-empty list triggers the discard prompt.
        /// </summary>
        public override bool OnBack()
        {
            Cancel();

            return true;
        }

        #endregion Public Methods

        #region Public Commands

        /// <summary>
        /// Receives the ZXing scan result from the scanner view.
        /// </summary>
        public ICommand OnBarcodeScannedCommand => new Command<Result>(async result => await OnBarcodeScannedAsync(result));

        public ICommand AddToScannedBarcodesCommand => new Command(AddToScannedBarcodes);

        public ICommand CancelCommand => new Command(Cancel);

        public ICommand ConfirmCommand => new Command(Confirm);

        public ICommand DeleteScannedSerialNumberCommand => new Command<string>(item => DeleteScannedSerialNumber(item));

        #endregion Public Commands

        #region Internal Methods

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }

        #endregion Internal Methods

        #region Private Methods

        private async Task OnBarcodeScannedAsync(Result result)
        {
            // A null result, or a result with empty text, is ignored.
            if (string.IsNullOrEmpty(result?.Text))
                return;

            ScannedBarcode = result.Text;

            if (InitialParameter.ScanningMode == ScanningMode.ScanOnce)
            {
                // In ScanOnce mode the screen closes right away, returning just this barcode in a
                // one-item list.
                var scannedItems = new ObservableCollection<string>() { ScannedBarcode };

                await Navigation.Close(this, scannedItems);
            }
            else
            {
                // AddToScannedBarcodes changes the bound collection and raises notifications, so
                // it runs on the foreground.
                RunInForeground(() =>
                {
                    AddToScannedBarcodes();
                });

            }
        }

        private void AddToScannedBarcodes()
        {
            // Input that is empty or only whitespace is ignored.
            if (string.IsNullOrWhiteSpace(ScannedBarcode))
                return;

            // Duplicates are kept once. Scanning "A", "B", "A" leaves [A, B].
            if (ScannedBarcodesItems.FirstOrDefault(s => s == ScannedBarcode) == null)
                ScannedBarcodesItems.Add(ScannedBarcode);

            // Clears the entry even when the barcode was a duplicate, so the input field is ready
            // for the next serial.
            ScannedBarcode = string.Empty;
            RaisePropertyChanged(() => HasScannedBarcodeItems);
            RaisePropertyChanged(() => TotalScannedBarcodesItemsCount);
            RaisePropertyChanged(() => GuidedModeSerialNumberItemsCount);
        }

        private void Cancel()
        {
            RunInBackground(async () =>
            {
                // The prompt appears only when something was scanned. If the user declines, the
                // screen stays open with its list.
                if (HasScannedBarcodeItems)
                {
                    if (await Dialog.ConfirmAsync(AppResource.DiscardChangesQuestion, AppResource.DiscardChanges, AppResource.Confirm) == false)
                        return;
                }

                await Navigation.Close(this);
            });
        }

        private void Confirm()
        {
            RunInBackground(async () =>
            {
                // Example: with an original guided quantity of 3, scanning 4 serials shows the
                // alert and keeps the screen open, while 3 serials close it. If the original
                // quantity is null, the lifted comparison is false and confirming proceeds.
                if ((IsGuidedModeProduct != null) && IsGuidedModeProduct.Value && (GuidedModeSerialNumberItemsCount > OriginalGuidedModeItemsCount))
                {
                    await Dialog.AlertAsync(
                        AppResource.QuantityExceededMessage,
                        AppResource.QuantityExceeded,
                        AppResource.Close);

                    return;
                }

                // Returns the collection that the screen itself holds, not a copy.
                await Navigation.Close(this, ScannedBarcodesItems);
            });
        }

        private void DeleteScannedSerialNumber(string serialNumber)
        {
            // Removing a serial that is not in the list changes nothing.
            ScannedBarcodesItems.Remove(serialNumber);
            RaisePropertyChanged(() => TotalScannedBarcodesItemsCount);
        }

        #endregion Private Methods
    }
}
