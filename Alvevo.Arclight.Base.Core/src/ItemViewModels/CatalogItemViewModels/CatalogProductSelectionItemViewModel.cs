/*
 * Presents one catalog product as a selectable row that tracks the chosen attribute option, a
 * quantity set by plus and minus commands, and the stock figures for the chosen variation. The
 * constructor fills the options first, then subscribes to option and quantity changes, then builds
 * the stock view model. Each later option change refreshes batch number, image and stock. The
 * catalog mode decides whether the plus button shows, whether a zero quantity can be confirmed,
 * and whether options are narrowed to the smallest unit of measure. ToCartItem turns the current
 * selection into a cart line.
 */
using AngleSharp.Common;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    public class CatalogProductSelectionItemViewModel : BaseCatalogProductItemViewModel, IBoCatalogItemViewModel
    {
        public CatalogProductSelectionItemViewModel(WpProduct product, int branchId, WpUser selectedUser, IProductIntegrityService productIntegrity, ISettingsService settings, CatalogMode catalogMode, ISessionService sessionService)
            : base(product, branchId, selectedUser, productIntegrity, settings)
        {
            // Any exception during setup is printed through PrintingService and swallowed, so the
            // object can be left partly set up. For example, a failure before the last step leaves
            // StockQuantityViewModel null, and StockQuantity then reads 0.
            try
            {
                _sessionService = sessionService;
                CatalogMode = catalogMode;

                // This runs before the subscriptions below, so the initial option it sets does not
                // fire SelectedVisibleAttributeOptionChanged. That is why stock is computed
                // explicitly at the end.
                UpdateVisibleAttributeOption(product);

                this.OnChanged(this, () => SelectedVisibleAttributeOption, SelectedVisibleAttributeOptionChanged);
                this.OnChanged(this, () => Quantity, OnChangingQuantity, false);

                UpdateStockQuantity(product);
            }
            catch (Exception exception)
            {
                PrintingService.PrintDebugInfo(exception);
            }
        }

        private readonly ISessionService _sessionService;

        private IList<FilterOptionItemViewModel> _visibleAttributeOptions;
        private int _selectedVisibleAttributeOptionIndex;
        private StockQuantityItemViewModel _stockQuantityViewModel;
        private bool _shouldDisplayProduct;

        private RawMaterialCartLineItem _rawMaterialCartLineItem;

        /// <summary>
        /// True for any positive quantity. At zero it is true only outside the SelectFinishGood and
        /// SelectRawMaterial modes: SelectRawMaterial with Quantity 0 gives false, while any other
        /// mode with Quantity 0 gives true.
        /// </summary>
        public bool CanConfirm
        {
            get
            {
                if (Quantity > 0)
                    return true;

                var isSelectFinishedGood = CatalogMode == CatalogMode.SelectFinishGood;
                var isRawMaterial = CatalogMode == CatalogMode.SelectRawMaterial;

                return !(isSelectFinishedGood || isRawMaterial);
            }
        }

        public IList<FilterOptionItemViewModel> VisibleAttributeOptions { get => _visibleAttributeOptions; set => SetProperty(ref _visibleAttributeOptions, value); }
        public int SelectedVisibleAttributeOptionIndex { get => _selectedVisibleAttributeOptionIndex; set => SetProperty(ref _selectedVisibleAttributeOptionIndex, value); }

        /// <summary>
        /// Each read builds a new Command instance.
        /// </summary>
        public ICommand DecreaseQuantityCommand => new Command(DecreaseQuantity);
        public ICommand IncreaseQuantityCommand => new Command(IncreaseQuantity);

        private bool IsShowingSmallestUomOnly => CatalogMode == CatalogMode.SelectFinishGood;
        public StockQuantityItemViewModel StockQuantityViewModel
        {
            get => _stockQuantityViewModel;
            set
            {
                // StockQuantity is derived from this view model, so both notifications are raised
                // when it is replaced.
                if (Equals(_stockQuantityViewModel, value))
                    return;

                _stockQuantityViewModel = value;
                RaisePropertyChanged(() => StockQuantity);
                RaisePropertyChanged(() => StockQuantityViewModel);
            }
        }
        public bool ShouldDisplayProduct { get => _shouldDisplayProduct; internal set => SetProperty(ref _shouldDisplayProduct, value); }

        public decimal StockQuantity => StockQuantityViewModel?.StockQuantity ?? 0;

        /// <summary>
        /// Shown in the same two modes in which CanConfirm requires a quantity above zero.
        /// </summary>
        public bool IsPlusButtonVisible
        {
            get
            {
                var catalogMode = CatalogMode;

                var isSelectFinishedGood = catalogMode == CatalogMode.SelectFinishGood;
                var isRawMaterial = catalogMode == CatalogMode.SelectRawMaterial;

                return isSelectFinishedGood || isRawMaterial;
            }
        }

        protected CatalogMode CatalogMode { get; }
        internal RawMaterialCartLineItem RawMaterialCartLineItem { get => _rawMaterialCartLineItem; set => SetProperty(ref _rawMaterialCartLineItem, value); }

        /// <summary>
        /// Does nothing without a selected variation. Otherwise it takes the first possible batch
        /// number for the branch, or null when there is none, before refreshing the image and
        /// stock.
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
        /// Stock comes from the selected variation, the branch and the branches in
        /// ShareBranchIdsInventoryDuringOrdering. The backorder, manage-stock and in-stock flags
        /// come from the variation when one is selected, otherwise from the product.
        /// </summary>
        private void UpdateStockQuantity(WpProduct product)
        {
            var branchId = BranchId;
            var variation = SelectedVariation;
            var onlineShareBranchIds = Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering;

            var stockQuantityModel = ProductIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(variation, branchId, onlineShareBranchIds);
            var backordersAllowed = variation == null ? product.BackordersAllowed : variation.BackordersAllowed;
            var manageStock = variation == null ? product.ManageStock : variation.ManageStock;
            var inStock = variation == null ? product.InStock : variation.InStock;

            StockQuantityViewModel = new StockQuantityItemViewModel(stockQuantityModel, backordersAllowed, manageStock, inStock, false, _sessionService, Settings);
        }

        /// <summary>
        /// Leaves all option state untouched when the product has no visible attribute, and treats
        /// a null Options list as empty.
        /// </summary>
        private void UpdateVisibleAttributeOption(WpProduct product)
        {
            var firstVisibleProductAttribute = ProductIntegrity.GetFirstVisibleProductAttribute(product);

            if (firstVisibleProductAttribute == null)
                return;

            VisibleAttributeOptionName = firstVisibleProductAttribute.Name;
            var options = firstVisibleProductAttribute.Options ?? new List<string>();

            // Keeps only the option that matches, ignoring case, the uom attribute of the first
            // smallest-UOM variation: options Box and Piece with uom piece leave just Piece.
            // Without such a variation the list is kept whole.
            if (IsShowingSmallestUomOnly == true)
            {
                var smallestUomVariation = product.Variations.FirstOrDefault(i => i.IsSmallestUom());
                if (smallestUomVariation != null)
                {
                    var uom = smallestUomVariation.GetAttributeOption("uom") ?? "";
                    options = options.Where(i => i.Equals(uom, StringComparison.OrdinalIgnoreCase)).ToList();
                }
            }

            VisibleAttributeOptions = options.Select(option => new FilterOptionItemViewModel { Name = option }).ToList();

            // The first remaining option becomes the selection, or null when the list is empty,
            // and the index is reset to match. The UOM conversion items are built from the same
            // filtered list.
            SelectedVisibleAttributeOption = options.FirstOrDefault();
            SelectedVisibleAttributeOptionIndex = 0;
            UomConversionItems = ProductIntegrity.GetUomConversionItemsOfProduct(Product, options, VisibleAttributeOptionName, SelectedVisibleAttributeOption).ToObservableCollection();
        }

        /// <summary>
        /// Copies the current selection into a new cart line. The id, shelf and barcode come from
        /// SelectedVariation, UserId is null without a selected user, and the line is never marked
        /// as a bundle parent or child.
        /// </summary>
        public override CartLineItem ToCartItem()
        {
            var lineItem = new CartLineItem
            {
                Quantity = Quantity,
                ProductId = SelectedVariation.Id,
                ProductAttributeOptions = VisibleAttributeOptions?.Select(option => option.Name).ToList(),
                ProductAttributeOptionName = VisibleAttributeOptionName,
                ProductSelectedAttributeOption = SelectedVisibleAttributeOption,
                ImageUrl = ImageUrl,
                ProductDisplayName = DisplayName,
                ProductSku = ProductSku,
                Product = Product,
                UserId = SelectedUser?.Id,
                IsBundleParent = false,
                IsBundleChild = false,
                VariationShelf = SelectedVariation.VariationShelf,
                Barcode = SelectedVariation.Barcode,
                BatchNumber = BatchNumber,
            };

            return lineItem;
        }

        /// <summary>
        /// Quantity stops at zero on the way down; IncreaseQuantity has no upper limit.
        /// </summary>
        private void DecreaseQuantity()
        {
            if (Quantity > 0)
                --Quantity;
        }

        private void IncreaseQuantity()
        {
            ++Quantity;
        }

        /// <summary>
        /// CanConfirm depends on Quantity, so it is raised whenever the quantity changes.
        /// </summary>
        private void OnChangingQuantity()
        {
            RaisePropertyChanged(() => CanConfirm);
        }
    }
}
