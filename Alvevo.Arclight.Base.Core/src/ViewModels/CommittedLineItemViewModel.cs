/*
 * Shows a read-only detail page for a line item that has already been committed, taking nearly
 * every value straight from the navigation parameter. Initialize copies the product's images and
 * any shipment details into observable collections, then sets price visibility from the parameter
 * before handing off to the base class. The expression-bodied properties are computed on each read
 * and raise no change notifications of their own.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class CommittedLineItemViewModel : BasePriceViewModel<CommittedLineItemParameter>
    {
        #region Private Members

        private bool _ShouldShowPrices;
        private ObservableCollection<ShipmentDetailItemViewModel> _ShipmentDetails = new ObservableCollection<ShipmentDetailItemViewModel>();
        private ObservableCollection<WpImage> _Images = new ObservableCollection<WpImage>();

        #endregion

        #region Properties

        public override string Title => AppResource.ItemDetails;

        public string ProductDisplayName => InitialParameter.ProductDisplayName;
        public string ProductSku => InitialParameter.ProductSku;
        public decimal ProductDiscountPercentage => InitialParameter.ProductDiscountPercentage;
        public decimal ProductRegularPrice => InitialParameter.ProductRegularPrice;
        public decimal ProductUnitPrice => InitialParameter.ProductUnitPrice;
        /// <summary>
        /// A discount is shown only when the user may view prices and the parameter marks the
        /// product as discounted.
        /// </summary>
        public bool IsProductDiscounted => CanViewPrice && InitialParameter.IsProductDiscounted;
        public string ProductAttributeOptionName => InitialParameter.ProductAttributeOptionName;
        public bool IsAttributeOptionVisible => InitialParameter.IsAttributeOptionVisible;
        public string ProductSelectedAttributeOption => InitialParameter.ProductSelectedAttributeOption;
        public decimal Quantity => InitialParameter.Quantity;
        public bool ShouldDisplayPriceInclusiveOfTax => InitialParameter.ShouldDisplayPriceInclusiveOfTax;
        /// <summary>
        /// The tax-inclusive total is chosen when prices display with tax; for example, with Total
        /// 100 and TaxInclusiveTotal 110, that case shows 110.
        /// </summary>
        public decimal Total => ShouldDisplayPriceInclusiveOfTax ? InitialParameter.TaxInclusiveTotal : InitialParameter.Total;
        public bool IsImagesVisible => Images.Count != 0;
        public string CurrencySymbol => InitialParameter.CurrencySymbol;
        /// <summary>
        /// A null or empty shipment list hides the shipping section, and Initialize checks this
        /// before copying.
        /// </summary>
        public bool IsShippingInfoVisible => InitialParameter.ShipmentDetails != null && InitialParameter.ShipmentDetails.Count != 0;

        public decimal ProductTaxInclusiveRegularPrice => InitialParameter.ProductTaxInclusiveRegularPrice;
        public decimal ProductTaxInclusiveUnitPrice => InitialParameter.ProductTaxInclusiveUnitPrice;

        #region ObservableCollection Properties

        public ObservableCollection<ShipmentDetailItemViewModel> ShipmentDetails
        {
            get { return _ShipmentDetails; }
            set
            {
                // Compares against the current collection read through the getter.
                if (Equals(ShipmentDetails, value))
                    return;

                _ShipmentDetails = value;
                RaisePropertyChanged(() => ShipmentDetails);
            }
        }

        public ObservableCollection<WpImage> Images
        {
            get { return _Images; }
            set
            {
                if (Equals(Images, value))
                    return;

                _Images = value;
                // IsImagesVisible is derived from the collection's count, so it is raised along
                // with Images whenever the collection is replaced.
                RaisePropertyChanged(() => IsImagesVisible);
                RaisePropertyChanged(() => Images);
            }
        }

        #endregion

        #region Visibility Properties

        public bool ShouldShowPrices
        {
            get { return _ShouldShowPrices; }
            // The private setter means this is set only from the parameter during Initialize.
            private set
            {
                if (_ShouldShowPrices == value)
                    return;

                _ShouldShowPrices = value;
                RaisePropertyChanged(() => ShouldShowPrices);
            }
        }

        #endregion

        #endregion

        #region Public Methods

        public override Task Initialize()
        {
            // Without a product the image list stays empty, which keeps IsImagesVisible false.
            if (InitialParameter.Product != null)
                Images = InitialParameter.Product.AllImages.ToObservableCollection();

            if (IsShippingInfoVisible)
                ShipmentDetails = InitialParameter.ShipmentDetails.ToObservableCollection();

            ShouldShowPrices = InitialParameter.IsShowingPrices;

            return base.Initialize();
        }

        #endregion
    }
}
