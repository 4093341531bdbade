/*
 * Holds the state of one row in a stock count cart: the product, its counted and damaged
 * quantities, an optional attribute option choice, a remark, batch, barcode, shelf, prices and
 * photos of damaged stock. Every setter returns early when the new value equals the stored one.
 * Otherwise it stores the value and raises change notifications for itself and for the derived
 * flags that read it, such as HasBarcode or IsImageVisible. The attribute option list and a stored
 * index together give the shown option name, and SelectAttributeOptionCommand keeps the options'
 * IsSelected flags and that index in step. Whether the current price is shown also depends on a
 * stock setting read from the settings service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class StockCountCartItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Read only by IsItemCurrentPriceVisible, which queries the cloud settings each time it is
        /// evaluated; a change to that setting raises no notification from this row.
        /// </summary>
        private readonly ISettingsService _settingsService;
        string _cartItemId;
        WpProduct _product;
        decimal _stockCountQuantity;
        decimal _stockCountDamagedQuantity;
        /// <summary>
        /// Starts at 0, so once a non-empty option list is assigned, the first option's name is
        /// reported until another index is set.
        /// </summary>
        int _selectedVisibleAttributeOptionIndex;
        IList<AttributeOptionItemViewModel> _productAttributeOptions;
        string _productAttributeOptionName;
        string _productImageUrl;
        string _productSku;
        string _productDisplayName;
        bool _canSelectBatches;
        /// <summary>
        /// Starts as an empty collection because HasDamagedItemPhotos calls Any() on it; the
        /// property must stay non-null for that flag to be read.
        /// </summary>
        ObservableCollection<MediaAttachmentItemViewModel> _damagedItemPhotos = new ObservableCollection<MediaAttachmentItemViewModel>();
        string _lineItemRemark;
        string _batchNumber;
        string _barcode;
        string _variationShelf;
        private decimal _currentPrice;
        private decimal _productBaseUnitPrice;

        /// <summary>
        /// Rows are built by StockCountCartViewModel with an object initializer; the settings
        /// service is resolved from the MvvmCross container rather than injected.
        /// </summary>
        public StockCountCartItemViewModel()
        {
            _settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
        }

        public string CartItemId
        {
            get { return _cartItemId; }
            set
            {
                // Ordinal comparison, so "ABC" replacing "abc" counts as a change and raises a
                // notification.
                if (string.Equals(_cartItemId, value, StringComparison.Ordinal))
                    return;
                _cartItemId = value;
                RaisePropertyChanged(() => CartItemId);
            }
        }
        public WpProduct Product
        {
            get { return _product; }
            set
            {
                // The static object.Equals handles null on either side and falls back to reference
                // equality unless WpProduct overrides Equals.
                if (Equals(_product, value))
                    return;
                _product = value;
                RaisePropertyChanged(() => Product);
            }
        }

        public decimal StockCountQuantity
        {
            get { return _stockCountQuantity; }
            set
            {
                // Decimal equality compares numeric value only, so assigning 2.0 when 2 is stored
                // returns here without a notification.
                if (decimal.Equals(_stockCountQuantity, value))
                    return;
                _stockCountQuantity = value;
                RaisePropertyChanged(() => StockCountQuantity);
            }
        }
        public decimal StockCountDamagedQuantity
        {
            get { return _stockCountDamagedQuantity; }
            set
            {
                if (decimal.Equals(_stockCountDamagedQuantity, value))
                    return;
                _stockCountDamagedQuantity = value;
                RaisePropertyChanged(() => StockCountDamagedQuantity);
            }
        }
        /// <summary>
        /// Indexes the option list with the stored index; an index outside the list, or a null
        /// list, gives null.
        /// </summary>
        public string StockCountSelectedVisibleAttributeOption => ProductAttributeOptions?.ElementAtOrDefault(StockCountSelectedVisibleAttributeOptionIndex)?.AttributeName;

        public int StockCountSelectedVisibleAttributeOptionIndex
        {
            get { return _selectedVisibleAttributeOptionIndex; }
            set
            {
                if (_selectedVisibleAttributeOptionIndex == value)
                    return;
                _selectedVisibleAttributeOptionIndex = value;
                // The shown option name is computed from this index, so it is announced alongside
                // the index itself.
                RaisePropertyChanged(() => StockCountSelectedVisibleAttributeOption);
                RaisePropertyChanged(() => StockCountSelectedVisibleAttributeOptionIndex);
            }
        }
        public IList<AttributeOptionItemViewModel> ProductAttributeOptions
        {
            get { return _productAttributeOptions; }
            set
            {
                // A different list instance holding the same items still counts as a change unless
                // the list type overrides Equals. The stored index is not reset, so with index 2
                // and a new two-item list the shown name becomes null.
                if (Equals(ProductAttributeOptions, value))
                    return;
                _productAttributeOptions = value;
                RaisePropertyChanged(() => StockCountSelectedVisibleAttributeOption);
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                // SelectAttributeOptionCommand builds a new Command on every read, so announcing
                // it makes bindings fetch a fresh instance.
                RaisePropertyChanged(() => SelectAttributeOptionCommand);
                RaisePropertyChanged(() => ProductAttributeOptions);
            }
        }
        public string ProductAttributeOptionName
        {
            get { return _productAttributeOptionName; }
            set
            {
                if (string.Equals(_productAttributeOptionName, value, StringComparison.Ordinal))
                    return;
                _productAttributeOptionName = value;
                RaisePropertyChanged(() => IsAttributeOptionVisible);
                RaisePropertyChanged(() => ProductAttributeOptionName);
            }
        }
        /// <summary>
        /// A name that is null, empty or only whitespace hides the option selector.
        /// </summary>
        public bool IsAttributeOptionVisible
        {
            get { return !string.IsNullOrWhiteSpace(ProductAttributeOptionName); }
        }

        /// <summary>
        /// Enabled only with two or more options; a null, empty or single-item list leaves nothing
        /// to pick.
        /// </summary>
        public bool IsAttributeOptionEnabled
        {
            get { return ProductAttributeOptions != null && ProductAttributeOptions.Count > 1; }
        }
        public string ImageUrl
        {
            get { return _productImageUrl; }
            set
            {
                if (string.Equals(_productImageUrl, value, StringComparison.Ordinal))
                    return;
                _productImageUrl = value;
                RaisePropertyChanged(() => IsImageVisible);
                RaisePropertyChanged(() => ImageUrl);
            }
        }
        public string ProductSku
        {
            get { return _productSku; }
            set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal))
                    return;
                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }
        public string ProductDisplayName
        {
            get { return _productDisplayName; }
            set
            {
                if (string.Equals(_productDisplayName, value, StringComparison.Ordinal))
                    return;
                _productDisplayName = value;
                RaisePropertyChanged(() => ProductDisplayName);
            }
        }
        /// <summary>
        /// Reads the field directly and treats a whitespace-only URL as no image. The Has* flags
        /// below use IsNullOrEmpty instead and count a whitespace-only value as present.
        /// </summary>
        public bool IsImageVisible => !string.IsNullOrWhiteSpace(_productImageUrl);

        public bool CanSelectBatches
        {
            get { return _canSelectBatches; }
            set
            {
                if (_canSelectBatches == value)
                    return;
                _canSelectBatches = value;
                RaisePropertyChanged(() => CanSelectBatches);
            }
        }

        public string LineItemRemark
        {
            get { return _lineItemRemark; }
            set
            {
                if (string.Equals(_lineItemRemark, value, StringComparison.Ordinal))
                    return;
                _lineItemRemark = value;

                RaisePropertyChanged(() => HasLineItemRemark);
                RaisePropertyChanged(() => LineItemRemark);
            }
        }
        public bool HasLineItemRemark => !string.IsNullOrEmpty(LineItemRemark);

        public string BatchNumber
        {
            get { return _batchNumber; }
            set
            {
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal))
                    return;
                _batchNumber = value;

                RaisePropertyChanged(() => HasBatchNumber);
                RaisePropertyChanged(() => BatchNumber);
            }
        }
        public bool HasBatchNumber => !string.IsNullOrEmpty(BatchNumber);

        public string Barcode
        {
            get { return _barcode; }
            set
            {
                if (string.Equals(_barcode, value, StringComparison.Ordinal))
                    return;
                _barcode = value;

                RaisePropertyChanged(() => HasBarcode);
                RaisePropertyChanged(() => Barcode);
            }
        }
        public bool HasBarcode => !string.IsNullOrEmpty(Barcode);

        public string VariationShelf
        {
            get { return _variationShelf; }
            set
            {
                if (string.Equals(_variationShelf, value, StringComparison.Ordinal))
                    return;
                _variationShelf = value;

                RaisePropertyChanged(() => HasVariationShelf);
                RaisePropertyChanged(() => VariationShelf);
            }
        }
        public bool HasVariationShelf => !string.IsNullOrEmpty(VariationShelf);

        public decimal CurrentPrice
        {
            get { return _currentPrice; }
            set
            {
                if (decimal.Equals(_currentPrice, value))
                    return;
                _currentPrice = value;
                RaisePropertyChanged(() => IsItemCurrentPriceVisible);
                RaisePropertyChanged(() => CurrentPrice);
            }
        }
        
        public decimal ProductBaseUnitPrice
        {
            get { return _productBaseUnitPrice; }
            set
            {
                if (decimal.Equals(_productBaseUnitPrice, value))
                    return;
                _productBaseUnitPrice = value;
                RaisePropertyChanged(() => IsItemCurrentPriceVisible);
                RaisePropertyChanged(() => ProductBaseUnitPrice);
            }
        }

        /// <summary>
        /// True only when the prices differ and the EnableStockCountPriceInput stock setting is on.
        /// For example, CurrentPrice 9.50 against ProductBaseUnitPrice 10 shows the price, while 10
        /// against 10 hides it. Only the two price setters announce a change to this flag.
        /// </summary>
        public bool IsItemCurrentPriceVisible => CurrentPrice != ProductBaseUnitPrice &&
                                                 _settingsService.CloudSettings.SettingsStock.EnableStockCountPriceInput;
        
        public ObservableCollection<MediaAttachmentItemViewModel> DamagedItemPhotos
        {
            get { return _damagedItemPhotos; }
            set
            {
                if (Equals(DamagedItemPhotos, value))
                    return;
                _damagedItemPhotos = value;
                // HasDamagedItemPhotos is announced only when the collection is replaced; adding
                // photos to or removing them from the current collection does not raise it from
                // this class.
                RaisePropertyChanged(() => HasDamagedItemPhotos);
                RaisePropertyChanged(() => DamagedItemPhotos);
            }
        }
        public bool HasDamagedItemPhotos => DamagedItemPhotos.Any();

        /// <summary>
        /// A new Command is created on each read; its parameter is the option passed as the command
        /// parameter.
        /// </summary>
        public ICommand SelectAttributeOptionCommand => new Command<AttributeOptionItemViewModel>(SelectAttributeOption);


        /// <summary>
        /// Walks the whole list, sets IsSelected only on the option equal to selectedOption, clears
        /// the rest, and stores that option's position. With options A, B, C and B passed in, A and
        /// C are cleared, B is selected and the index becomes 1; if the index was already 1, no
        /// notification is raised. An option not in the list clears every flag and leaves the index
        /// unchanged. The option list must be non-null here, since foreach reads it directly.
        /// </summary>
        void SelectAttributeOption(AttributeOptionItemViewModel selectedOption)
        {
            foreach (var option in ProductAttributeOptions)
                if (option == selectedOption)
                {
                    option.IsSelected = true;
                    StockCountSelectedVisibleAttributeOptionIndex = ProductAttributeOptions.IndexOf(option);
                }
                else
                {
                    option.IsSelected = false;
                }
        }

    }
}
