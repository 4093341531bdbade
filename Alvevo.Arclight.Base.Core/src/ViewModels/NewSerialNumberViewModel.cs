/*
 * Lets the user build and edit a list of serial number strings for one product, then close with
 * that list and a remarks text. Initialize copies the parameter's serial numbers, remark, remarks
 * visibility and scan permission into properties. The scan command opens a continuous barcode
 * scanner and merges the codes it returns into Items. Items is the state shared by the count, the
 * confirm check and the cancel prompt. Confirm refuses to close a guided-mode product whose count
 * exceeds its original quantity, and cancel or back asks before discarding when there are items
 * and scanning is allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.Enums;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class NewSerialNumberViewModel :
        BaseViewModel<NewSerialNumberParameter, NewSerialNumberResult>
    {
        #region Private Methods

        private void ToggleProductRemarks()
        {
            IsProductRemarksVisible = !IsProductRemarksVisible;
        }

        private void ScanBarcode()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // The scanner is opened in continuous mode with manual entry shown, and its
                    // result is awaited as a list of strings.
                    var scannedResult = await Navigation.Navigate<NewSerialNumberBarcodeScannerViewModel, NewBarcodeScannerParameter, IList<string>>
                        (new NewBarcodeScannerParameter
                        {
                            ScanningMode = ScanningMode.ScanContinuously,
                            Product = InitialParameter.Product,
                            IsShowingManuallyAddingControls = true
                        });

                    // A null result leaves Items and the count notification untouched.
                    if (scannedResult != null)
                    {
                        MergeScannedBarcodesWithExistedSerialNumbers(scannedResult);
                    }
                });
            });
        }

        private void MergeScannedBarcodesWithExistedSerialNumbers(IList<string> scannedBarcodes)
        {
            var newItems = new ObservableCollection<string>();
            // Each scanned code is kept only if Items holds no equal string, but codes repeated
            // within scannedBarcodes are not compared with each other, so scanning [A, B, B]
            // against Items [A] adds B twice.
            scannedBarcodes.ForEach(scanned =>
            {
                if (Items.FirstOrDefault(i => i == scanned) == null)
                {
                    newItems.Add(scanned);
                }
            });

            if (newItems.Any())
            {
                Items.AddRange(newItems);
            }

            // TotalItemsCount is derived from Items.Count and the Items setter is not called here,
            // so the count must be re-announced by hand; this also runs when nothing was added.
            RaisePropertyChanged(() => TotalItemsCount);
        }

        private void ConfirmSerialNumberSelection()
        {
            RunInBackground(async () =>
            {
                // For example, with an original guided quantity of 5, six items show the alert and
                // keep the screen open, while five items close it.
                if (IsGuidedModeProduct && TotalItemsCount > OriginalGuidedModeProductQuantity)
                {
                    await Dialog.AlertAsync(AppResource.QuantityExceededMessage, AppResource.QuantityExceeded, AppResource.Close);
                }
                else
                {
                    // The result holds the Items collection instance itself, including any edits
                    // made on this screen.
                    var result = new NewSerialNumberResult
                    {
                        SerialNumberItems = Items,
                        Remarks = ProductRemarks
                    };
                    await Navigation.Close(this, result);
                }
            });
        }

        private void CancelSerialNumberSelection()
        {
            RunInBackground(async () =>
            {
                // The discard prompt appears only when there are items and scanning is allowed;
                // otherwise the screen closes at once.
                if (Items.Any() && CanScanBarcode)
                {
                    var closeMessage = await Dialog.ConfirmAsync(AppResource.DiscardChangesQuestion, AppResource.DiscardChanges, AppResource.Confirm);
                    if (!closeMessage)
                        return;
                }
                // Closing here passes no result object, unlike the confirm path.
                await Navigation.Close(this);
            });
        }

        private void DeleteScannedSerialNumber(string item)
        {
            // Remove drops the first equal string only and does nothing if the string is absent;
            // the count is then re-announced because it is derived.
            Items.Remove(item);
            RaisePropertyChanged(() => TotalItemsCount);
        }

        #endregion

        #region Properties

        public override string Title => InitialParameter.Product.ProductName;
        public string ProductSku => InitialParameter.Product.ProductSku;
        public string ProductName => InitialParameter.Product.ProductName;
        public decimal ProductQuantity => InitialParameter.Product.Quantity;
        public string ProductUom => InitialParameter.Product.SelectedAttributeOption;

        private string _tempSelectedProductVariation;
        public string TempSelectedProductVariation
        {
            get => _tempSelectedProductVariation;
            set
            {
                if (string.Equals(_tempSelectedProductVariation, value, StringComparison.Ordinal)) return;
                _tempSelectedProductVariation = value;
                RaisePropertyChanged(() => TempSelectedProductVariation);
            }
        }

        private string _productRemarks;
        public string ProductRemarks
        {
            get => _productRemarks;
            set
            {
                if (string.Equals(_productRemarks, value, StringComparison.Ordinal)) return;
                _productRemarks = value;
                RaisePropertyChanged(() => ProductRemarks);
            }
        }

        public bool ProductHasImage => InitialParameter.Product.HasImage;
        public string ProductImageUrl => InitialParameter.Product.ImageUrl;

        private bool _isProductRemarksVisible;
        public bool IsProductRemarksVisible
        {
            get => _isProductRemarksVisible;
            set
            {
                if (_isProductRemarksVisible == value) return;
                _isProductRemarksVisible = value;
                // The command property builds a new Command on every read, so it is re-announced
                // together with the visibility flag.
                RaisePropertyChanged(() => ToggleProductRemarksCommand);
                RaisePropertyChanged(() => IsProductRemarksVisible);
            }
        }

        private ObservableCollection<string> _items = new ObservableCollection<string>();
        public ObservableCollection<string> Items
        {
            get => _items;
            set
            {
                // Equals compares the collection references, so assigning a new collection with
                // the same contents still raises the notifications.
                if (Equals(Items, value)) return;
                _items = value;
                RaisePropertyChanged(() => TotalItemsCount);
                RaisePropertyChanged(() => DeleteScannedSerialNumberCommand);
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// The count is a decimal so it can be compared with OriginalGuidedModeProductQuantity in
        /// the confirm check.
        /// </summary>
        public decimal TotalItemsCount => Items.Count;

        private bool _isSelectedUom;
        public bool IsSelectedUom
        {
            get => _isSelectedUom;
            set
            {
                if (_isSelectedUom == value) return;
                _isSelectedUom = value;
                RaisePropertyChanged(() => IsSelectedUom);
            }
        }

        public bool IsGuidedModeProduct => InitialParameter.Product.IsGuidedStockOperationItem;
        public decimal OriginalGuidedModeProductQuantity => InitialParameter.Product.OriginalGuidedStockOperationQuantity;

        private string _addedSerialNumber;
        public string AddedSerialNumber
        {
            get => _addedSerialNumber;
            set
            {
                if (string.Equals(_addedSerialNumber, value, StringComparison.Ordinal)) return;
                _addedSerialNumber = value;
                RaisePropertyChanged(() => AddedSerialNumber);
            }
        }

        private decimal _addedSerialNumberQuantity;
        public decimal AddedSerialNumberQuantity
        {
            get => _addedSerialNumberQuantity;
            set
            {
                // Equals here compares the decimal values.
                if (Equals(_addedSerialNumberQuantity, value)) return;
                _addedSerialNumberQuantity = value;
                RaisePropertyChanged(() => AddedSerialNumberQuantity);
            }
        }

        public string Barcode => InitialParameter.Product.Barcode;
        public bool HasBarcode => !string.IsNullOrEmpty(Barcode);
        public string VariationShelf => InitialParameter.Product.VariationShelf;
        public bool HasVariationShelf => !(string.IsNullOrEmpty(VariationShelf));

        private bool _canScanBarcode;
        public bool CanScanBarcode
        {
            get => _canScanBarcode;
            set
            {
                if (_canScanBarcode == value) return;
                _canScanBarcode = value;
                RaisePropertyChanged(() => CanScanBarcode);
            }
        }

        #endregion

        #region Command

        /// <summary>
        /// Bound views pass the serial number string to delete as the command parameter.
        /// </summary>
        public ICommand DeleteScannedSerialNumberCommand => new Command<string>(item =>
        {
            DeleteScannedSerialNumber(item);
        });

        #endregion

        #region Class Methods

        /// <summary>
        /// The cancel flow is started but not awaited, so the screen closes later, and only if that
        /// flow decides to close it.
        /// </summary>
        public override bool OnBack()
        {
            CancelSerialNumberSelection();
            return true;
        }

        #endregion

        #region Base View Model Members

        /// <summary>
        /// Initialization completes synchronously; assigning Items through its setter raises the
        /// derived count notification.
        /// </summary>
        public override Task Initialize()
        {
            ProductRemarks = InitialParameter.Product.Remark;
            Items = InitialParameter.SerialNumbers.ToObservableCollection();
            IsProductRemarksVisible = InitialParameter.Product.IsRemarksVisible;
            CanScanBarcode = InitialParameter.CanPerformBarcodeScan;
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Each of these getters creates a new Command instance on every read.
        /// </summary>
        public ICommand ToggleProductRemarksCommand => new Command(ToggleProductRemarks);
        public ICommand ScanBarcodeCommand => new Command(ScanBarcode);
        public ICommand ConfimSerialNumberSelectionCommand => new Command(ConfirmSerialNumberSelection);
        public ICommand CancelSerialNumberSelectionCommand => new Command(CancelSerialNumberSelection);
    }
}
