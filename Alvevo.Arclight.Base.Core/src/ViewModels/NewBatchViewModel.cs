/*
 * Lets the user edit the batch numbers and counts for one product before they are sent back to the
 * calling screen. Initialize copies the product's remark and batches into Items. The list then
 * changes through scanned results (ScanBarcode and MergeScannedBarcodesWithExistedBatches), manual
 * entries (AddBatch), per-batch quantity edits in a popup and deletions. Because Items.Sum is not
 * observed automatically, every path that changes counts raises TotalItemsCount itself.
 * ConfirmBatchSelection closes with the edited batches and remarks, and CancelBatchSelection
 * closes with no result after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Takes the product as its parameter and returns a NewBatchesResult only when the user
    /// confirms.
    /// </summary>
    public class NewBatchViewModel : BaseViewModel<NewBatchParameter, NewBatchesResult>
    {
        #region Fields

            private string _tempSelectedProductVariation;
            private string _productRemarks;
            private bool _isProductRemarksVisible;
            /// <summary>
            /// Working copy of the count being edited in the popup, so cancelling leaves the tapped
            /// item unchanged.
            /// </summary>
            private decimal _selectedBatchQuantity;
            private BatchItemViewModel _selectedBatchItem;
            /// <summary>
            /// Starts empty rather than null, so TotalItemsCount and the Any checks work before
            /// Initialize runs.
            /// </summary>
            private ObservableCollection<BatchItem> _items = new ObservableCollection<BatchItem>();
            private bool _isSelectedUom;
            private string _addedBatch;
            private decimal _addedBatchQuantity;

        #endregion

        #region Properties

            /// <summary>
            /// The product pass-through properties below read InitialParameter on every get, so
            /// they need the parameter to be set before the view binds.
            /// </summary>
            public override string Title => AppResource.Batch;

            public string ProductSku => InitialParameter.Product.ProductSku;

            public string ProductName => InitialParameter.Product.ProductName;

            public decimal ProductQuantity => InitialParameter.Product.Quantity;

            public string ProductUom => InitialParameter.Product.SelectedAttributeOption;

            public string TempSelectedProductVariation
            {
                get => _tempSelectedProductVariation;
                set
                {
                    if (String.Equals(_tempSelectedProductVariation, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _tempSelectedProductVariation = value;
                    RaisePropertyChanged(nameof(TempSelectedProductVariation));
                }
            }

            public string ProductRemarks
            {
                get => _productRemarks;
                set
                {
                    if (String.Equals(_productRemarks, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _productRemarks = value;
                    RaisePropertyChanged(nameof(ProductRemarks));
                }
            }

            public bool ProductHasImage => InitialParameter.Product.HasImage;

            public string ProductImageUrl => InitialParameter.Product.ImageUrl;

            public bool IsProductRemarksVisible
            {
                get => _isProductRemarksVisible;
                set
                {
                    if (_isProductRemarksVisible == value)
                    {
                        return;
                    }

                    _isProductRemarksVisible = value;
                    // Each command property returns a new Command on every get, so raising its
                    // name makes bindings fetch a fresh instance.
                    RaisePropertyChanged(nameof(ToggleProductRemarksCommand));
                    RaisePropertyChanged(nameof(IsProductRemarksVisible));
                }
            }

            public decimal SelectedBatchQuantity
            {
                get => _selectedBatchQuantity;
                set
                {
                    if (decimal.Equals(_selectedBatchQuantity, value))
                    {
                        return;
                    }

                    _selectedBatchQuantity = value;
                    // Notifies the popup's commands along with the value, so their bindings are
                    // read again after each step.
                    RaisePropertyChanged(nameof(ConfirmQuantityChangesCommand));
                    RaisePropertyChanged(nameof(DecreaseQuantityCommand));
                    RaisePropertyChanged(nameof(IncreaseQuantityCommand));
                    RaisePropertyChanged(nameof(SelectedBatchQuantity));
                }
            }

            public BatchItemViewModel SelectedBatchItem
            {
                get => _selectedBatchItem;
                set
                {
                    if (Equals(_selectedBatchItem, value))
                    {
                        return;
                    }

                    _selectedBatchItem = value;
                    RaisePropertyChanged(nameof(SelectBatchCommand));
                    RaisePropertyChanged(nameof(ConfirmQuantityChangesCommand));
                    RaisePropertyChanged(nameof(SelectedBatchItem));
                }
            }

            public ObservableCollection<BatchItem> Items
            {
                get => _items;
                set
                {
                    if (Equals(_items, value))
                    {
                        return;
                    }

                    // Replacing the whole collection also refreshes the total and the commands
                    // that act on the list.
                    _items = value;
                    RaisePropertyChanged(nameof(TotalItemsCount));
                    RaisePropertyChanged(nameof(AddBatchCommand));
                    RaisePropertyChanged(nameof(DeleteScannedBatchNumberCommand));
                    RaisePropertyChanged(nameof(Items));
                }
            }

            /// <summary>
            /// Recomputed on every read. Changing a BatchItem's Count does not notify it, so
            /// callers raise it after edits.
            /// </summary>
            public decimal TotalItemsCount => Items.Sum(item => item.Count);

            public bool IsSelectedUom
            {
                get => _isSelectedUom;
                set
                {
                    if (_isSelectedUom == value)
                    {
                        return;
                    }

                    _isSelectedUom = value;
                    RaisePropertyChanged(nameof(IsSelectedUom));
                }
            }

            public bool IsGuidedModeProduct => InitialParameter.Product.IsGuidedStockOperationItem;

            public decimal OriginalGuidedModeProductQuantity => InitialParameter.Product.OriginalGuidedStockOperationQuantity;

            public string AddedBatch
            {
                get => _addedBatch;
                set
                {
                    if (String.Equals(_addedBatch, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _addedBatch = value;
                    RaisePropertyChanged(nameof(AddBatchCommand));
                    RaisePropertyChanged(nameof(AddedBatch));
                }
            }

            public decimal AddedBatchQuantity
            {
                get => _addedBatchQuantity;
                set
                {
                    if (decimal.Equals(_addedBatchQuantity, value))
                    {
                        return;
                    }

                    _addedBatchQuantity = value;
                    RaisePropertyChanged(nameof(AddBatchCommand));
                    RaisePropertyChanged(nameof(AddedBatchQuantity));
                }
            }

            public string Barcode => InitialParameter.Product.Barcode;

            /// <summary>
            /// Both null and empty count as having no barcode; the same rule holds for the shelf
            /// below.
            /// </summary>
            public bool HasBarcode => !String.IsNullOrEmpty(Barcode);

            public string VariationShelf => InitialParameter.Product.VariationShelf;

            public bool HasVariationShelf => !String.IsNullOrEmpty(VariationShelf);

        #endregion

        #region Overriden methods

        /// <summary>
        /// Routes the back action through the same discard prompt as the cancel button. The prompt
        /// runs in the background, so the page closes only after the user answers.
        /// </summary>
        public override bool OnBack()
        {
            CancelBatchSelection();
            return true;
        }

        public override Task Initialize()
        {
            // Goes through the setters so the view is notified of the loaded values.
            ProductRemarks = InitialParameter.Product.Remark;
            // The remarks and batches are loaded from the incoming product. The batches are copied,
            // so Confirm sends back the edited copy and Cancel leaves the product's batches as they were.
            Items = InitialParameter.Product.Batches
                .Select(batch => new BatchItem { BatchNumber = batch.BatchNumber, Count = batch.Count })
                .ToObservableCollection();
            IsProductRemarksVisible = InitialParameter.Product.IsRemarksVisible;

            return Task.CompletedTask;
        }

        #endregion

        #region Commands

        public ICommand ToggleProductRemarksCommand => new Command(ToggleProductRemarks);

        public ICommand ScanBarcodeCommand => new Command(ScanBarcode);

        public ICommand ConfimBatchSelectionCommand => new Command(ConfirmBatchSelection);

        public ICommand CancelBatchSelectionCommand => new Command(CancelBatchSelection);

        public ICommand SelectBatchCommand => new Command<ItemTappedEventArgs>(batch => SelectBatch(batch));

        public ICommand ConfirmQuantityChangesCommand => new Command(ConfirmQuantityChanges);

        public ICommand CancelQuantityChangeCommand => new Command(CancelQuantityChange);

        public ICommand DecreaseQuantityCommand => new Command(DecreaseQuantity);

        public ICommand IncreaseQuantityCommand => new Command(IncreaseQuantity);

        public ICommand AddBatchCommand => new Command(AddBatch);

        public ICommand DeleteScannedBatchNumberCommand => new Command<BatchItem>(item => DeleteScannedBatchNumber(item));

        #endregion

        #region Methods

        private void ToggleProductRemarks()
        {
            IsProductRemarksVisible = !IsProductRemarksVisible;
        }

        private void ScanBarcode()
        {
            // Navigation runs off the calling thread, and EnsureSingleNavigationAsync wraps it so
            // that repeated taps do not open several scanner pages.
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    var scannedResult = await Navigation.Navigate<NewBatchBarcodeScannerViewModel, NewBarcodeScannerParameter, IList<BatchItem>>(
                        new NewBarcodeScannerParameter
                        {
                            ScanningMode = ScanningMode.ScanContinuously,
                            Product = InitialParameter.Product,
                            IsShowingManuallyAddingControls = true,
                            IsShowingScannerOverlay = true
                        });

                    // A null result leaves the current batches untouched.
                    if (scannedResult != null)
                    {
                        MergeScannedBarcodesWithExistedBatches(scannedResult);
                    }
                });
            });
        }

        /// <summary>
        /// When the list is empty, the scanned list becomes Items directly. Otherwise each scanned
        /// number is matched against Items as they were before this merge: a match adds to its
        /// count and a new number is appended at the end. For example, Items {A:2} merged with
        /// {A:3, B:1} gives {A:5, B:1}, a total of 6.
        /// </summary>
        private void MergeScannedBarcodesWithExistedBatches(IList<BatchItem> scannedBarcodes)
        {
            var newItems = new ObservableCollection<BatchItem>();

            if (!Items.Any())
            {
                Items = scannedBarcodes.ToObservableCollection();
            }
            else
            {
                scannedBarcodes.ForEach(scanned =>
                {
                    // Batch numbers are compared with ==, which is an exact, case-sensitive string
                    // match.
                    var stored = Items.FirstOrDefault(item => item.BatchNumber == scanned.BatchNumber);

                    if (stored != null)
                    {
                        stored.Count += scanned.Count;
                    }
                    else
                    {
                        newItems.Add(scanned);
                    }
                });

                // New numbers are collected first and appended afterwards, so the lookup above
                // never sees them.
                if (newItems.Any())
                {
                    Items.AddRange(newItems);
                }
            }

            // Needed on both paths, because in-place Count changes do not raise anything.
            RaisePropertyChanged(() => TotalItemsCount);
        }

        private void ConfirmBatchSelection()
        {
            RunInBackground(async () =>
            {
                // For guided items, the summed batch count may not exceed the original quantity.
                // For example, with 10 allowed and batches totalling 12, an alert is shown and the
                // page stays open.
                if (IsGuidedModeProduct && TotalItemsCount > OriginalGuidedModeProductQuantity)
                {
                    await Dialog.AlertAsync(AppResource.QuantityExceededMessage, AppResource.QuantityExceeded, AppResource.Close);
                    return;
                }

                var parameter = new NewBatchesResult
                {
                    BatchesItems = Items,
                    Remarks = ProductRemarks
                };

                await Navigation.Close(this, parameter);
            });
        }

        private void CancelBatchSelection()
        {
            RunInBackground(async () =>
            {
                // An empty list closes at once. Otherwise the user must confirm discarding, and
                // declining keeps the page open.
                if (Items.Any())
                {
                    var confirm = await Dialog.ConfirmAsync(AppResource.DiscardChangesQuestion, AppResource.DiscardChanges, AppResource.Confirm);

                    if (!confirm)
                    {
                        return;
                    }
                }

                // Closes without a result, so the caller receives no batches.
                await Navigation.Close(this);
            });
        }

        private void SelectBatch(ItemTappedEventArgs tappedItem)
        {
            // Stores the tapped row and copies its count into SelectedBatchQuantity. Edits then
            // work on that copy until they are confirmed.
            SelectedBatchItem = tappedItem.ItemData as BatchItemViewModel;
            SelectedBatchQuantity = SelectedBatchItem.Count;
            IsPopupVisible = true;
        }

        private void HidePopup()
        {
            IsPopupVisible = false;
        }

        /// <summary>
        /// Writes the edited quantity back into the selected item, closes the popup and refreshes
        /// the total, since the item's count changed in place.
        /// </summary>
        private void ConfirmQuantityChanges()
        {
            SelectedBatchItem.Count = SelectedBatchQuantity;

            HidePopup();

            RaisePropertyChanged(() => TotalItemsCount);
        }

        /// <summary>
        /// Clears the selection without writing SelectedBatchQuantity back, so the item keeps its
        /// previous count.
        /// </summary>
        private void CancelQuantityChange()
        {
            SelectedBatchItem = null;

            HidePopup();
        }

        private void DecreaseQuantity()
        {
            // Subtracts one per tap only while the value is above zero.
            if (SelectedBatchQuantity > decimal.Zero)
            {
                SelectedBatchQuantity--;
            }
        }

        private void IncreaseQuantity()
        {
            SelectedBatchQuantity++;
        }

        /// <summary>
        /// Needs a batch number that is not blank and a quantity other than zero. An existing
        /// number gets the quantity added, for example A:2 plus 3 becomes A:5, and an unknown
        /// number becomes a new row.
        /// </summary>
        private void AddBatch()
        {
            if (AddedBatchQuantity != decimal.Zero && !String.IsNullOrWhiteSpace(AddedBatch))
            {
                var batch = Items.FirstOrDefault(barcode => barcode.BatchNumber == AddedBatch);

                if (batch != null)
                {
                    batch.Count += AddedBatchQuantity;
                }
                else
                {
                    var newBatch = new BatchItem
                    {
                        BatchNumber = AddedBatch,
                        Count = AddedBatchQuantity
                    };

                    Items.Add(newBatch);
                }

                // Resetting the inputs through their setters also refreshes AddBatchCommand, and
                // this runs only after a successful add.
                AddedBatchQuantity = decimal.Zero;
                AddedBatch = String.Empty;

                RaisePropertyChanged(() => TotalItemsCount);
            }
        }

        /// <summary>
        /// Removes the row by reference and refreshes the total, because the sum depends on the
        /// rows that are present.
        /// </summary>
        private void DeleteScannedBatchNumber(BatchItem item)
        {
            Items.Remove(item);

            RaisePropertyChanged(() => TotalItemsCount);
        }

        #endregion
    }
}
