/*
 * Abstract bindable view model for one catalog product row shown in cart screens, filled from a
 * WpProduct when it is constructed. Each settable property raises a change notification only when
 * its value really changes, and it also raises any property computed from it, such as
 * IsImageVisible, HasBarcode or SelectedVariation. SelectedVariation is never stored: every read
 * asks the product integrity service, passing Product and the two visible-attribute fields. The
 * protected helpers copy the image, barcode and shelf of the current variation into the bound
 * properties. Subclasses supply ToCartItem, and the static helpers choose the add-to-cart icon
 * from the cart name.
 */
using System;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Logging;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.BindableObjects.ForCart
{
    /// <summary>
    /// Product View Model for BindableProperty,
    /// That's why we are NOT inheriting from <see cref="BaseViewModel"/>
    /// </summary>
    public abstract class BaseCatalogProductItemViewModel : BasePriceItemViewModel, IProductCatalogItem, IBoCatalogItemViewModel
    {
        /// <summary>
        /// Backing field for the service that resolves SelectedVariation, and the only way this
        /// class finds a variation.
        /// </summary>
        IProductIntegrityService _ProductIntegrity;
        protected IProductIntegrityService ProductIntegrity
        {
            get => _ProductIntegrity;
            set
            {
                if (Equals(_ProductIntegrity, value))
                    return;
                _ProductIntegrity = value;
                // SelectedVariation is computed through this service, so replacing the service
                // also tells bindings to read SelectedVariation again.
                RaisePropertyChanged(nameof(SelectedVariation));
                RaisePropertyChanged(nameof(ProductIntegrity));
            }
        }


        /// <summary>
        /// Starts as an empty collection, so a bound list gets an empty collection rather than null
        /// until the setter replaces it.
        /// </summary>
        ObservableCollection<UomConversionItem> _UomConversionItems = new ObservableCollection<UomConversionItem>();
        
        public BaseCatalogProductItemViewModel(WpProduct product, int branchId, WpUser selectedUser, 
            IProductIntegrityService productIntegrity, ISettingsService settings)
            : base(settings)
        {
            // This is assigned before Product because the Product setter raises SelectedVariation,
            // and reading SelectedVariation dereferences ProductIntegrity.
            ProductIntegrity = productIntegrity;
            SelectedUser = selectedUser;
            Product = product;
            // product is dereferenced directly here and below, so a null product throws during
            // construction.
            ProductSku = product.Sku;
            IsRepViewOnly = product.IsVisibleToRepOnly;
            BranchId = branchId;
            Id = product.Id;
            DisplayName = product.ProductDisplayName;
            // Starts with the small thumbnail. UpdateProductImage later replaces it with a medium
            // image.
            ImageUrl = product.GetSmallThumbnailImageUrl();
        }


        #region Properties

        int _Id;
        /// <summary>
        /// Product ID
        /// </summary>
        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id == value)
                    return;
                _Id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }
        
        string _DisplayName;
        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                if (string.Equals(_DisplayName, value))
                    return;
                _DisplayName = value;
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        string _ProductSku;
        public string ProductSku
        {
            get { return _ProductSku; }
            set
            {
                if (string.Equals(_ProductSku, value))
                    return;
                _ProductSku = value;
                RaisePropertyChanged(nameof(ProductSku));
            }
        }

        string _ImageUrl;
        public string ImageUrl
        {
            get { return _ImageUrl; }
            set
            {
                if (string.Equals(_ImageUrl, value))
                    return;
                _ImageUrl = value;
                RaisePropertyChanged(nameof(IsImageVisible));
                RaisePropertyChanged(nameof(ImageUrl));
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only URLs all hide the image. For example, "  " gives false.
        /// </summary>
        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        decimal _Quantity;
        /// <summary>
        /// decimal.Equals ignores trailing zeros in the scale, so changing 1m to 1.00m counts as
        /// equal and raises no notification.
        /// </summary>
        public decimal Quantity
        {
            get { return _Quantity; }
            set
            {
                // just check if they are equal
                if (decimal.Equals(_Quantity, value))
                    return;
                _Quantity = value;
                RaisePropertyChanged(nameof(Quantity));
            }
        }

        string _SelectedVisibleAttributeOption;
        public string SelectedVisibleAttributeOption
        {
            get { return _SelectedVisibleAttributeOption; }
            set
            {
                if (string.Equals(_SelectedVisibleAttributeOption, value))
                    return;

                _SelectedVisibleAttributeOption = value;
                // The selected option is one of the inputs of SelectedVariation, so bindings must
                // read the variation again.
                RaisePropertyChanged(nameof(SelectedVariation));
                RaisePropertyChanged(nameof(SelectedVisibleAttributeOption));
            }
        }

        string _VisibleAttributeOptionName;
        public string VisibleAttributeOptionName
        {
            get { return _VisibleAttributeOptionName; }
            set
            {
                if (string.Equals(_VisibleAttributeOptionName, value))
                    return;
                _VisibleAttributeOptionName = value;
                // The attribute name is the other input of SelectedVariation, besides the selected
                // option and Product.
                RaisePropertyChanged(nameof(SelectedVariation));
                RaisePropertyChanged(nameof(VisibleAttributeOptionName));
            }
        }
        
        public ObservableCollection<UomConversionItem> UomConversionItems
        {
            get { return _UomConversionItems; }
            set
            {
                // ObservableCollection does not override Equals, so this compares references.
                // Adding or removing items raises the collection's own events, not this property.
                if (Equals(UomConversionItems, value))
                    return;

                _UomConversionItems = value;

                RaisePropertyChanged(nameof(UomConversionItems));
            }
        }

        /// <summary>
        /// Set only in the constructor and fixed for the lifetime of the row.
        /// </summary>
        public int BranchId { get; }

        string _BatchNumber;
        public string BatchNumber
        {
            get { return _BatchNumber; }
            set
            {
                if (string.Equals(_BatchNumber, value))
                    return;
                _BatchNumber = value;
                RaisePropertyChanged(nameof(HasBatchNumber));
                RaisePropertyChanged(nameof(BatchNumber));
            }
        }

        /// <summary>
        /// Uses IsNullOrEmpty, unlike IsImageVisible, so a whitespace-only batch number such as " "
        /// still counts as present.
        /// </summary>
        public bool HasBatchNumber => !string.IsNullOrEmpty(BatchNumber);

        string _Barcode;
        public string Barcode
        {
            get { return _Barcode; }
            set
            {
                if (string.Equals(_Barcode, value))
                    return;
                _Barcode = value;
                RaisePropertyChanged(nameof(HasBarcode));
                RaisePropertyChanged(nameof(Barcode));
            }
        }

        public bool HasBarcode => !string.IsNullOrEmpty(Barcode);

        string _VariationShelf;
        public string VariationShelf
        {
            get { return _VariationShelf; }
            set
            {
                if (string.Equals(_VariationShelf, value))
                    return;
                _VariationShelf = value;
                RaisePropertyChanged(nameof(HasVariationShelf));
                RaisePropertyChanged(nameof(VariationShelf));
            }
        }

        public bool HasVariationShelf => !string.IsNullOrEmpty(VariationShelf);

        bool _IsRepViewOnly;
        public bool IsRepViewOnly
        {
            get => _IsRepViewOnly;
            set
            {
                if (_IsRepViewOnly == value)
                    return;
                _IsRepViewOnly = value;
                RaisePropertyChanged(nameof(IsRepViewOnly));
            }
        }

        WpProduct _Product;
        public WpProduct Product
        {
            get => _Product;
            set
            {
                if (Equals(_Product, value))
                    return;
                _Product = value;
                // A different product can resolve to a different variation, so SelectedVariation
                // is raised along with Product.
                RaisePropertyChanged(nameof(SelectedVariation));
                RaisePropertyChanged(nameof(Product));
            }
        }

        public WpUser SelectedUser { get; }

        /// <summary>
        /// Computed again on every read from Product, VisibleAttributeOptionName and
        /// SelectedVisibleAttributeOption. It can be null, which the helpers below handle with ?.
        /// </summary>
        public WpVariation SelectedVariation
        {
            get
            {
                return ProductIntegrity.GetSelectedVariation(Product,
                    VisibleAttributeOptionName,
                    SelectedVisibleAttributeOption);
            }
        }

        #endregion Properties


        /// <summary>
        /// The medium image of the variation is preferred, and the product's medium image is the
        /// fallback. SelectedVariation is null-checked here, as in
        /// UpdateProductBarcodeAndVariationShelf.
        /// </summary>
        protected virtual void UpdateProductImage()
        {
            // try variation's medium url first
            // fallback to the parent one
            var vImageUrl = SelectedVariation?.GetMediumThumbnailImageUrl();

            // A null or empty variation URL, including the case where no variation is selected,
            // falls through to the product's image.
            if (!string.IsNullOrEmpty(vImageUrl))
            {
                ImageUrl = vImageUrl;
                return;
            }

            // The fallback reads the product's medium thumbnail directly from Product.
            ImageUrl = Product.GetMediumThumbnailImageUrl();
        }

        protected void UpdateProductBarcodeAndVariationShelf()
        {
            // When no variation is selected, null is passed to BarcodeUtil.Normalize. Reading
            // SelectedVariation twice runs the service lookup twice.
            Barcode = BarcodeUtil.Normalize(SelectedVariation?.Barcode);
            // A null shelf makes HasVariationShelf false through the setter's notification.
            VariationShelf = SelectedVariation?.VariationShelf;
        }


        /// <summary>
        /// Each concrete row builds its own cart line from its current state.
        /// </summary>
        public abstract CartLineItem ToCartItem();


        #region Statics


        /// <summary>
        /// Returns one of two icon-font glyph strings, chosen only by whether the container is the
        /// minimum-stock-holding cart.
        /// </summary>
        internal static string GetAddToCartIcon(IAddToCartContainer source)
        {
            var icon = IsMinimumStockHoldingCart(source)
                ? "\uE937"
                : "\uE84E";
            return icon;
        }

        internal static bool IsMinimumStockHoldingCart(IAddToCartContainer source)
        {
            // A null CartName becomes "" and never matches. Surrounding spaces and letter case are
            // ignored, so " minimumstockholdingcartname " matches.
            return (source.CartName ?? "").Trim()
                .Equals("MinimumStockHoldingCartName", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
