/*
 * Backs the screen for editing one sales-return line in a cart. The constructor copies a
 * CartLineItem into bindable properties, the user changes quantity, unit of measure, serial or
 * batch, reason, destination branch, remark and possibly price, and
 * RefreshAndUpdatePriceAndQuantityCartLineItem writes those values back onto the same
 * CartLineItem. SalesReturnValidationMode decides whether quantity is capped by the amount still
 * returnable on a bound document, and IsBypassingDocumentBinding lifts that cap and allows
 * editing. Most setters also raise change notifications for the computed properties and commands
 * that read them, so the view asks again for Total, visibility flags and can-execute states. Price
 * edits go through ILineItemPriceExecutor while the parent cart's item subscriptions are paused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.EditSalesReturnItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Xamarin.Forms;
using CartViewModel = Alvevo.Arclight.Base.Core.ViewModels.CartViewModel;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class EditSalesReturnCartItemViewModel : BaseItemViewModel, ILineItemViewModel
    {
        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly ICartService _cartService;
        private readonly ISettingsService _settings;
        private readonly IProductIntegrityService _productIntegrity;
        /// <summary>
        /// Receives this view model itself in EditPriceRequestAsync and may change its prices
        /// there, before the totals and discount text are raised again.
        /// </summary>
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;

        /// <summary>
        /// Kept only as a reference for the caller; nothing in this class reads it after the
        /// constructor stores it.
        /// </summary>
        private CartItemViewModel _initialCartItemViewModel;
        private CartLineItem _cartLineItem;
        private CartViewModel _parent;
        private SalesReturnValidationMode _salesReturnValidationMode;
        private EditSalesReturnMode _editSalesReturnMode;
        private string _confirmButtonText;
        private string _documentNumber;
        private bool _isDiscounted;
        private bool _isPriceVisible;
        private bool _isPriceEdited;
        private bool _showPrice;
        private bool _showDocumentBasedPrice;
        private bool _isEditUnitPriceVisible;
        private decimal _unitPriceBasedOnDocument;
        private decimal _productTaxInclusiveRegularPrice;
        private decimal _productRegularPrice;
        private decimal _productTaxInclusiveUnitPrice;
        private string _productSku;
        private string _productDisplayName;
        private decimal _productUnitPrice;
        private string _imageUrl;
        private decimal _quantity;
        /// <summary>
        /// Starts empty and is only appended to, once per attribute option, by
        /// SetUomAfterInitializedProductAttributeOptions; SelectUom walks it so that only the
        /// chosen entry stays checked.
        /// </summary>
        private ObservableCollection<EditSalesReturnUomItemViewModel> _editSalesReturnUomItemViewModels = new ObservableCollection<EditSalesReturnUomItemViewModel>();
        private IList<string> _productAttributeOptions;
        private string _productSelectedAttributeOption;
        private string _productAttributeOptionName;
        private string _cartName;
        private IList<string> _returnReasons;
        private string _returnReason;
        private IList<string> _branches;
        /// <summary>
        /// Pairs of branch id and name. ToLocation holds only the name, and
        /// RefreshAndUpdatePriceAndQuantityCartLineItem looks the name up here to rebuild the pair
        /// it stores on the line item.
        /// </summary>
        private IList<KeyValuePair<int, string>> _branchesWithIds;
        private string _toLocation;
        private string _remark;
        private string _batchNumber;
        private string _serialNumber;
        private bool _canProceed;
        private decimal _returnedAmount;
        private decimal _remainingAmount;
        private bool _isBypassingDocumentBinding;
        private bool _shouldDisableUomSelection;
        private ReturnCountMode _returnCountMode;
        /// <summary>
        /// Starts as an empty list rather than null, so IsProductDiscounted is false and
        /// DiscountText has a list to read before initialisation runs.
        /// </summary>
        private IList<Discount> _discounts = new List<Discount>();
        private bool _isPriceChangedDisabled;
        private WpProduct _product;
        private decimal _productBaseUnitPrice;
        private decimal _productDiscountPercentage;
        private decimal? _compositeDiscountPercentage;
        private WpVariation _selectedVariation;
        private LineItemStatus _status;
        private string _taxClass;
        private decimal _taxRate;
        private bool _isPartOfMixedSkuGroup;
        private bool _isPriceApprovalNeeded;
        private bool _isPurchaseLimitApprovalNeeded;
        private bool _isEditMode;
        private TradeAgreementValidationModel _tradeAgreementValidationModel;
        private PriceApprovalType _priceApprovalType;
        private PriceApprovalStatusModel _priceApprovalStatus;

        public EditSalesReturnCartItemViewModel(
            IBarcodeScannerService barcodeScanner,
            ISettingsService settings,
            ILineItemPriceExecutor lineItemPriceExecutor,
            IProductIntegrityService productIntegrityService,
            ICartService cartService,
            string cartName,
            WpUser sessionCurrentUser,
            CartLineItem cartLineItem,
            IList<string> returnReasons,
            IList<string> branchNames,
            IList<KeyValuePair<int, string>> branchesWithIds,
            bool shouldDisableUomSelection,
            bool canViewPrice = false,
            SalesReturnValidationMode salesReturnMode = SalesReturnValidationMode.None,
            CartItemViewModel cartItemViewModel = null,
            bool cannotEditPrice = false,
            CartViewModel parent = null
        )
        {
            // Services, the source view model, the line item and the cart name are stored before
            // the null check. A view model built with a null line item still has these, but every
            // other property keeps its default and no change handlers are registered.
            _barcodeScanner = barcodeScanner;
            _cartService = cartService;
            _settings = settings;
            _productIntegrity = productIntegrityService;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            InitialCartItemViewModel = cartItemViewModel;
            CartLineItem = cartLineItem;
            CartName = cartName;

            if (cartLineItem == null)
                return;

            // Init ViewModel Data
            if (returnReasons != null)
                ReturnReasons = returnReasons;

            // Branch ids are taken only together with branch names: when branchNames is null,
            // BranchesWithIds stays null even if branchesWithIds was passed.
            if (branchNames != null)
            {
                Branches = branchNames;
                BranchesWithIds = branchesWithIds;
            }

            // Parent, ShowPrice, SalesReturnValidationMode and ShouldDisableUomSelection are set
            // before InitialiseViewModelProperties because it reads the mode to load the document
            // price, and reads ShowPrice for ShowDocumentBasedPrice and for whether price editing
            // is offered.
            Parent = parent;
            ShowPrice = canViewPrice;
            SalesReturnValidationMode = salesReturnMode;
            ShouldDisableUomSelection = shouldDisableUomSelection;
            InitialiseViewModelProperties(cartLineItem, sessionCurrentUser, cannotEditPrice);
            UpdateConfirmButtonText();

            // Perform OnChanged actions
            this.OnChanged(() => Quantity, () =>
            {
                // In document-binding mode without bypass, the quantity is capped at what remains
                // returnable and never drops below 1. With RemainingAmount 3, entering 5 becomes
                // 3; entering 0 becomes 1. The confirm text is rebuilt afterwards so it shows the
                // corrected count.
                if (IsDocumentBindingMode && !IsBypassingDocumentBinding && Quantity > RemainingAmount)
                    Quantity = RemainingAmount;

                if (Quantity < 1)
                    Quantity = 1;

                UpdateConfirmButtonText();
            });

            // The confirm text leaves out the count in serial-number mode, so switching mode must
            // rebuild it as well.
            this.OnChanged(() => ReturnCountMode, UpdateConfirmButtonText);
        }

        /// <summary>
        /// Sets no services, so members that read _settings or _productIntegrity, such as
        /// IsSerialNumberModeEnabled, IsAddRemarkVisible or DiscountText, depend on the full
        /// constructor having run.
        /// </summary>
        public EditSalesReturnCartItemViewModel()
        {
        }

        public CartItemViewModel InitialCartItemViewModel
        {
            get => _initialCartItemViewModel;
            set
            {
                if (Equals(_initialCartItemViewModel, value))
                    return;

                _initialCartItemViewModel = value;
                RaisePropertyChanged(() => InitialCartItemViewModel);
            }
        }

        public CartLineItem CartLineItem
        {
            get => _cartLineItem;
            set
            {
                if (Equals(_cartLineItem, value))
                    return;

                _cartLineItem = value;
                // IsComplexItem and the serial and batch flags read CartLineItem.Product, so they
                // and the two commands guarded by those flags are raised whenever the line item is
                // replaced.
                RaisePropertyChanged(() => IsComplexItem);
                RaisePropertyChanged(() => IsSerialNumberModeEnabled);
                RaisePropertyChanged(() => SelectSerialNumberReturnCountModeCommand);
                RaisePropertyChanged(() => IsBatchModeEnabled);
                RaisePropertyChanged(() => SelectBatchReturnCountModeCommand);
                RaisePropertyChanged(() => CartLineItem);
            }
        }

        public CartViewModel Parent
        {
            get => _parent;
            set
            {
                if (Equals(_parent, value))
                    return;

                _parent = value;
                RaisePropertyChanged(() => Parent);
            }
        }

        public SalesReturnValidationMode SalesReturnValidationMode
        {
            get => _salesReturnValidationMode;
            set
            {
                if (_salesReturnValidationMode == value)
                    return;

                _salesReturnValidationMode = value;
                // Every flag below reads SalesReturnValidationMode, directly or through
                // IsDocumentBindingMode, so all are raised when the mode changes.
                RaisePropertyChanged(() => IsDocumentBindingMode);
                RaisePropertyChanged(() => IsEditable);
                RaisePropertyChanged(() => IsReturnRemainVisible);
                RaisePropertyChanged(() => IsAddingQuantityEnabled);
                RaisePropertyChanged(() => AddQuantityCommand);
                RaisePropertyChanged(() => IsUomSelectionVisible);
                RaisePropertyChanged(() => ShowProductBasedPrice);
                RaisePropertyChanged(() => SalesReturnValidationMode);
            }
        }

        public EditSalesReturnMode EditSalesReturnMode
        {
            get => _editSalesReturnMode;
            set
            {
                if (_editSalesReturnMode == value)
                    return;

                _editSalesReturnMode = value;
                // The two tab flags are computed from this mode, so they are raised along with it.
                RaisePropertyChanged(() => IsOverviewTab);
                RaisePropertyChanged(() => IsAttachmentAndRemarkTab);
                RaisePropertyChanged(() => EditSalesReturnMode);
            }
        }

        public string ConfirmButtonText
        {
            get => _confirmButtonText;
            set
            {
                if (string.Equals(_confirmButtonText, value))
                    return;

                _confirmButtonText = value;
                RaisePropertyChanged(() => ConfirmButtonText);
            }
        }

        public bool IsOverviewTab => EditSalesReturnMode == EditSalesReturnMode.Overview;

        public bool IsAttachmentAndRemarkTab => EditSalesReturnMode == EditSalesReturnMode.AttachmentAndRemark;

        public bool IsDocumentBindingMode => SalesReturnValidationMode == SalesReturnValidationMode.DocumentBinding;

        /// <summary>
        /// Comes down to "not bound to a document, or bound but bypassing". Only a bound line
        /// without bypass is read-only.
        /// </summary>
        public bool IsEditable => (!IsDocumentBindingMode || (IsDocumentBindingMode && IsBypassingDocumentBinding));

        /// <summary>
        /// Serial-number and batch counting are offered only when the stock settings turn them on
        /// and the product is neither composite nor bundle.
        /// </summary>
        public bool IsSerialNumberModeEnabled => _settings.CloudSettings.SettingsStock.EnableSerialNumber && !IsComplexItem;

        public bool IsBatchModeEnabled => _settings.CloudSettings.SettingsStock.EnableBatching && !IsComplexItem;

        /// <summary>
        /// The remaining-to-return figure is hidden as soon as a serial number is entered, even in
        /// a bound document, because a serial return counts as a single unit.
        /// </summary>
        public bool IsReturnRemainVisible => IsDocumentBindingMode && !IsBypassingDocumentBinding && !HasSerialNumber;

        public bool IsAddRemarkVisible => _settings.CloudSettings.SettingsCart.EnableCartLineItemRemarkEdit;

        /// <summary>
        /// Reads CartLineItem.Product, so it needs a non-null line item with a product; it feeds
        /// the serial and batch flags above.
        /// </summary>
        public bool IsComplexItem => CartLineItem.Product.IsComposite || CartLineItem.Product.IsBundle;

        public bool IsAddToLocationVisible => _settings.CloudSettings.SettingsCart.EnableCartLineItemToLocationEdit;

        public bool IsAddReturnReasonVisible => _settings.CloudSettings.SettingsCart.EnableCartLineItemReturnReasonEdit;

        /// <summary>
        /// The attachment-and-remark tab is reachable when at least one of remark, destination
        /// location or return reason editing is turned on; ViewAttachmentAndRemarkTabCommand uses
        /// this as its can-execute.
        /// </summary>
        public bool IsAttachmentAndRemarkVisible => IsAddRemarkVisible || IsAddToLocationVisible || IsAddReturnReasonVisible;

        /// <summary>
        /// In a bound document without bypass, adding is allowed only while one more unit still
        /// fits. With RemainingAmount 3, Quantity 2 allows adding (3 &lt;= 3) but Quantity 3 does
        /// not.
        /// </summary>
        public bool IsAddingQuantityEnabled => ((IsDocumentBindingMode && Quantity + 1m <= RemainingAmount) || IsBypassingDocumentBinding || !IsDocumentBindingMode);

        /// <summary>
        /// Enabled down to Quantity 1, since 1 - 1 = 0 still passes; stepping to 0 is then raised
        /// back to 1 by the Quantity handler.
        /// </summary>
        public bool IsSubtractingQuantityEnabled => (Quantity - 1m >= 0m);

        public string DocumentNumber
        {
            get => _documentNumber;
            set
            {
                if (string.Equals(_documentNumber, value))
                    return;

                _documentNumber = value;
                RaisePropertyChanged(() => DocumentNumber);
            }
        }

        public bool IsDiscounted
        {
            get => _isDiscounted;
            set
            {
                if (_isDiscounted == value)
                    return;

                _isDiscounted = value;
                RaisePropertyChanged(() => IsDiscounted);
            }
        }

        public bool IsPriceVisible
        {
            get => _isPriceVisible;
            set
            {
                if (_isPriceVisible == value)
                    return;

                _isPriceVisible = value;
                RaisePropertyChanged(() => IsPriceVisible);
            }
        }

        /// <summary>
        /// Total picks its formula based on this flag, so Total is raised with it.
        /// </summary>
        public bool IsPriceEdited
        {
            get => _isPriceEdited;
            set
            {
                if (_isPriceEdited == value)
                    return;

                _isPriceEdited = value;
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => IsPriceEdited);
            }
        }

        public bool ShowPrice
        {
            get => _showPrice;
            set
            {
                if (_showPrice == value)
                    return;

                _showPrice = value;
                RaisePropertyChanged(() => ShowPrice);
            }
        }

        public bool ShowProductBasedPrice => SalesReturnValidationMode == SalesReturnValidationMode.NoneWithPrice;

        /// <summary>
        /// Also one of Total's branch conditions, hence the Total notification.
        /// </summary>
        public bool ShowDocumentBasedPrice
        {
            get => _showDocumentBasedPrice;
            set
            {
                if (_showDocumentBasedPrice == value)
                    return;

                _showDocumentBasedPrice = value;
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => ShowDocumentBasedPrice);
            }
        }

        /// <summary>
        /// Chooses whether Total multiplies the tax-inclusive unit price or the plain unit price.
        /// </summary>
        public bool ShouldDisplayPriceInclusiveOfTax => _settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;

        public bool IsProductDiscounted => !Discounts.IsNullOrEmpty();

        public bool IsEditUnitPriceVisible
        {
            get => _isEditUnitPriceVisible;
            set
            {
                if (_isEditUnitPriceVisible == value)
                    return;

                _isEditUnitPriceVisible = value;
                RaisePropertyChanged(() => EditUnitPriceCommand);
                RaisePropertyChanged(() => IsEditUnitPriceVisible);
            }
        }

        /// <summary>
        /// Formats the discount list through the product integrity service using the current
        /// currency symbol, the discounts and the default percentage derived from regular and unit
        /// price.
        /// </summary>
        public string DiscountText => _productIntegrity.GetDiscountListText(this.CurrencySymbol, this.Discounts, this.DefaultDiscountPercentage, null);

        /// <summary>
        /// Recomputed from ProductRegularPrice and ProductUnitPrice on every read, which is why
        /// both of their setters raise it together with DiscountText.
        /// </summary>
        public decimal DefaultDiscountPercentage => _productIntegrity.CalculateDefaultDiscountPercentage(this.ProductRegularPrice, this.ProductUnitPrice);

        public decimal UnitPriceBasedOnDocument
        {
            get => _unitPriceBasedOnDocument;
            set
            {
                if (decimal.Equals(_unitPriceBasedOnDocument, value))
                    return;

                _unitPriceBasedOnDocument = value;
                // Total returns this value directly in document-price mode, so a change must raise
                // Total.
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => UnitPriceBasedOnDocument);
            }
        }

        public decimal ProductTaxInclusiveRegularPrice
        {
            get => _productTaxInclusiveRegularPrice;
            set
            {
                if (decimal.Equals(_productTaxInclusiveRegularPrice, value))
                    return;

                _productTaxInclusiveRegularPrice = value;
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
            }
        }

        public decimal ProductRegularPrice
        {
            get => _productRegularPrice;
            set
            {
                if (decimal.Equals(_productRegularPrice, value))
                    return;

                _productRegularPrice = value;
                // The default discount percentage and its text are derived from this price, so
                // both are raised here.
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        public decimal ProductTaxInclusiveUnitPrice
        {
            get => _productTaxInclusiveUnitPrice;
            set
            {
                if (decimal.Equals(_productTaxInclusiveUnitPrice, value))
                    return;

                _productTaxInclusiveUnitPrice = value;
                // Total multiplies this price when prices are displayed inclusive of tax.
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
            }
        }

        public string CurrencySymbol => _settings.CurrencySymbol;

        public string ProductSku
        {
            get => _productSku;
            set
            {
                if (string.Equals(_productSku, value))
                    return;

                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }

        public string ProductDisplayName
        {
            get => _productDisplayName;
            set
            {
                if (string.Equals(_productDisplayName, value))
                    return;

                _productDisplayName = value;
                RaisePropertyChanged(() => ProductDisplayName);
            }
        }

        public decimal ProductUnitPrice
        {
            get => _productUnitPrice;
            set
            {
                if (decimal.Equals(_productUnitPrice, value))
                    return;

                _productUnitPrice = value;
                // Feeds DefaultDiscountPercentage, DiscountText and, when tax-exclusive display is
                // used, Total, so all three are raised.
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }

        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                if (string.Equals(_imageUrl, value))
                    return;

                _imageUrl = value;
                RaisePropertyChanged(() => IsImageVisible);
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        /// <summary>
        /// Whitespace-only URLs count as no image.
        /// </summary>
        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        public decimal Quantity
        {
            get => _quantity;
            set
            {
                if (decimal.Equals(_quantity, value))
                    return;

                _quantity = value;
                // The add and subtract flags and their commands depend on the quantity, so they
                // are raised with it so the buttons re-evaluate.
                RaisePropertyChanged(() => IsAddingQuantityEnabled);
                RaisePropertyChanged(() => AddQuantityCommand);
                RaisePropertyChanged(() => IsSubtractingQuantityEnabled);
                RaisePropertyChanged(() => SubtractQuantityCommand);
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => Quantity);
            }
        }

        public ObservableCollection<EditSalesReturnUomItemViewModel> EditSalesReturnUomItemViewModels
        {
            get => _editSalesReturnUomItemViewModels;
            set
            {
                // Compares by reference, so assigning a new collection always raises even when its
                // items are the same.
                if (Equals(EditSalesReturnUomItemViewModels, value))
                    return;

                _editSalesReturnUomItemViewModels = value;
                RaisePropertyChanged(() => EditSalesReturnUomItemViewModels);
            }
        }

        public IList<string> ProductAttributeOptions
        {
            get => _productAttributeOptions;
            set
            {
                if (Equals(ProductAttributeOptions, value))
                    return;

                _productAttributeOptions = value;
                RaisePropertyChanged(() => ProductAttributeOptions);
            }
        }

        public string ProductSelectedAttributeOption
        {
            get => _productSelectedAttributeOption;
            set
            {
                if (string.Equals(_productSelectedAttributeOption, value))
                    return;

                _productSelectedAttributeOption = value;
                RaisePropertyChanged(() => ProductSelectedAttributeOption);
            }
        }

        public string ProductAttributeOptionName
        {
            get => _productAttributeOptionName;
            set
            {
                if (string.Equals(_productAttributeOptionName, value))
                    return;

                _productAttributeOptionName = value;
                RaisePropertyChanged(() => ProductAttributeOptionName);
            }
        }

        public string CartName
        {
            get => _cartName;
            set
            {
                if (string.Equals(_cartName, value))
                    return;

                _cartName = value;
                RaisePropertyChanged(() => CartName);
            }
        }

        public IList<string> ReturnReasons
        {
            get => _returnReasons;
            set
            {
                if (Equals(ReturnReasons, value))
                    return;

                _returnReasons = value;
                RaisePropertyChanged(() => ReturnReasons);
            }
        }

        public string ReturnReason
        {
            get => _returnReason;
            set
            {
                if (string.Equals(_returnReason, value))
                    return;

                _returnReason = value;
                RaisePropertyChanged(() => ReturnReason);
            }
        }

        public IList<string> Branches
        {
            get => _branches;
            set
            {
                if (Equals(Branches, value))
                    return;

                _branches = value;
                RaisePropertyChanged(() => Branches);
            }
        }

        public IList<KeyValuePair<int, string>> BranchesWithIds
        {
            get => _branchesWithIds;
            set
            {
                if (Equals(BranchesWithIds, value))
                    return;

                _branchesWithIds = value;
                RaisePropertyChanged(() => BranchesWithIds);
            }
        }

        public string ToLocation
        {
            get => _toLocation;
            set
            {
                if (string.Equals(_toLocation, value))
                    return;

                _toLocation = value;
                RaisePropertyChanged(() => ToLocation);
            }
        }

        public string Remark
        {
            get => _remark;
            set
            {
                if (string.Equals(_remark, value))
                    return;

                _remark = value;
                RaisePropertyChanged(() => Remark);
            }
        }

        public string BatchNumber
        {
            get => _batchNumber;
            set
            {
                if (string.Equals(_batchNumber, value))
                    return;

                _batchNumber = value;
                RaisePropertyChanged(() => BatchNumber);
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value))
                    return;

                _serialNumber = value;
                RaisePropertyChanged(() => HasSerialNumber);
                RaisePropertyChanged(() => IsReturnRemainVisible);
                RaisePropertyChanged(() => SerialNumber);
            }
        }

        public decimal Total
        {
            get
            {
                // With an edited price, without document pricing, or when bypassing, Total is unit
                // price times count, and the count is fixed at 1 in serial-number mode. With a
                // unit price of 10, a tax-inclusive price of 11, inclusive display and Quantity 4,
                // Sku mode gives 44 and serial mode gives 11. Otherwise the document's
                // UnitPriceBasedOnDocument is returned as it is, without multiplying by quantity.
                if (IsPriceEdited || !ShowDocumentBasedPrice || IsBypassingDocumentBinding)
                    return (ShouldDisplayPriceInclusiveOfTax ? ProductTaxInclusiveUnitPrice : ProductUnitPrice) * (ReturnCountMode == ReturnCountMode.SerialNumber ? 1 : Quantity);
                else
                    return UnitPriceBasedOnDocument;
            }
        }

        public bool CanProceed
        {
            get => _canProceed;
            set
            {
                if (_canProceed == value)
                    return;

                _canProceed = value;
                RaisePropertyChanged(() => CanProceed);
            }
        }

        /// <summary>
        /// Null and empty both mean no serial number; RemoveSerialNumberCommand and
        /// ReevaluateAndUpdateViewModel clear it by setting an empty string.
        /// </summary>
        public bool HasSerialNumber => !string.IsNullOrEmpty(SerialNumber);

        public decimal ReturnedAmount
        {
            get => _returnedAmount;
            set
            {
                if (decimal.Equals(_returnedAmount, value))
                    return;

                _returnedAmount = value;
                RaisePropertyChanged(() => ReturnedAmount);
            }
        }

        public decimal RemainingAmount
        {
            get => _remainingAmount;
            set
            {
                if (decimal.Equals(_remainingAmount, value))
                    return;

                _remainingAmount = value;
                // The add-quantity limit is measured against this value, so the flag and its
                // command are raised when it changes.
                RaisePropertyChanged(() => IsAddingQuantityEnabled);
                RaisePropertyChanged(() => AddQuantityCommand);
                RaisePropertyChanged(() => RemainingAmount);
            }
        }

        public bool IsBypassingDocumentBinding
        {
            get => _isBypassingDocumentBinding;
            set
            {
                if (_isBypassingDocumentBinding == value)
                    return;

                // Bypassing turns editing on, hides the remaining figure, lifts the quantity cap,
                // switches Total to the unit-price formula and can show the unit-of-measure
                // picker, so all of those are raised.
                _isBypassingDocumentBinding = value;
                RaisePropertyChanged(() => IsEditable);
                RaisePropertyChanged(() => IsReturnRemainVisible);
                RaisePropertyChanged(() => IsAddingQuantityEnabled);
                RaisePropertyChanged(() => AddQuantityCommand);
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => IsUomSelectionVisible);
                RaisePropertyChanged(() => IsBypassingDocumentBinding);
            }
        }

        public bool ShouldDisableUomSelection
        {
            get => _shouldDisableUomSelection;
            set
            {
                if (_shouldDisableUomSelection == value)
                    return;

                _shouldDisableUomSelection = value;
                RaisePropertyChanged(() => IsUomSelectionVisible);
                RaisePropertyChanged(() => ShouldDisableUomSelection);
            }
        }

        /// <summary>
        /// The unit-of-measure picker shows only when it is not disabled and the line is either
        /// unbound or bypassing its document.
        /// </summary>
        public bool IsUomSelectionVisible => !ShouldDisableUomSelection && (!IsDocumentBindingMode || IsBypassingDocumentBinding);

        public ReturnCountMode ReturnCountMode
        {
            get => _returnCountMode;
            set
            {
                if (_returnCountMode == value)
                    return;

                _returnCountMode = value;
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => ReturnCountMode);
            }
        }

        /// <summary>
        /// Each read builds a new Command. Raising a change for this property makes a binding read
        /// it again and get a command whose can-execute check sees the current
        /// IsAddingQuantityEnabled.
        /// </summary>
        public ICommand AddQuantityCommand => new Command(() =>
        {
            AddQuantity();
        }, () => IsAddingQuantityEnabled);

        public ICommand SubtractQuantityCommand => new Command(() =>
        {
            SubtractQuantity();
        }, () => IsSubtractingQuantityEnabled);

        public ICommand ViewOverviewTabCommand => new Command(() =>
        {
            EditSalesReturnMode = EditSalesReturnMode.Overview;
        });

        public ICommand ViewAttachmentAndRemarkTabCommand => new Command(() =>
        {
            EditSalesReturnMode = EditSalesReturnMode.AttachmentAndRemark;
        }, () => IsAttachmentAndRemarkVisible);

        public ICommand SelectSkuReturnCountModeCommand => new Command(() =>
        {
            ReturnCountMode = ReturnCountMode.Sku;
        });

        /// <summary>
        /// Batch and serial selection are guarded by the settings flags above; Sku selection has no
        /// guard.
        /// </summary>
        public ICommand SelectBatchReturnCountModeCommand => new Command(() =>
        {
            ReturnCountMode = ReturnCountMode.Batch;
        },
        () => IsBatchModeEnabled);

        public ICommand SelectSerialNumberReturnCountModeCommand => new Command(() =>
        {
            ReturnCountMode = ReturnCountMode.SerialNumber;
        },
        () => IsSerialNumberModeEnabled);

        /// <summary>
        /// Setting an empty string makes HasSerialNumber false and brings the remaining-to-return
        /// figure back in a bound document.
        /// </summary>
        public ICommand RemoveSerialNumberCommand => new Command(() =>
        {
            SerialNumber = string.Empty;
        });

        /// <summary>
        /// The async lambda is fire-and-forget from the command's point of view; the scanned value
        /// lands in SerialNumber when the scan completes.
        /// </summary>
        public ICommand ScanWithBarcodeScannerCommand => new Command(async () =>
        {
            await ScanBarcodeAsync();
        });

        /// <summary>
        /// Offered only when SetIsEditUnitPriceVisible has turned on IsEditUnitPriceVisible, whose
        /// setter raises this command so its can-execute is refreshed.
        /// </summary>
        public ICommand EditUnitPriceCommand => new Command(async () =>
        {
            await EditPriceRequestAsync();
        }, () => IsEditUnitPriceVisible);

        public IList<Discount> Discounts
        {
            get => _discounts;
            set
            {
                if (Equals(Discounts, value))
                    return;

                _discounts = value;
                // Whether the product counts as discounted and how the discounts are worded both
                // depend on this list.
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => Discounts);
            }
        }

        public bool IsPriceChangedDisabled
        {
            get => _isPriceChangedDisabled;
            set
            {
                if (_isPriceChangedDisabled == value)
                    return;

                _isPriceChangedDisabled = value;
                RaisePropertyChanged(() => IsPriceChangedDisabled);
            }
        }

        public WpProduct Product
        {
            get => _product;
            set
            {
                if (Equals(_product, value))
                    return;

                _product = value;
                RaisePropertyChanged(() => Product);
            }
        }

        public decimal ProductBaseUnitPrice
        {
            get => _productBaseUnitPrice;
            set
            {
                if (decimal.Equals(_productBaseUnitPrice, value))
                    return;

                _productBaseUnitPrice = value;
                RaisePropertyChanged(() => ProductBaseUnitPrice);
            }
        }

        public decimal ProductDiscountPercentage
        {
            get => _productDiscountPercentage;
            set
            {
                if (decimal.Equals(_productDiscountPercentage, value))
                    return;

                _productDiscountPercentage = value;
                RaisePropertyChanged(() => ProductDiscountPercentage);
            }
        }

        public decimal? CompositeDiscountPercentage
        {
            get => _compositeDiscountPercentage;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null and a value as different,
                // so clearing or setting the percentage raises correctly.
                if (Nullable.Equals(CompositeDiscountPercentage, value))
                    return;

                _compositeDiscountPercentage = value;
                RaisePropertyChanged(() => CompositeDiscountPercentage);
            }
        }

        public WpVariation SelectedVariation
        {
            get => _selectedVariation;
            set
            {
                if (Equals(_selectedVariation, value))
                    return;

                _selectedVariation = value;
                RaisePropertyChanged(() => SelectedVariation);
            }
        }

        public LineItemStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;

                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public string TaxClass
        {
            get => _taxClass;
            set
            {
                if (string.Equals(_taxClass, value))
                    return;

                _taxClass = value;
                RaisePropertyChanged(() => TaxClass);
            }
        }

        public decimal TaxRate
        {
            get => _taxRate;
            set
            {
                if (decimal.Equals(_taxRate, value))
                    return;

                _taxRate = value;
                RaisePropertyChanged(() => TaxRate);
            }
        }

        public bool IsPartOfMixedSkuGroup
        {
            get => _isPartOfMixedSkuGroup;
            set
            {
                if (_isPartOfMixedSkuGroup == value)
                    return;

                _isPartOfMixedSkuGroup = value;
                RaisePropertyChanged(() => IsPartOfMixedSkuGroup);
            }
        }

        public bool IsPriceApprovalNeeded
        {
            get => _isPriceApprovalNeeded;
            set
            {
                if (_isPriceApprovalNeeded == value)
                    return;

                _isPriceApprovalNeeded = value;
                RaisePropertyChanged(() => IsPriceApprovalNeeded);
            }
        }

        public bool IsPurchaseLimitApprovalNeeded
        {
            get => _isPurchaseLimitApprovalNeeded;
            set
            {
                if (_isPurchaseLimitApprovalNeeded == value)
                    return;

                _isPurchaseLimitApprovalNeeded = value;
                RaisePropertyChanged(() => IsPurchaseLimitApprovalNeeded);
            }
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                if (_isEditMode == value)
                    return;

                _isEditMode = value;
                RaisePropertyChanged(() => IsEditMode);
            }
        }

        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get => _tradeAgreementValidationModel;
            set
            {
                if (Equals(_tradeAgreementValidationModel, value))
                    return;

                _tradeAgreementValidationModel = value;
                RaisePropertyChanged(() => TradeAgreementValidationModel);
            }
        }

        public PriceApprovalType PriceApprovalType
        {
            get => _priceApprovalType;
            set
            {
                if (_priceApprovalType == value)
                    return;

                _priceApprovalType = value;
                RaisePropertyChanged(() => PriceApprovalType);
            }
        }

        public PriceApprovalStatusModel PriceApprovalStatus
        {
            get => _priceApprovalStatus;
            set
            {
                if (Equals(_priceApprovalStatus, value))
                    return;

                _priceApprovalStatus = value;
                RaisePropertyChanged(() => PriceApprovalStatus);
            }
        }

        /// <summary>
        /// Has no upper-bound check of its own; the command's can-execute and the Quantity change
        /// handler keep it within RemainingAmount in bound documents.
        /// </summary>
        public void AddQuantity()
        {
            Quantity++;
        }

        public void SubtractQuantity()
        {
            // Stops at zero. From Quantity 1 it steps to 0, which the Quantity handler registered
            // in the constructor then raises back to 1.
            if (Quantity <= 0)
                return;

            Quantity--;
        }

        public void SelectUom(EditSalesReturnUomItemViewModel selectedUom)
        {
            // Checks the chosen entry and unchecks every other, so the list acts like a radio
            // group.
            foreach (var uom in EditSalesReturnUomItemViewModels)
                uom.IsChecked = uom.Equals(selectedUom);

            // Picking the option that is already selected changes only the check marks and leaves
            // prices and the line item untouched.
            if (this.ProductSelectedAttributeOption.Equals(selectedUom.ProductSelectedAttributeOption))
                return;

            this.ProductSelectedAttributeOption = selectedUom.ProductSelectedAttributeOption;

            // A new unit of measure drops any manually edited price, so Total goes back to the
            // unit-price formula based on the prices loaded below.
            IsPriceEdited = false;

            // Only NoneWithPrice mode reprices from the product variation; in the other modes just
            // the selected option changes here.
            if (this.SalesReturnValidationMode == SalesReturnValidationMode.NoneWithPrice)
            {
                var firstVisibleProductAttribute = _productIntegrity.GetFirstVisibleProductAttribute(this.CartLineItem.Product);

                if (firstVisibleProductAttribute != null)
                {
                    this.SelectedVariation = _productIntegrity.GetSelectedVariation(
                        this.CartLineItem.Product, firstVisibleProductAttribute.Name, this.ProductSelectedAttributeOption);

                    // A positive sale price wins over the regular price. With SalePrice 8 and
                    // RegularPrice 10, unit and document prices become 8 and regular becomes 10;
                    // with SalePrice 0 or null, all three become 10. When neither price is
                    // positive, the previous prices stay.
                    if (SelectedVariation.SalePrice != null && SelectedVariation.SalePrice > 0)
                    {
                        UnitPriceBasedOnDocument = SelectedVariation.SalePrice.Value;
                        ProductUnitPrice = SelectedVariation.SalePrice.Value;
                        ProductRegularPrice = SelectedVariation.RegularPrice.Value;
                        // Here the tax-inclusive prices are set equal to the plain prices rather
                        // than going through TaxUtil as UpdateDerivedPrices does.
                        ProductTaxInclusiveUnitPrice = ProductUnitPrice;
                        ProductTaxInclusiveRegularPrice = ProductRegularPrice;
                    }
                    else if (SelectedVariation.RegularPrice != null && SelectedVariation.RegularPrice > 0)
                    {
                        UnitPriceBasedOnDocument = SelectedVariation.RegularPrice.Value;
                        ProductUnitPrice = SelectedVariation.RegularPrice.Value;
                        ProductRegularPrice = SelectedVariation.RegularPrice.Value;
                        ProductTaxInclusiveUnitPrice = ProductUnitPrice;
                        ProductTaxInclusiveRegularPrice = ProductRegularPrice;
                    }

                    // The new option, prices, variation id, weight and volume are written onto the
                    // line item at once, but only when it is a SalesReturnCartLineItem; weight and
                    // volume fall back to 0 when missing.
                    if (CartLineItem is SalesReturnCartLineItem salesReturnCartLineItem)
                    {
                        CartLineItem.ProductSelectedAttributeOption = ProductSelectedAttributeOption;
                        salesReturnCartLineItem.UnitPriceBasedOnDocument = this.ProductUnitPrice;
                        CartLineItem.ProductRegularPrice = this.ProductRegularPrice;
                        CartLineItem.ProductUnitPrice = this.ProductUnitPrice;
                        CartLineItem.ProductId = SelectedVariation.Id;
                        CartLineItem.Weight = SelectedVariation?.Weight ?? 0;
                        CartLineItem.Volume = SelectedVariation?.Volume ?? 0;
                    }
                }
            }
        }

        private async Task ScanBarcodeAsync()
        {
            var result = await _barcodeScanner.ScanOnceAsync();
            // Interpolating the result turns a null barcode string into an empty string before
            // Trim is called.
            var scannedString = $"{result.ScannedBarcodeString}".Trim();

            this.SerialNumber = scannedString;
        }

        private void InitialiseViewModelProperties(CartLineItem cartLineItem, WpUser sessionCurrentUser, bool cannotEditPrice)
        {
            // Zero-value discounts are dropped, so a line whose discounts all have value 0 counts
            // as not discounted.
            Discounts = cartLineItem?.Discounts?.Where(i => i.Value != 0)?.ToList() ?? new List<Discount>();

            Remark = cartLineItem.Remark;
            Quantity = cartLineItem.Quantity;
            BatchNumber = cartLineItem.BatchNumber;
            IsBypassingDocumentBinding = cartLineItem.IsBypassingDocumentBinding;
            // Only the first serial number is shown and edited; on write-back the list is rebuilt
            // with at most this one entry.
            SerialNumber = cartLineItem.SerialNumbers.FirstOrDefault();
            // The destination is kept as the branch name only, matching the strings in Branches.
            ToLocation = cartLineItem.ToLocation.Value;
            ReturnReason = cartLineItem.ReturnReason;
            // Serial numbers take precedence, then a batch number, otherwise Sku. A line with no
            // serials and batch "B1" starts in Batch mode; with no serials and no batch it starts
            // in Sku mode.
            ReturnCountMode = cartLineItem.SerialNumbers.Any()
                ? ReturnCountMode.SerialNumber
                : string.IsNullOrEmpty(cartLineItem.BatchNumber)
                ? ReturnCountMode.Sku
                : ReturnCountMode.Batch;
            ReturnedAmount = cartLineItem.ReturnedAmount;
            RemainingAmount = cartLineItem.RemainingAmount;

            var salesReturnCartLineItem = cartLineItem as SalesReturnCartLineItem;

            // Document price and number are loaded only for bound lines, which this mode expects
            // to be SalesReturnCartLineItem instances.
            if (SalesReturnValidationMode == SalesReturnValidationMode.DocumentBinding)
            {
                UnitPriceBasedOnDocument = salesReturnCartLineItem.UnitPriceBasedOnDocument;
                DocumentNumber = salesReturnCartLineItem.DocumentNumber;
            }

            Product = cartLineItem.Product;
            ProductRegularPrice = cartLineItem.ProductRegularPrice;
            ProductSku = cartLineItem.ProductSku;
            ProductDisplayName = cartLineItem.ProductDisplayName;
            ImageUrl = cartLineItem.ImageUrl;
            ProductAttributeOptions = cartLineItem.ProductAttributeOptions;
            ProductSelectedAttributeOption = cartLineItem.ProductSelectedAttributeOption;
            ProductAttributeOptionName = cartLineItem.ProductAttributeOptionName;
            ProductUnitPrice = cartLineItem.ProductUnitPrice;
            IsPriceEdited = cartLineItem.IsPriceEdited;

            // The variation matching the stored option on the product's first visible attribute is
            // resolved up front; the attribute name passed is null when the product has no visible
            // attribute.
            var firstVisibleProductAttribute = _productIntegrity.GetFirstVisibleProductAttribute(CartLineItem.Product);
            SelectedVariation = _productIntegrity.GetSelectedVariation(CartLineItem.Product, firstVisibleProductAttribute?.Name, ProductSelectedAttributeOption);

            // Without a document, NoneWithPrice mode uses the product's own unit price as the
            // document price.
            if (SalesReturnValidationMode == SalesReturnValidationMode.NoneWithPrice)
                UnitPriceBasedOnDocument = cartLineItem.ProductUnitPrice;

            // Runs after ProductRegularPrice and ProductUnitPrice are set, since it derives the
            // tax-inclusive prices from them.
            UpdateDerivedPrices(cartLineItem);

            // Document-based pricing applies only to bound lines, and only when the user may view
            // prices.
            ShowDocumentBasedPrice = SalesReturnValidationMode == SalesReturnValidationMode.DocumentBinding && ShowPrice;
            SetIsEditUnitPriceVisible(cartLineItem.Product, sessionCurrentUser, cannotEditPrice);
            // Runs last so ProductAttributeOptions and ProductSelectedAttributeOption are already
            // loaded when the unit-of-measure entries are built.
            SetUomAfterInitializedProductAttributeOptions();
        }

        private void SetIsEditUnitPriceVisible(WpProduct product, WpUser sessionCurrentUser, bool cannotEditPrice)
        {
            // Full price editing requires price visibility, the edit_prices capability and a
            // product that is neither bundle nor composite; package-unit-price editing is a
            // separate route decided by ProductIntegrityService.
            var editPriceAccessControl = ShowPrice && sessionCurrentUser.Can("edit_prices") && !product.IsBundle && !product.IsComposite;
            var editPackageUnitPriceOnlyAccessControl = ShowPrice && ProductIntegrityService.CanUserEditPackageUnitPrice(sessionCurrentUser, product);
            // Either route counts, but the caller's cannotEditPrice flag vetoes both, and price
            // editing is offered only while the line bypasses its document binding.
            this.IsEditUnitPriceVisible = (editPriceAccessControl || editPackageUnitPriceOnlyAccessControl) && !cannotEditPrice && IsBypassingDocumentBinding;
        }

        private void SetUomAfterInitializedProductAttributeOptions()
        {
            // Lines without attribute options get no unit-of-measure entries.
            if (ProductAttributeOptions == null)
                return;

            foreach(var productAttributeOption in ProductAttributeOptions)
                EditSalesReturnUomItemViewModels.Add(new EditSalesReturnUomItemViewModel(this, productAttributeOption));

            // Marks the stored option as checked; if none of the entries matches, they all stay
            // unchecked.
            var selectedUom = EditSalesReturnUomItemViewModels.FirstOrDefault(x => x.ProductSelectedAttributeOption == ProductSelectedAttributeOption);

            if (selectedUom != null)
                selectedUom.IsChecked = true;
        }

        public void RefreshAndUpdatePriceAndQuantityCartLineItem()
        {
            // Normalising first means a serial-number line is written back with Quantity 1 and a
            // Sku line without a serial number.
            ReevaluateAndUpdateViewModel();
            CartLineItem.Quantity = this.Quantity;
            CartLineItem.BatchNumber = this.BatchNumber;
            CartLineItem.SerialNumbers = string.IsNullOrEmpty(this.SerialNumber) ? new List<string>() : new List<string>() { this.SerialNumber };
            CartLineItem.ProductSelectedAttributeOption = this.ProductSelectedAttributeOption;
            CartLineItem.Remark = this.Remark;
            CartLineItem.ReturnReason = this.ReturnReason;
            // Rebuilds the id and name pair from the branch name. When no branch matches,
            // FirstOrDefault yields the default pair with id 0 and a null name.
            CartLineItem.ToLocation = this.BranchesWithIds.FirstOrDefault(x => x.Value == ToLocation);

            // Discounts, unit price and document price are written back only after a manual price
            // edit; otherwise the line item keeps its own pricing.
            if (IsPriceEdited)
            {
                CartLineItem.Discounts = this.Discounts;
                CartLineItem.ProductUnitPrice = this.ProductUnitPrice;
                CartLineItem.IsPriceEdited = this.IsPriceEdited;

                if (CartLineItem is SalesReturnCartLineItem salesReturnCartLineItem)
                    salesReturnCartLineItem.UnitPriceBasedOnDocument = ProductUnitPrice;
            }
        }

        public void UpdateConfirmButtonText()
        {
            // Bound lines without bypass show count against remaining, and the remaining value is
            // rounded by the "0" format: Quantity 2 with RemainingAmount 4.6 shows "(2/5)". Other
            // lines show only "(2)", and serial mode shows neither, leaving the label followed by
            // a space.
            this.ConfirmButtonText = IsDocumentBindingMode && !IsBypassingDocumentBinding
                 ? AppResource.Confirm + " " + (ReturnCountMode == ReturnCountMode.SerialNumber ? string.Empty : $"({Quantity}/{$"{RemainingAmount:0}"})")
                 : AppResource.Confirm + " " + (ReturnCountMode == ReturnCountMode.SerialNumber ? string.Empty : $"({Quantity})");
        }

        public void ReevaluateAndUpdateViewModel()
        {
            // A serial number identifies a single unit, so serial mode forces the count to 1.
            if (ReturnCountMode == ReturnCountMode.SerialNumber)
                Quantity = 1;

            // Sku mode has no serial number, so any earlier one is cleared; batch mode keeps both
            // fields as they are.
            if (ReturnCountMode == ReturnCountMode.Sku)
                SerialNumber = string.Empty;
        }

        /// <summary>
        /// Copies prices from another line view model, then recomputes the tax-inclusive prices
        /// using this view model's own line item tax rate.
        /// </summary>
        public void UpdatePrices(CartItemViewModel cartLineItem)
        {
            ProductRegularPrice = cartLineItem.ProductRegularPrice;
            ProductUnitPrice = cartLineItem.ProductUnitPrice;
            IsPriceEdited = cartLineItem.IsPriceEdited;

            UpdateDerivedPrices(CartLineItem);
        }

        private void UpdateDerivedPrices(CartLineItem cartLineItem)
        {
            // Uses the line item's TaxRate, not this view model's TaxRate property, to derive both
            // tax-inclusive prices.
            ProductTaxInclusiveRegularPrice = TaxUtil.GetTaxInclusivePrice(ProductRegularPrice, cartLineItem.TaxRate);
            ProductTaxInclusiveUnitPrice = TaxUtil.GetTaxInclusivePrice(ProductUnitPrice, cartLineItem.TaxRate);
        }

        private async Task EditPriceRequestAsync()
        {
            // Change tracking on the parent cart's items is paused for the whole edit and resumed
            // at the end, even when no parent is attached.
            Parent?.UnsubscribeToChangesToItems();

            // The executor may change ProductUnitPrice and Discounts on this view model; the
            // notifications below make the view pick up those changes.
            await EnsureSingleNavigationAsync(async () =>
            {
                await _lineItemPriceExecutor.EditPriceRequestAsync(this, this.CartName, _cartService.GetCartDocumentType(this.CartName));

                // When bypassing, the edited unit price also becomes the document price, so Total
                // and later write-backs use the same figure.
                if (Parent != null && IsBypassingDocumentBinding)
                {
                    UnitPriceBasedOnDocument = ProductUnitPrice;
                    await RaisePropertyChanged(() => UnitPriceBasedOnDocument);
                }

                await RaisePropertyChanged(() => IsProductDiscounted);
                await RaisePropertyChanged(() => ProductUnitPrice);
                await RaisePropertyChanged(() => Total);
                await RaisePropertyChanged(() => DiscountText);
                // Lets the parent cart refresh its view of the selected sales-return line after
                // the price has changed.
                Parent?.RaiseSelectedSalesReturnCartLineItemPropertyChanged();
            });

            Parent?.SubscribeToChangesToItemsSalesReturn();
        }
    }
}
