/*
 * Edits one stock count line for a product with attribute variations: counted quantity, damaged
 * quantity, current price, chosen attribute option and photos proving damage. Counts and price
 * change through plus and minus commands that stop at zero. Proof of damage can only be added in
 * edit mode with at least one damaged unit, so changes to edit mode and to the damaged quantity
 * both re-announce that flag. Photos are added by replacing the whole collection so its setter
 * refreshes every dependent property. ToCartItem then resolves the chosen variation through the
 * product integrity service and copies the counts, option and photos into a StockCountCartItem.
 */
using MvvmCross.Commands;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class VariableStockCountProductDetailsItemViewModel : StockCountIntemPopupItemViewModel
    {
        private readonly IProductIntegrityService _productIntegrity;

        private bool _isEditMode;

        private string _productAttributeOptionName;

        private IList<string> _productAttributeOptions;

        private string _selectedVisibleAttributeOption;
        
        private string _stockCountSelectedAttributeOption;

        private ObservableCollection<MediaAttachmentItemViewModel> _damagedItemPhotos = new ObservableCollection<MediaAttachmentItemViewModel>();
        
        public VariableStockCountProductDetailsItemViewModel(
            IProductIntegrityService productIntegrity
        )
        : base (productIntegrity)
        {
            // Kept here as well as passed to the base, because ToCartItem needs it to pick the
            // variation.
            _productIntegrity = productIntegrity;

            // Re-announces CanAddProofOfDamage whenever StockCountDamagedQuantity changes,
            // whichever code changes it.
            this.OnChanged(this,
                           () => StockCountDamagedQuantity,
                           () => RaisePropertyChanged(() => CanAddProofOfDamage));
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                if (_isEditMode == value)
                {
                    return;
                }

                _isEditMode = value;
                // Raised because CanAddProofOfDamage depends on edit mode.
                RaisePropertyChanged(() => CanAddProofOfDamage);
                RaisePropertyChanged(() => IsEditMode);
            }
        }
        
        public string ProductAttributeOptionName
        {
            get => _productAttributeOptionName;
            set
            {
                if (string.Equals(_productAttributeOptionName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productAttributeOptionName = value;
                // IsAttributeOptionVisible depends on this name, so it is refreshed first.
                RaisePropertyChanged(() => IsAttributeOptionVisible);
                RaisePropertyChanged(() => ProductAttributeOptionName);
            }
        }

        /// <summary>
        /// Hidden for a null, empty or whitespace option name.
        /// </summary>
        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(ProductAttributeOptionName);

        /// <summary>
        /// The option picker is enabled only with two or more options; a null list or a single
        /// option leaves it disabled.
        /// </summary>
        public bool IsAttributeOptionEnabled => ProductAttributeOptions != null && ProductAttributeOptions.Count > 1;

        public IList<string> ProductAttributeOptions
        {
            get => _productAttributeOptions;
            set
            {
                // Uses object Equals, so for list types without their own equality a different
                // list with the same items still counts as a change.
                if (Equals(ProductAttributeOptions, value))
                {
                    return;
                }

                _productAttributeOptions = value;
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => ProductAttributeOptions);
            }
        }

        public string SelectedVisibleAttributeOption
        {
            get => _selectedVisibleAttributeOption;
            set
            {
                if (string.Equals(_selectedVisibleAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedVisibleAttributeOption = value;

                RaisePropertyChanged(() => SelectedVisibleAttributeOption);
            }
        }

        public string StockCountSelectedAttributeOption
        {
            get => _stockCountSelectedAttributeOption;
            set
            {
                if (string.Equals(_stockCountSelectedAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }

                _stockCountSelectedAttributeOption = value;

                RaisePropertyChanged(() => HasStockCountSelectedAtrributeOption);
                RaisePropertyChanged(() => StockCountSelectedAttributeOption);
            }
        }

        /// <summary>
        /// True once a non-empty option has been chosen for the count.
        /// </summary>
        public bool HasStockCountSelectedAtrributeOption => !string.IsNullOrEmpty(StockCountSelectedAttributeOption);

        public bool HasDamagedItemPhotos => !DamagedItemPhotos.IsNullOrEmpty();

        public int DamagedItemPhotosCount => DamagedItemPhotos.Count;

        /// <summary>
        /// Replacing the collection raises the presence flag, the count and the add command; adding
        /// to the existing collection directly would not refresh HasDamagedItemPhotos or
        /// DamagedItemPhotosCount.
        /// </summary>
        public ObservableCollection<MediaAttachmentItemViewModel> DamagedItemPhotos
        {
            get => _damagedItemPhotos;
            set
            {
                if (Equals(DamagedItemPhotos, value))
                    return;

                _damagedItemPhotos = value;
                RaisePropertyChanged(() => HasDamagedItemPhotos);
                RaisePropertyChanged(() => AddNewImageFileCommand);
                RaisePropertyChanged(() => DamagedItemPhotosCount);
                RaisePropertyChanged(() => DamagedItemPhotos);
            }
        }

        /// <summary>
        /// Example: in edit mode, raising the damaged quantity from 0 to 1 turns this true; leaving
        /// edit mode turns it false regardless of quantity.
        /// </summary>
        public bool CanAddProofOfDamage => IsEditMode && StockCountDamagedQuantity > 0;

        public ICommand IncreaseStockCountCurrentPriceCommand =>
            new Command(
                () =>
                {
                    IncreaseStockCountCurrentPrice();
                });

        public ICommand DecreaseStockCountCurrentPriceCommand =>
            new Command(
                () =>
                {
                    DecreaseStockCountCurrentPrice();
                });

        public ICommand IncreaseStockCountQuantityCommand =>
            new Command(
                () =>
                {
                    IncreaseStockCountQuantity();
                });

        public ICommand DecreaseStockCountQuantityCommand =>
            new Command(
                () =>
                {
                    DecreaseStockCountQuantity();
                });

        public ICommand IncreaseStockCountDamagedQuantityCommand =>
            new Command(
                () =>
                {
                    IncreaseStockCountDamagedQuantity();
                });

        public ICommand DecreaseStockCountDamagedQuantityCommand =>
            new Command(
                () =>
                {
                    DecreaseStockCountDamagedQuantity();
                });

        public ICommand AddNewImageFileCommand =>
            new Command<string>(
                item =>
                {
                    AddNewImageFile(item);
                });

        public CartLineItem ToCartItem()
        {
            // Picks the variation matching the attribute name and the option chosen during the
            // count; its Id fills both ProductId and StockCountProductId below, so a null result
            // would throw there.
            var selectedProduct = _productIntegrity.GetSelectedVariation(Product, ProductAttributeOptionName, StockCountSelectedAttributeOption);

            // Quantity and StockCountQuantity carry the same counted value, and the line is never
            // marked as part of a bundle; UserId stays null when no user is selected, and each
            // photo is converted in order with ToDamagedStockCountItemPhoto.
            return new StockCountCartItem
            {
                Quantity = StockCountQuantity,
                ProductId = selectedProduct.Id,
                Remark = LineItemRemark,
                BatchNumber = BatchNumber,
                Barcode = Barcode,
                VariationShelf = VariationShelf,
                ProductAttributeOptionName = ProductAttributeOptionName,
                ProductSelectedAttributeOption = StockCountSelectedAttributeOption,
                ImageUrl = ImageUrl,
                ProductDisplayName = ProductDisplayName,
                ProductSku = ProductSku,
                Product = Product,
                UserId = SelectedUser?.Id,
                IsBundleParent = false,
                IsBundleChild = false,
                ProductAttributeOptions = ProductAttributeOptions,
                StockCountProductId = selectedProduct.Id,
                StockCountQuantity = StockCountQuantity,
                StockCountSelectedAttributeOption = StockCountSelectedAttributeOption,
                StockCountDamagedQuantity = StockCountDamagedQuantity,
                DamagedItemPhotos = DamagedItemPhotos.Select(i => MediaAttachmentItemViewModel.ToDamagedStockCountItemPhoto(i)).ToList(),
                StockCountItemCurrentPrice = ProductCurrentPrice
            };
        }

        /// <summary>
        /// Builds a new list from the current photos (or an empty one), appends the new photo and
        /// assigns a new ObservableCollection, so the setter sees a different instance and raises
        /// all its dependent notifications.
        /// </summary>
        private void AddNewImageFile(string filePath)
        {
            // Creates an attachment holding the given file path as the image to upload.
            var newImageFile = new MediaAttachmentItemViewModel(
                                    imageToUploadPath: filePath
                               );

            var imageFiles = HasDamagedItemPhotos ? DamagedItemPhotos.ToList() : new List<MediaAttachmentItemViewModel>();
            imageFiles.Add(newImageFile);

            DamagedItemPhotos = imageFiles.ToObservableCollection();
            RaisePropertyChanged(() => DamagedItemPhotos);
            RaisePropertyChanged(() => HasDamagedItemPhotos);
        }

        private void IncreaseStockCountCurrentPrice()
        {
            // Steps the price up by one with no upper limit.
            ProductCurrentPrice++;
        }

        private void DecreaseStockCountCurrentPrice()
        {
            // Floors at zero: a price of 0 stays 0, a price of 1 becomes 0.
            if (ProductCurrentPrice > 0) ProductCurrentPrice--;
        }

        private void IncreaseStockCountQuantity()
        {
            StockCountQuantity++;
        }

        private void DecreaseStockCountQuantity()
        {
            // Same zero floor as the price: the counted quantity never goes below 0 through this
            // command.
            if (StockCountQuantity > 0) StockCountQuantity--;
        }

        private void IncreaseStockCountDamagedQuantity()
        {
            StockCountDamagedQuantity++;
            // Raised here as well as through the OnChanged hook set in the constructor.
            RaisePropertyChanged(() => CanAddProofOfDamage);
        }

        private void DecreaseStockCountDamagedQuantity()
        {
            // At zero nothing changes and no notification is raised.
            if (StockCountDamagedQuantity > 0)
            {
                StockCountDamagedQuantity--;
                RaisePropertyChanged(() => CanAddProofOfDamage);
            }
        }
    }
}
