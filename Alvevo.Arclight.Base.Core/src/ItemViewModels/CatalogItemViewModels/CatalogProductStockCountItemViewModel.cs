/*
 * Presents one catalog product as a stock count row. It holds the counted quantity, a damaged
 * quantity with its photos, a remark, and an editable price seeded from the product's base price.
 * The constructor sets the attribute option before subscribing to option changes, then reads the
 * base price for the selected variation and builds the stock view model. Later option changes
 * refresh batch number, image and stock. Plus and minus commands step quantity, damaged quantity
 * and price by one, and each decrease acts only while its value is above zero. ToCartItem yields
 * null, so these rows produce no cart line.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross.BindOverloads.Binders;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static Humanizer.In;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    public class CatalogProductStockCountItemViewModel : BaseCatalogProductItemViewModel, IBoCatalogItemViewModel
    {
        public CatalogProductStockCountItemViewModel(WpProduct product, int branchId, WpUser selectedUser, IProductIntegrityService productIntegrity, ISettingsService settings, ISessionService sessionService)
            : base(product, branchId, selectedUser, productIntegrity, settings)
        {
            _sessionService = sessionService;
            // This runs before the subscription below, so its initial selection does not trigger
            // SelectedVisibleAttributeOptionChanged. Stock is therefore computed explicitly at the
            // end.
            UpdateVisibleAttributeOption(product);

            this.OnChanged(this, () => SelectedVisibleAttributeOption, SelectedVisibleAttributeOptionChanged);

            // A variation must be selected by this point, since its Id is read here. BasePrice
            // keeps this starting price while the price commands change CurrentPrice.
            CurrentPrice = ProductIntegrity.GetBasePrice(Product, SelectedVariation.Id);
            BasePrice = CurrentPrice;

            UpdateStockQuantity(product);
        }

        private readonly ISessionService _sessionService;

        private string _lineItemRemark;
        private ObservableCollection<MediaAttachmentItemViewModel> _damagedItemPhotos = new ObservableCollection<MediaAttachmentItemViewModel>();
        private decimal _stockCountDamagedQuantity;
        private decimal _currentPrice;
        private decimal _basePrice;
        private IList<string> _visibleAttributeOptions;
        private int _selectedVisibleAttributeOptionIndex;
        private StockQuantityItemViewModel _stockQuantityViewModel;

        public string LineItemRemark { get => _lineItemRemark; set => SetProperty(ref _lineItemRemark, value); }
        public decimal StockCountDamagedQuantity
        {
            get => _stockCountDamagedQuantity;
            // The step commands are rebuilt on every read, so their property names are raised too,
            // and bindings pick up fresh Command instances.
            set
            {
                if (decimal.Equals(_stockCountDamagedQuantity, value))
                    return;

                _stockCountDamagedQuantity = value;
                RaisePropertyChanged(() => DecreaseStockCountDamagedQuantityCommand);
                RaisePropertyChanged(() => IncreaseStockCountDamagedQuantityCommand);
                RaisePropertyChanged(() => StockCountDamagedQuantity);
            }
        }
        public ObservableCollection<MediaAttachmentItemViewModel> DamagedItemPhotos
        {
            get
            {
                return _damagedItemPhotos;
            }
            // Replacing the collection also raises HasDamagedItemPhotos, which is computed from
            // it.
            set
            {
                if (Equals(DamagedItemPhotos, value))
                    return;

                _damagedItemPhotos = value;
                RaisePropertyChanged(() => HasDamagedItemPhotos);
                RaisePropertyChanged(() => DamagedItemPhotos);
            }
        }
        public bool HasDamagedItemPhotos => DamagedItemPhotos.Any();

        public decimal CurrentPrice
        {
            // Like StockCountDamagedQuantity, this also raises the two price step commands, which
            // are rebuilt on each read.
            get => _currentPrice; set
            {
                if (decimal.Equals(_currentPrice, value))
                    return;

                _currentPrice = value;
                RaisePropertyChanged(() => DecreaseStockCountCurrentPriceCommand);
                RaisePropertyChanged(() => IncreaseStockCountCurrentPriceCommand);
                RaisePropertyChanged(() => CurrentPrice);
            }
        }
        public decimal BasePrice { get => _basePrice; set => SetProperty(ref _basePrice, value); }
        public IList<string> VisibleAttributeOptions { get => _visibleAttributeOptions; set => SetProperty(ref _visibleAttributeOptions, value); }
        public int SelectedVisibleAttributeOptionIndex { get => _selectedVisibleAttributeOptionIndex; set => SetProperty(ref _selectedVisibleAttributeOptionIndex, value); }
        /// <summary>
        /// True once UpdateVisibleAttributeOption has found a visible attribute whose name is not
        /// blank.
        /// </summary>
        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);

        public StockQuantityItemViewModel StockQuantityViewModel { get => _stockQuantityViewModel; set => SetProperty(ref _stockQuantityViewModel, value); }

        public ICommand DecreaseStockCountCurrentPriceCommand => new Command(() => DecreaseStockCountCurrentPrice());
        public ICommand IncreaseStockCountCurrentPriceCommand => new Command(() => IncreaseStockCountCurrentPrice());

        public ICommand DecreaseStockCountQuantityCommand => new Command(() => DecreaseStockCountQuantity());
        public ICommand IncreaseStockCountQuantityCommand => new Command(() => IncreaseStockCountQuantity());
        public ICommand DecreaseStockCountDamagedQuantityCommand => new Command(() => DecreaseStockCountDamagedQuantity());
        public ICommand IncreaseStockCountDamagedQuantityCommand => new Command(() => IncreaseStockCountDamagedQuantity());

        public StockQuantityItemViewModel StockQuantityModel { get; }

        /// <summary>
        /// Does nothing without a selected variation. Otherwise it takes the first possible batch
        /// number for the branch, or null, then refreshes the image and stock.
        /// </summary>
        private void SelectedVisibleAttributeOptionChanged()
        {
            if (SelectedVariation == null)
                return;

            var possibleBatchNumbers = ProductIntegrity.GetPossibleBatchNumbers(SelectedVariation, BranchId);
            var firstBatchNumber = possibleBatchNumbers?.FirstOrDefault();

            BatchNumber = firstBatchNumber;

            UpdateProductImage();

            UpdateStockQuantity(Product);
        }

        /// <summary>
        /// The flags come from the selected variation when there is one, otherwise from the
        /// product. Stock also counts the branches in ShareBranchIdsInventoryDuringOrdering.
        /// </summary>
        private void UpdateStockQuantity(WpProduct product)
        {
            var stockQuantityModel = ProductIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(SelectedVariation, BranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);
            var backordersAllowed = SelectedVariation == null ? product.BackordersAllowed : SelectedVariation.BackordersAllowed;
            var manageStock = SelectedVariation == null ? product.ManageStock : SelectedVariation.ManageStock;
            var inStock = SelectedVariation == null ? product.InStock : SelectedVariation.InStock;

            StockQuantityViewModel = new StockQuantityItemViewModel(stockQuantityModel, backordersAllowed, manageStock, inStock, false, _sessionService, Settings);
        }

        /// <summary>
        /// Options are taken unfiltered, and Options is read without a null fallback, so a visible
        /// attribute must carry an options list.
        /// </summary>
        private void UpdateVisibleAttributeOption(WpProduct product)
        {
            var firstVisibleProductAttribute = ProductIntegrity.GetFirstVisibleProductAttribute(product);

            if (firstVisibleProductAttribute == null)
                return;

            VisibleAttributeOptionName = firstVisibleProductAttribute.Name;
            VisibleAttributeOptions = firstVisibleProductAttribute.Options;
            SelectedVisibleAttributeOption = firstVisibleProductAttribute.Options.FirstOrDefault();
            SelectedVisibleAttributeOptionIndex = 0;
        }

        /// <summary>
        /// A stock count row has no cart line; callers receive null.
        /// </summary>
        public override CartLineItem ToCartItem()
        {
            return null;
        }

        /// <summary>
        /// Steps down by one only while the price is above zero: 3 becomes 2, and 0 stays 0.
        /// </summary>
        private void DecreaseStockCountCurrentPrice()
        {
            if (CurrentPrice > 0)
                --CurrentPrice;
        }

        /// <summary>
        /// No upper limit is applied to the price.
        /// </summary>
        private void IncreaseStockCountCurrentPrice()
        {
            ++CurrentPrice;
        }

        /// <summary>
        /// Counted quantity stops at zero on the way down.
        /// </summary>
        private void DecreaseStockCountQuantity()
        {
            if (Quantity > 0)
                --Quantity;
        }

        private void IncreaseStockCountQuantity()
        {
            ++Quantity;
        }

        /// <summary>
        /// Damaged quantity follows the same floor: 1 becomes 0, and 0 stays 0.
        /// </summary>
        private void DecreaseStockCountDamagedQuantity()
        {
            if (StockCountDamagedQuantity > 0)
                --StockCountDamagedQuantity;
        }

        private void IncreaseStockCountDamagedQuantity()
        {
            ++StockCountDamagedQuantity;
        }
    }

}
