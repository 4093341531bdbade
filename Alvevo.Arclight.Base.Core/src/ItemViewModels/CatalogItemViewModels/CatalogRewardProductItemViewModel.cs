/*
 * Drives a catalog tile for a reward product, whose cart lines are priced in points, not money.
 * The constructor picks a default visible attribute option, then registers two handlers. When the
 * selected option changes, the first handler refreshes the batch number, barcode and shelf, image,
 * redeem points and stock, and marks the matching unit-of-measure items. When the quantity
 * changes, the second rounds it up to a whole number and gates adding to the cart. Redeem points
 * come from the reward service, and ToCartItem copies the current selection into a cart line with
 * a unit price of zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Math = System.Math;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    /// <summary>
    /// Most state is recomputed by the two handlers registered in the constructor. The properties
    /// below only store values and raise notifications.
    /// </summary>
    public class CatalogRewardProductItemViewModel : BaseCatalogProductItemViewModel,
        IStockQuantity, IBoCatalogItemViewModel, IAddToCartContainer
    {
        private readonly ISessionService _sessionService;
        private readonly ISettingsService _settings;
        private readonly IRewardService _rewardService;

        private StockQuantityItemViewModel _productStockQuantityItemViewModel;
        private StockQuantityModel _productStockQuantityModel;
        private decimal _productStockQuantity;
        private decimal _redeemPoints;
        private IList<string> _visibleAttributeOptions;
        private bool _canAddToCart;

        public CatalogRewardProductItemViewModel(
            WpProduct product,
            int branchId,
            WpUser selectedUser,
            string cartName,
            WpPointConfiguration pointConfiguration,
            ISettingsService settings,
            IProductIntegrityService productIntegrity,
            IRewardService rewardService,
            ISessionService sessionService) : base(product, branchId, selectedUser, productIntegrity, settings)
        {
            _sessionService = sessionService;
            _settings = settings;
            _rewardService = rewardService;
            // PointConfiguration has to be assigned before the handler call below, because
            // CalculateRedeemPoints reads it for submission carts.
            PointConfiguration = pointConfiguration;
            CartName = cartName;

            // When the product has no visible attribute, the option name, options list, selected
            // option and unit-of-measure items are left as the base class set them.
            UpdateVisibleAttributeOption(product);
            
            // The handler is registered after UpdateVisibleAttributeOption has set the default
            // option. That first assignment does not run it, so the handler is called once here to
            // compute stock and redeem points for the default option.
            this.OnChanged(this, () => SelectedVisibleAttributeOption, SelectedVisibleAttributeOptionChanged);
            SelectedVisibleAttributeOptionChanged();

            this.OnChanged(this, () => Quantity, () =>
            {
                // A fractional quantity is rounded up, so 2.3 becomes 3 and 0.2 becomes 1.
                // Math.Ceiling(-0.5) gives 0, so a negative fraction ends at zero.
                if (Quantity % 1 != 0)
                {
                    Quantity = Math.Ceiling(Quantity);
                }

                // CanAddToCart starts false and is set in this class only here, so it stays false
                // until Quantity first changes. Zero or negative quantities keep it false.
                CanAddToCart = Quantity > 0;
            });
        }

        public StockQuantityItemViewModel ProductStockQuantityItemViewModel
        {
            get => _productStockQuantityItemViewModel;
            set
            {
                // This setter and the ones below return early on an equal value, so no change
                // notification is raised for a repeated assignment.
                if (Equals(_productStockQuantityItemViewModel, value)) return;
                _productStockQuantityItemViewModel = value;
                RaisePropertyChanged(() => ProductStockQuantityItemViewModel);
            }
        }

        public StockQuantityModel ProductStockQuantityModel
        {
            get => _productStockQuantityModel;
            set
            {
                if (Equals(_productStockQuantityModel, value)) return;
                _productStockQuantityModel = value;
                RaisePropertyChanged(() => ProductStockQuantityModel);
            }
        }

        public decimal ProductStockQuantity
        {
            get => _productStockQuantity;
            set
            {
                if (decimal.Equals(_productStockQuantity, value)) return;
                _productStockQuantity = value;
                RaisePropertyChanged(() => ProductStockQuantity);
            }
        }

        /// <summary>
        /// This is null when no variation is selected.
        /// </summary>
        public decimal? SalesRemainingDays => SelectedVariation?.GetSalesRemainingDays();

        public bool IsShowPriceEndsInDaysVisible =>
            _settings.CloudSettings?.Site?.TradeAgreement?.ShowPriceEndsInDays ?? false;

        /// <summary>
        /// Both parts are needed: a remaining-days value for the selected variation, and the
        /// trade-agreement setting switched on.
        /// </summary>
        public bool HasSalesRemainingDays => SalesRemainingDays != null && IsShowPriceEndsInDaysVisible;

        /// <summary>
        /// A missing EarnPointsPerDollar value gives a rate of 0.
        /// </summary>
        public decimal RewardRate => _settings.SiteMeta.Store.Meta.Loyalty.EarnPointsPerDollar ?? 0;

        public decimal RedeemPoints
        {
            get => _redeemPoints;
            private set
            {
                if (decimal.Equals(_redeemPoints, value)) return;
                _redeemPoints = value;
                // RedeemPointsText is derived from RedeemPoints, so it is notified together with
                // it.
                RaisePropertyChanged(() => RedeemPointsText);
                RaisePropertyChanged(() => RedeemPoints);
            }
        }

        /// <summary>
        /// The number format depends on the app configuration type, so the same points value can be
        /// shown differently per configuration.
        /// </summary>
        public string RedeemPointsText => RedeemPoints.ToString(ConstantValues.GetNumberFormat(BasePriceItemViewModel.AppConfiguration.Type));

        public IList<string> VisibleAttributeOptions
        {
            get => _visibleAttributeOptions;
            set
            {
                // List<T> does not override Equals, so this is a reference check: a new list with
                // the same items still replaces the old one and notifies.
                if (Equals(VisibleAttributeOptions, value)) return;
                _visibleAttributeOptions = value;
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => VisibleAttributeOptions);
            }
        }

        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);
        public bool IsBorderVisible => IsDirectB2C || IsAttributeOptionVisible;
        public bool IsAttributeOptionAndUomVisible => IsUomVisible && !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);
        /// <summary>
        /// A single option is still shown but not enabled. For example, one option gives a count of
        /// 1, which is not greater than 1, so the value is false.
        /// </summary>
        public bool IsAttributeOptionEnabled => VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;

        public bool CanAddToCart
        {
            get => _canAddToCart;
            set
            {
                if (_canAddToCart == value) return;
                _canAddToCart = value;
                RaisePropertyChanged(() => CanAddToCart);
            }
        }

        public string CartName { get; }
        /// <summary>
        /// The icon is recomputed from this instance on every read.
        /// </summary>
        public string AddToCartIcon => GetAddToCartIcon(this);
        public WpPointConfiguration PointConfiguration { get; }
        public bool IsUomVisible => AppConfigurationService.IsUomVisible;

        private void SelectedVisibleAttributeOptionChanged()
        {
            if (SelectedVariation != null)
            {
                // The first possible batch number is taken, or null when the service returns none
                // or null.
                BatchNumber = ProductIntegrity.GetPossibleBatchNumbers(SelectedVariation, BranchId)?.FirstOrDefault();

                UpdateProductBarcodeAndVariationShelf();
                UpdateProductImage();
                CalculateRedeemPoints();
                UpdateProductStockQuantity();

                // Exactly the items whose UnitOfMeasure equals the selected option are marked.
                // Every other item is unmarked, so the option values double as unit names.
                foreach (var item in UomConversionItems)
                {
                    item.IsSelected = item.UnitOfMeasure == SelectedVisibleAttributeOption;
                }
            }
            else
            {
                // Without a variation, the stock view model is cleared and points are still
                // requested, with a null variation.
                UpdateProductStockQuantity();
                CalculateRedeemPoints();
            }
        }

        private void UpdateProductStockQuantity()
        {
            // Stock is only shown for a selected user and variation. Without both, the stock view
            // model is cleared.
            if (SelectedUser == null || SelectedVariation == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            // When the cloud settings or the catalog settings are missing, an empty list is
            // passed, so no other branches' inventory is shared.
            var shareBranchIds = _settings.CloudSettings?.SettingsCatalog?.ShareBranchIdsInventoryDuringOrdering ?? new List<int>();
            var branchId = BranchId;
            var variation = SelectedVariation;
            // The model is stored first because the next two steps read it: the stock number and
            // the stock view model are both built from it.
            ProductStockQuantityModel = ProductIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(variation, branchId, shareBranchIds);
            ProductStockQuantity = ProductStockQuantityModel.StockQuantity;
            // The variation is dereferenced here; the check above ensures SelectedVariation is set.
            ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantityModel, variation.BackordersAllowed, variation.ManageStock, variation.InStock, false, _sessionService, _settings);
        }

        private void UpdateVisibleAttributeOption(WpProduct product)
        {
            WpProductAttribute attribute = ProductIntegrity.GetFirstVisibleProductAttribute(product, false);
            if (attribute != null)
            {
                VisibleAttributeOptionName = attribute.Name;
                VisibleAttributeOptions = attribute.Options;
                // This assignment runs before the handler is registered in the constructor, so it
                // does not trigger the refresh.
                SelectedVisibleAttributeOption = ProductIntegrity.GetDefaultAttributeOption(product, attribute);

                // The items are built after the default option is chosen, so the default can be
                // marked as selected. This reads the Product property, not the product parameter.
                UomConversionItems = ProductIntegrity.GetUomConversionItemsOfProduct(Product, VisibleAttributeOptions, VisibleAttributeOptionName, SelectedVisibleAttributeOption).ToObservableCollection();
            }
        }

        private void CalculateRedeemPoints()
        {
            // The cart type decides whether a point configuration is passed to the reward service.
            bool isSubmissionCart = UiUtils.IsSubmissionCart(this);
            var product = Product;
            var selectedVariation = SelectedVariation;
            RedeemPoints = GetEarnedOrRedeemPointsFromApi(product, selectedVariation, isSubmissionCart);
        }

        private decimal GetEarnedOrRedeemPointsFromApi(WpProduct product, WpVariation selectedVariation, bool isSubmissionCart)
        {
            try
            {
                if (isSubmissionCart)
                {
                    var pointConfiguration = PointConfiguration;
                    // For a submission cart without a point configuration, 0 is returned and the
                    // service is not called.
                    return pointConfiguration == null ? 0 : _rewardService.GetEarnedOrRedeemPoints(product, selectedVariation, pointConfiguration, isSubmissionCart);
                }

                // For other carts, the service is always called with a null configuration.
                return _rewardService.GetEarnedOrRedeemPoints(product, selectedVariation, null, isSubmissionCart);
            }
            catch (Exception exception)
            {
                PrintingService.PrintDebugInfo(exception);
                return 0;
            }
        }

        public override CartLineItem ToCartItem()
        {
            // ProductId reads SelectedVariation.Id without a null check, so a variation must be
            // selected before this is called. The unit price is fixed at 0, and the per-unit cost
            // travels in UnitRedeemPoints.
            var newCartItem = new CartLineItem()
            {
                Quantity = Quantity,
                ProductId = SelectedVariation.Id,
                ProductUnitPrice = 0,
                ProductAttributeOptions = VisibleAttributeOptions,
                ProductAttributeOptionName = VisibleAttributeOptionName,
                ProductSelectedAttributeOption = SelectedVisibleAttributeOption,
                ImageUrl = ImageUrl,
                ProductDisplayName = DisplayName,
                ProductSku = ProductSku,
                Product = Product,
                UserId = SelectedUser?.Id,
                IsBundleParent = false,
                IsBundleChild = false,
                Status = LineItemStatus.Default,
                UnitRedeemPoints = RedeemPoints
            };
            return newCartItem;
        }
    }
}
