/*
 * Presents one product of a bundle for display, holding the bundle entry and that product's
 * allowed variation and exposing weight, volume, minimum quantity and a quantity label for
 * binding. Setting BundleProduct or AllowedVariation raises change notifications for the derived
 * properties that read it, so bindings refresh together. The constructor assigns BundleProduct,
 * then takes AllowedVariation from its product, then builds the stock view model through the
 * integrity service, an order the stock step depends on.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class BundleProductDetailsItemViewModel : BaseItemViewModel
    {
        private readonly IProductIntegrityService _productIntegrityService;
        private readonly ISessionService _sessionService;
        private readonly ISettingsService _settingsService;

        private WpBundleProduct _bundleProduct;
        private WpVariation _allowedVariation;
        private StockQuantityItemViewModel _productStockQuantityItemViewModel;

        /// <summary>
        /// Leaves every service field null, so only the public constructor yields a working
        /// instance.
        /// </summary>
        private BundleProductDetailsItemViewModel() { }

        public BundleProductDetailsItemViewModel(WpBundleProduct products, IProductIntegrityService productIntegrityService, ISessionService sessionService, ISettingsService settingsService)
        {
            _productIntegrityService = productIntegrityService;
            _sessionService = sessionService;
            _settingsService = settingsService;

            BundleProduct = products;
            // BundleProduct.Product must be non-null here or construction throws.
            AllowedVariation = BundleProduct.Product.AllowedVariation;

            // Stock is built only here, so a later AllowedVariation assignment does not rebuild
            // ProductStockQuantityItemViewModel.
            UpdateProductStockQuantity();
        }

        public WpBundleProduct BundleProduct
        {
            get => _bundleProduct;
            set
            {
                // An equal value returns early and raises no notifications.
                if (Equals(_bundleProduct, value)) return;

                _bundleProduct = value;

                // Both derived properties read BundleProduct, so they are re-notified whenever it
                // changes.
                RaisePropertyChanged(() => BundleProductQuantityDetails);
                RaisePropertyChanged(() => MinimumQuantity);
                RaisePropertyChanged(() => BundleProduct);
            }
        }

        public WpVariation AllowedVariation
        {
            get => _allowedVariation;
            set
            {
                if (Equals(_allowedVariation, value)) return;

                _allowedVariation = value;

                RaisePropertyChanged(() => ProductWeight);
                RaisePropertyChanged(() => ProductVolume);
                RaisePropertyChanged(() => AllowedVariation);
            }
        }

        #region Public Properties

        /// <summary>
        /// A null variation yields 0 for weight and volume instead of throwing.
        /// </summary>
        public decimal ProductWeight => AllowedVariation?.Weight ?? 0;
        public decimal ProductVolume => AllowedVariation?.Volume ?? 0;
        public string BundleProductQuantityDetails => GetBundleProductQuantityString();
        /// <summary>
        /// A missing minimum quantity reads as 0, while a null BundleProduct throws.
        /// </summary>
        public decimal MinimumQuantity => BundleProduct.MinimumQuantity.GetValueOrDefault();
        public StockQuantityItemViewModel ProductStockQuantityItemViewModel
        {
            get => _productStockQuantityItemViewModel;
            set
            {
                if (Equals(_productStockQuantityItemViewModel, value)) return;

                _productStockQuantityItemViewModel = value;
                RaisePropertyChanged(() => ProductStockQuantityItemViewModel);
            }
        }

        #endregion

        /// <summary>
        /// For a minimum quantity of 2 and a product named Soap this yields "2 x Soap".
        /// </summary>
        public string GetBundleProductQuantityString() => $"{MinimumQuantity} x {BundleProduct.Product.Name}";

        /// <summary>
        /// Called only from the constructor, after AllowedVariation is assigned.
        /// </summary>
        private void UpdateProductStockQuantity()
        {
            // Without a variation there is no stock to show, so the stock view model stays unset.
            if (AllowedVariation == null) return;

            var productStockQuantity = _productIntegrityService.GetStockQuantity(AllowedVariation);
            // Reads BackordersAllowed directly, which is safe only after the null check above,
            // so AllowedVariation must be set before this runs.
            ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(productStockQuantity, AllowedVariation.BackordersAllowed,
                true, false, false, _sessionService, _settingsService);
        }
    }
}
