/*
 * Holds the state of one finished good in a stock-item assembly flow: its product, quantity,
 * remarks, unit, raw material lines, file attachment, and which popup or tab is showing. A private
 * constructor resolves services from the MvvmCross container and sets defaults. One public
 * constructor then fills the fields from a cart line, and the other from an order whose first line
 * is the finished good and whose later lines are raw materials. Changes to Quantity are pushed
 * into every raw material, and most visibility flags are derived from RawMaterialPopupType and
 * TabHeaderSelectedIndex. Popups, exception handling and saving the local cart go through Parent,
 * and the static CurrentFinishGoodItem is shared by all instances.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Overrides Quantity, QuantityText, ProductName and ProductSku from
    /// InventoryOrderLineItemViewModel so that their setters also raise change notifications for
    /// the properties derived from them.
    /// </summary>
    public class FinishGoodItemViewModel : InventoryOrderLineItemViewModel, IFinishGoodItemViewModel
    {
        #region SetUps
        /// <summary>
        /// Built once in the private constructor from
        /// ManufactureViewModel.CreateLocationParameter(null); GetRawMaterialLocationList reads the
        /// branch locations for every raw material from this instance.
        /// </summary>
        private readonly DestinationsViewModel _destinationsViewModel;
        private readonly IUserRepository _userRepository;
        private readonly IBranchRepository _branchRepository;
        /// <summary>
        /// Resolves the same interface as the ProductRepository property. The order constructor
        /// uses the property, while the bill-of-materials and location code use this field.
        /// </summary>
        private readonly IProductRepository _productRepository;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ICheckoutAddonService _checkoutAddonService;

        /// <summary>
        /// Backing value for Quantity. Before each change, the setter copies the previous value
        /// into OldFinishGoodQuantity.
        /// </summary>
        private decimal _quantity;

        public ObservableCollection<MediaAttachmentItemViewModel> MediaAttachmentItems { get; }

        /// <summary>
        /// Both public constructors chain here, so services, collections, the default attachment
        /// addon and the change hooks exist before any field is filled. The services come from
        /// Mvx.IoCProvider, so they must be registered before the first instance is built.
        /// </summary>
        private FinishGoodItemViewModel()
        {
            Dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
            Session = Mvx.IoCProvider.Resolve<ISessionService>();
            ProductRepository = Mvx.IoCProvider.Resolve<IProductRepository>();
            _userRepository = Mvx.IoCProvider.Resolve<IUserRepository>();
            _branchRepository = Mvx.IoCProvider.Resolve<IBranchRepository>();
            _productRepository = Mvx.IoCProvider.Resolve<IProductRepository>();
            _productIntegrity = Mvx.IoCProvider.Resolve<IProductIntegrityService>();
            _checkoutAddonService = Mvx.IoCProvider.Resolve<ICheckoutAddonService>();
            // The null argument is passed as it stands to build the parameter for the destinations
            // view model, which then lists locations for every branch.
            var parameter = ManufactureViewModel.CreateLocationParameter(null);
            _destinationsViewModel = new DestinationsViewModel(_branchRepository, _userRepository, parameter);

            #region Local Fields
            MediaAttachmentItems = new ObservableCollection<MediaAttachmentItemViewModel>();
            RawMaterialErrors = new Dictionary<Guid, string>();

            #endregion Local Fields
            // Each new instance replaces the shared static value, so it points at the most
            // recently constructed item. ConfirmRawMaterialsAsync falls back to it when Parent has
            // no selected item.
            CurrentFinishGoodItem = this;

            CurrentSupplier = Session.Supplier;

            // Parent is still null at this point. UpdateUi reaches Parent only through the
            // null-conditional operator, so resetting the popup state here does not throw.
            CloseRawMaterialMetaPopup();
            // This default editable addon is replaced later by both public constructors. In the
            // order constructor the replacement can be null when the order has no attachment.
            FileCheckoutAddon = CreateFileCheckoutAddon(isEditable: true);


            // Registers handlers by property name. A Quantity change runs
            // OnChangingFinishGoodQuantity, which pushes the value into the raw materials. A
            // search text change raises the filtered location and batch lists again.
            this.OnChanged(obj: this, property: () => Quantity, action: OnChangingFinishGoodQuantity);
            this.OnChanged(obj: this, property: () => RawMaterialMetaSearchText, action: OnChangingMetaSearchText);
        }

        /// <summary>
        /// Copies the cart line's ids, product, quantity, remark and selected attribute option
        /// (used as Uom). Raw materials are not loaded here, so RawMaterialItems starts empty until
        /// the bill of materials or the user adds items.
        /// </summary>
        public FinishGoodItemViewModel(CartLineItem source, IFinishGoodContainer parent)
           : this()
        {
            FinishGoodCartLineItem = source;
            Parent = parent;
            LineItemId = source.LineItemId;
            CartLineItemId = source.Id;

            Product = source.Product;

            // Image and SKU fall back to empty strings when the cart line carries no product.
            ProductImageUrl = Product?.GetSmallThumbnailImageUrl() ?? "";
            ProductSku = Product?.Sku ?? "";
            ProductName = source?.ProductDisplayName ?? "";

            // Parent is already assigned, so the Quantity change handler can run with a working
            // container.
            Quantity = source.Quantity;
            Remarks = source.Remark;
            Uom = source.ProductSelectedAttributeOption;

            // Reads the "Attachment" addon saved under the "StockItemAssemblyCartName" cart. If
            // none is saved, a fresh editable addon is created instead.
            FileCheckoutAddon = GetFileCheckoutAddonFromCart();
        }

        /// <summary>
        /// The first line item is the finished good, and each later line becomes a raw material
        /// that is not guided by a bill of materials. An order with no lines returns right after
        /// OrderSource is set, so Parent, LineItemId and the other fields keep their defaults.
        /// </summary>
        public FinishGoodItemViewModel(WpOrder order, IFinishGoodContainer parent)
            : this()
        {
            OrderSource = order;
            var lineItems = order.LineItems;
            var count = lineItems.Count;
            if (count <= 0)
                return;
            // The session supplier is used both for the product lookup and for every raw material
            // built below.
            var cartSupplier = Session.Supplier;
            var firstLine = lineItems[0];
            OrderLineItem = firstLine;
            Parent = parent;
            #region Finish Good
            LineItemId = firstLine.LineItemId;
            var sku = firstLine.Sku;
            // The product is looked up by supplier and product id and can be null, which is why
            // the reads below use null-conditional access. The SKU is taken from the line rather
            // than from the product.
            var product = ProductRepository.GetProduct(cartSupplier, firstLine.ProductId);

            #region Set Manufacture Overview
            Product = product;
            ProductImageUrl = Product?.GetSmallThumbnailImageUrl() ?? "";
            ProductSku = sku;
            ProductName = Product?.Name ?? "";
            Quantity = firstLine.Quantity;
            Remarks = firstLine.GetLineItemRemark();
            Uom = firstLine.GetUom();
            #endregion Set Manufacture Overview
            #endregion
            var isContainingBom = Product?.IsContainingBillOfMaterials() ?? false;
            #region Finish Good's Raw Materials
            // With a single line there are no raw materials, and only the attachment is read from
            // the order. That read returns null when the order has no "Attachment" addon.
            if (count <= 1)
            {
                FileCheckoutAddon = GetFileCheckoutAddonFromOrder();
                return;
            }
            for (int i = 1; i < count; i++)
            {
                var rawLineItem = lineItems[i];
                var rawItem = new RawMaterialItemViewModel(
                    finishGoodParent: this,
                    supplier: cartSupplier,
                    source: rawLineItem,
                    finishGoodProduct: Product,
                    finishGoodQuantity: Quantity,
                    isGuidedByBom: false,
                    canEditRawMaterial: CanEditFinishGood);
                RawMaterialItems.Add(rawItem);
            }
            RawMaterialItems = RawMaterialItems;
            FileCheckoutAddon = GetFileCheckoutAddonFromOrder();
            #endregion Finish Good's Raw Materials
        }



        /// <summary>
        /// Starts as an empty collection, so the constructors and the add paths can call Add before
        /// anything is assigned.
        /// </summary>
        private ObservableCollection<RawMaterialItemViewModel> _rawMaterialItems = new ObservableCollection<RawMaterialItemViewModel>();

        /// <summary>
        /// Combines the save label with the formatted quantity in parentheses. The Quantity setter
        /// raises this property so the button text follows every quantity change.
        /// </summary>
        public string SaveButtonText => AppResource.Save + " (" + QuantityText + ")";

        private ObservableCollection<LocationBatchItemViewModel> _rawMaterialLocationList;
        /// <summary>
        /// Also raises FilteredRawMaterialLocationList, because the filtered view is derived from
        /// this list on every read.
        /// </summary>
        public ObservableCollection<LocationBatchItemViewModel> RawMaterialLocationList
        {
            get => _rawMaterialLocationList; set
            {
                if (Equals(RawMaterialLocationList, value))
                    return;
                _rawMaterialLocationList = value;
                RaisePropertyChanged(() => FilteredRawMaterialLocationList);
                RaisePropertyChanged(() => RawMaterialLocationList);
            }
        }
        internal static IFinishGoodItemViewModel CurrentFinishGoodItem { get; private set; }
        private Supplier CurrentSupplier { get; }
        protected IUserDialogs Dialog { get; }
        protected ISessionService Session { get; }

        protected IProductRepository ProductRepository { get; }
        public string ProductImageUrl { get; }
        protected CartLineItem FinishGoodCartLineItem { get; }

        /// <summary>
        /// Assigned only by the public constructors. CanEditFinishGood and most commands read it
        /// without a null check.
        /// </summary>
        private IFinishGoodContainer Parent { get; }


        /// <summary>
        /// Each read of these commands creates a new command. Both commands open the same
        /// finish-good popup through Parent, but on different tabs.
        /// </summary>
        public Xamarin.Forms.Command EditFinishGoodCommand => new Xamarin.Forms.Command(async () => await OnClickFinishGoodItemAsync(PopupType.Overview));
        public Xamarin.Forms.Command EditFinishGoodRemarksCommand => new Xamarin.Forms.Command(async () => await OnClickFinishGoodItemAsync(PopupType.Attachments));


        /// <summary>
        /// The decimal equality check compares values, not scale, so assigning 1.00 while 1.0 is
        /// stored does nothing. Quantity itself is raised last, after QuantityText, SaveButtonText,
        /// CloseEditLocationCommand and IsConfirmButtonEnabled.
        /// </summary>
        public override decimal Quantity
        {
            get => _quantity; set
            {
                if (Equals(_quantity, value))
                    return;
                OldFinishGoodQuantity = _quantity;
                _quantity = value;

                this.RaisePropertyChanged(() => QuantityText);
                this.RaisePropertyChanged(() => SaveButtonText);
                this.RaisePropertyChanged(() => CloseEditLocationCommand);
                this.RaisePropertyChanged(() => IsConfirmButtonEnabled);

                this.RaisePropertyChanged(() => Quantity);

            }
        }

        /// <summary>
        /// Formats with AppResource.PriceDisplayFormat, so the quantity shows the same way as
        /// prices.
        /// </summary>
        public override string QuantityText => Quantity.ToString(AppResource.PriceDisplayFormat);
        /// <summary>
        /// Closes through Parent without restoring LastQuantity. ClosePopupAndRevertChanges is the
        /// variant that restores it.
        /// </summary>
        public Xamarin.Forms.Command ClosePopupCommand => new Xamarin.Forms.Command(OnParentClosingPopup);

        /// <summary>
        /// The overview and attachment visibility flags combine this index with
        /// RawMaterialPopupType, so the setter raises those flags as well.
        /// </summary>
        public int TabHeaderSelectedIndex
        {
            get => _tabHeaderSelectedIndex; set
            {
                if (_tabHeaderSelectedIndex == value)
                {
                    return;
                }
                _tabHeaderSelectedIndex = value;
                RaisePropertyChanged(() => IsAttachmentSelectionVisible);
                RaisePropertyChanged(() => IsOverviewTabVisible);
                RaisePropertyChanged(() => IsAttachmentTabVisibe);

                RaisePropertyChanged(() => TabHeaderSelectedIndex);
            }
        }
        /// <summary>
        /// Example: with the attachment tab selected and RawMaterialPopupType set to LocationsView,
        /// IsAttachmentTabVisibe is false because a raw material popup is open.
        /// IsAttachmentSelectionVisible stays true, because only ChooseUploadFrom hides it.
        /// </summary>
        public bool IsSelectingAttachmentSourcePopupVisible => RawMaterialPopupType == PopupType.ChooseUploadFrom;
        public bool IsAttachmentSelectionVisible => TabHeaderSelectedIndex == ConstantValues.IndexOfManufactureAttachmentTab && !IsSelectingAttachmentSourcePopupVisible;
        public bool IsOverviewTabVisible => TabHeaderSelectedIndex == ConstantValues.IndexOfManufactureOverviewTab && !IsRawMaterialPopupVisible;
        public bool IsAttachmentTabVisibe => TabHeaderSelectedIndex == ConstantValues.IndexOfManufactureAttachmentTab && !IsRawMaterialPopupVisible;

        public bool IsRawMaterialPopupVisible => IsEditingLocation || IsEditingBatch;


        /// <summary>
        /// The setter raises the count, total text and error properties. Adding or removing items
        /// in place does not run it, so the add and delete paths follow such changes with UpdateUi.
        /// </summary>
        public ObservableCollection<RawMaterialItemViewModel> RawMaterialItems
        {
            get => _rawMaterialItems; private set
            {
                if (Equals(RawMaterialItems, value))
                    return;
                _rawMaterialItems = value;
                RaisePropertyChanged(() => RawMaterialsCount);
                RaisePropertyChanged(() => TotalRawMaterialText);
                RaisePropertyChanged(() => IsEmptyRawMaterials);
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => FinishGoodErrorMessage);
                RaisePropertyChanged(() => IsRawMaterialError);

                RaisePropertyChanged(() => RawMaterialItems);
            }
        }

        public int? LineItemId { get; }
        public string CartLineItemId { get; }
        private string _productName;
        /// <summary>
        /// Uses an ordinal comparison, so a change that differs only in letter case still counts as
        /// a change and raises the property.
        /// </summary>
        public override string ProductName
        {
            get => _productName;
            internal set
            {
                if (string.Equals(_productName, value, StringComparison.Ordinal))
                    return;
                _productName = value;
                RaisePropertyChanged(() => ProductName);
            }
        }

        private string _productSku;

        public override string ProductSku
        {
            get => _productSku;
            internal set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal))
                    return;
                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }

        /// <summary>
        /// The total is hidden for guided assemblies, whose raw materials come from the product's
        /// bill of materials.
        /// </summary>
        public bool IsTotalRawMaterialVisible => !IsGuidedStockItemAssembly;
        /// <summary>
        /// Examples: a count of 0 gives NoRawMaterialIsSelected, 1 gives OneRawMaterialIsSelected,
        /// and 3 fills ManyRawMaterialAreSelectedFormat with 3.
        /// </summary>
        public string TotalRawMaterialText
        {
            get
            {
                var count = RawMaterialsCount;
                if (count <= 0)
                    return AppResource.NoRawMaterialIsSelected;
                if (count == 1)
                    return AppResource.OneRawMaterialIsSelected;
                return string.Format(AppResource.ManyRawMaterialAreSelectedFormat, count);
            }
        }
        /// <summary>
        /// Treats a null collection as empty, so the count is 0 rather than an exception.
        /// </summary>
        private int RawMaterialsCount => (RawMaterialItems ?? new ObservableCollection<RawMaterialItemViewModel>()).Count;
        protected WpLineItem OrderLineItem { get; }
        /// <summary>
        /// Reads Parent on every call, so it follows the container's current state and needs Parent
        /// to be set.
        /// </summary>
        public bool CanEditFinishGood => Parent.CanEditFinishGood;
        public bool IsAddRawMaterialButtonVisible => IsNotGuidedAndCanEditFinishGood;

        public bool IsReadOnly => !CanEditFinishGood;

        /// <summary>
        /// Holds the raw material whose location list is open. EditLocationOfRawMaterial sets it,
        /// and CloseRawMaterialMetaPopup clears it.
        /// </summary>
        private IRawMaterialItemViewModel _editedRawMaterial;
        public IRawMaterialItemViewModel EditedRawMaterial
        {
            get => _editedRawMaterial; private set
            {
                if (Equals(_editedRawMaterial, value))
                {
                    return;
                }

                _editedRawMaterial = value;
                RaisePropertyChanged(() => EditedRawMaterial);
            }
        }
        public bool IsEditingLocation => RawMaterialPopupType == PopupType.LocationsView;

        public bool IsOverviewOrAttachmentTabVisible => !IsRawMaterialPopupVisible;
        public Xamarin.Forms.Command CloseEditLocationCommand => new Xamarin.Forms.Command(OnClickingBackInRawMaterialPopup);

        /// <summary>
        /// This single popup state drives IsEditingLocation, IsEditingBatch, IsUploadingFile,
        /// IsOpeningMeta and the visibility flags derived from them.
        /// </summary>
        private PopupType _currentPopup;
        private int _selectedRawMaterialPopupTabHeaderIndex;
        private int _tabHeaderSelectedIndex;

        /// <summary>
        /// OnClickingBackInRawMaterialPopup sets this to IndexOfSelectLocation when stepping back
        /// from the batch view to the location view.
        /// </summary>
        public int SelectedRawMaterialPopupTabHeaderIndex
        {
            get => _selectedRawMaterialPopupTabHeaderIndex; set
            {
                if (_selectedRawMaterialPopupTabHeaderIndex == value)
                {
                    return;
                }
                _selectedRawMaterialPopupTabHeaderIndex = value;
                RaisePropertyChanged(() => SelectedRawMaterialPopupTabHeaderIndex);
            }
        }

        public Xamarin.Forms.Command ReloadCommand => new Xamarin.Forms.Command(Reload);
        private void Reload(object obj)
        {
        }
        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            private set
            {
                if (_isRefreshing == value)
                {
                    return;
                }
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public ObservableCollection<string> LocationTabHeaders => ConstantValues.ManufactureLocationTabHeaders;


        public bool IsEditingBatch => RawMaterialPopupType == PopupType.BatchView;


        /// <summary>
        /// The batch counterpart of RawMaterialLocationList. Its setter likewise raises the
        /// filtered view.
        /// </summary>
        private ObservableCollection<LocationBatchItemViewModel> _rawMaterialBatchList;
        public ObservableCollection<LocationBatchItemViewModel> RawMaterialBatchList
        {
            get => _rawMaterialBatchList; set
            {
                if (Equals(RawMaterialBatchList, value))
                    return;
                _rawMaterialBatchList = value;
                RaisePropertyChanged(() => FilteredRawMaterialBatchList);
                RaisePropertyChanged(() => RawMaterialBatchList);
            }
        }
        /// <summary>
        /// Snapshot taken by ShowDefaultRawMaterialPopup(true) and restored by
        /// ClosePopupAndRevertChanges. It starts at zero, so reverting before any snapshot sets
        /// Quantity to 0.
        /// </summary>
        private decimal _lastQuantity;
        private decimal LastQuantity
        {
            get => _lastQuantity; set
            {
                if (Equals(_lastQuantity, value))
                {
                    return;
                }

                _lastQuantity = value;
                RaisePropertyChanged(() => LastQuantity);
            }
        }

        /// <summary>
        /// Raises every flag derived from the popup type, so any new flag that depends on it must
        /// be added here too. Example: ChooseUploadFrom makes IsUploadingFile true and hides the
        /// tab header, the remark input and the confirm raw material button.
        /// </summary>
        public PopupType RawMaterialPopupType
        {
            get => _currentPopup; set
            {
                if (_currentPopup == value)
                {
                    return;
                }
                _currentPopup = value;
                RaisePropertyChanged(() => IsSelectingAttachmentSourcePopupVisible);
                RaisePropertyChanged(() => IsAttachmentSelectionVisible);
                RaisePropertyChanged(() => IsEditingLocation);
                RaisePropertyChanged(() => IsRawMaterialPopupVisible);

                RaisePropertyChanged(() => IsOverviewTabVisible);
                RaisePropertyChanged(() => IsAttachmentTabVisibe);
                RaisePropertyChanged(() => IsOverviewOrAttachmentTabVisible);
                RaisePropertyChanged(() => CloseEditLocationCommand);

                RaisePropertyChanged(() => IsEditingBatch);
                RaisePropertyChanged(() => IsConfirmRawMaterialButtonVisible);

                RaisePropertyChanged(() => IsUploadingFile);
                RaisePropertyChanged(() => IsPopupTabHeaderVisible);

                RaisePropertyChanged(() => IsRemarkInputVisible);
                RaisePropertyChanged(() => IsOpeningMeta);

                RaisePropertyChanged(() => RawMaterialPopupType);
            }
        }

        public Xamarin.Forms.Command ClearRawMaterialPopupSearchCommand => new Xamarin.Forms.Command(ClearRawMaterialPopupSearch);

        private string _rawMaterialMetaSearchText;
        /// <summary>
        /// The filtered lists are raised both here and by the handler registered in the
        /// constructor, so a search change notifies them twice.
        /// </summary>
        public string RawMaterialMetaSearchText
        {
            get => _rawMaterialMetaSearchText; set
            {
                if (string.Equals(_rawMaterialMetaSearchText, value, StringComparison.Ordinal))
                    return;
                _rawMaterialMetaSearchText = value;
                RaisePropertyChanged(() => FilteredRawMaterialLocationList);
                RaisePropertyChanged(() => FilteredRawMaterialBatchList);

                RaisePropertyChanged(() => RawMaterialMetaSearchText);
            }
        }

        /// <summary>
        /// The confirm button for raw materials shows only when no popup is open.
        /// </summary>
        public bool IsConfirmRawMaterialButtonVisible => RawMaterialPopupType == PopupType.None;

        /// <summary>
        /// Builds a new collection on each read. It holds the file addon when that addon is set and
        /// is empty when it is null, because the type pattern does not match null.
        /// </summary>
        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns
        {
            get
            {
                var result = new ObservableCollection<BaseCheckoutAddonItemViewModel>();
                if (FileCheckoutAddon is BaseCheckoutAddonItemViewModel fileCheckoutAddon)
                    result.Add(fileCheckoutAddon);
                return result;
            }
        }

        private CheckoutAddonFileItemViewModel _fileCheckoutAddon;
        /// <summary>
        /// The setter raises CheckoutAddOns so that any binding rebuilds its list when the addon is
        /// replaced.
        /// </summary>
        private CheckoutAddonFileItemViewModel FileCheckoutAddon
        {
            get => _fileCheckoutAddon;
            set
            {
                if (Equals(_fileCheckoutAddon, value))
                {
                    return;
                }

                _fileCheckoutAddon = value;
                RaisePropertyChanged(() => CheckoutAddOns);

                RaisePropertyChanged(() => FileCheckoutAddon);

            }
        }

        public Dictionary<Guid, string> RawMaterialErrors { get; }

        /// <summary>
        /// Hidden while the batch view, the location view or the upload source chooser is open.
        /// </summary>
        public bool IsPopupTabHeaderVisible => !IsOpeningMeta && !IsUploadingFile;



        private bool IsUploadingFile => RawMaterialPopupType == PopupType.ChooseUploadFrom;
        private bool IsOpeningMeta => RawMaterialPopupType == PopupType.BatchView || RawMaterialPopupType == PopupType.LocationsView;

        public bool IsRemarkInputVisible => !IsUploadingFile;
        private WpOrder OrderSource { get; }

        /// <summary>
        /// Example: an item built from a cart line has no raw materials yet, so IsError is true
        /// until at least one raw material is added and none of them reports an error.
        /// </summary>
        public bool IsError
        {
            get
            {
                if (IsEmptyRawMaterials)
                {
                    return true;
                }
                if (IsRawMaterialError)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The empty-list check comes before the item-error check, so a list that is empty shows
        /// ErrorEmptyRawMaterials.
        /// </summary>
        public string FinishGoodErrorMessage
        {
            get
            {
                if (!IsError)
                {
                    return string.Empty;
                }

                if (IsEmptyRawMaterials)
                {
                    return AppResource.ErrorEmptyRawMaterials;
                }
                if (IsRawMaterialError)
                {
                    return AppResource.ErrorOnRawMaterials;
                }
                return AppResource.Error;
            }
        }

        public bool IsEmptyRawMaterials => !(RawMaterialItems ?? new ObservableCollection<RawMaterialItemViewModel>()).Any();
        public bool IsRawMaterialError => (RawMaterialItems ?? new ObservableCollection<RawMaterialItemViewModel>()).Any(i => i.IsError);

        private decimal _oldFinishGoodQuantity;
        private decimal OldFinishGoodQuantity
        {
            get => _oldFinishGoodQuantity; set
            {
                if (Equals(_oldFinishGoodQuantity, value))
                {
                    return;
                }

                _oldFinishGoodQuantity = value;
                RaisePropertyChanged(() => OldFinishGoodQuantity);
            }
        }

        public string Uom { get; }
        /// <summary>
        /// True once a non-empty bill of materials has been loaded into BillOfMaterials.
        /// IsGuidedStockItemAssembly instead asks the product directly, so the two can differ
        /// before UpdateRawMaterialsViaBillOfMaterialsAsync has run.
        /// </summary>
        private bool IsGuidedByBom => (BillOfMaterials ?? new List<WpBillOfMaterial>()).Count > 0;

        /// <summary>
        /// Based on the loaded bill of materials. IsAddRawMaterialButtonVisible uses the
        /// product-based check instead.
        /// </summary>
        public bool IsAddRawMaterialVisible => CanEditFinishGood && IsGuidedByBom==false;

        /// <summary>
        /// Zero and negative quantities keep the confirm button disabled.
        /// </summary>
        public bool IsConfirmButtonEnabled => Quantity > decimal.Zero;

        /// <summary>
        /// Falls back to the cart line's product when Product is null. It is false when neither is
        /// available.
        /// </summary>
        public bool IsGuidedStockItemAssembly
        {
            get
            {
                var product = Product ?? FinishGoodCartLineItem?.Product;
                return product?.IsContainingBillOfMaterials() ?? false;
            }
        }

        public bool IsDeleteRawMaterialButtonVisible => IsNotGuidedAndCanEditFinishGood;

        private bool IsNotGuidedAndCanEditFinishGood => !IsGuidedStockItemAssembly && CanEditFinishGood;

        /// <summary>
        /// Starts as an empty list. The setter raises IsGuidedByBom and the visibility flags that
        /// depend on it.
        /// </summary>
        private List<WpBillOfMaterial> _billOfMaterials = new List<WpBillOfMaterial>();
        private List<WpBillOfMaterial> BillOfMaterials
        {
            get => _billOfMaterials; set
            {
                if (Equals(BillOfMaterials, value))
                {
                    return;
                }

                _billOfMaterials = value;
                RaisePropertyChanged(() => IsGuidedByBom);
                RaisePropertyChanged(() => IsAddRawMaterialVisible);
                RaisePropertyChanged(() => IsAutoFillRawMaterialsButtonVisible);

                RaisePropertyChanged(() => BillOfMaterials);

            }
        }

        public bool IsAttachmentsVisible => MediaAttachmentItems.Any();

        public bool IsAttachmentSupported => false;
        public Xamarin.Forms.Command AutoFillRawMaterialsQuantityCommand => new Xamarin.Forms.Command(async () => await AutoFillRawMaterialsQuantityAsync());

        public bool IsAutoFillRawMaterialsButtonVisible => IsGuidedByBom;

        /// <summary>
        /// The search text is trimmed. When it is empty, the list is returned as it is, which can
        /// be null. Otherwise a null list is first replaced through the setter, raising
        /// notifications from inside this getter. Example: a search of " ab " matches a name
        /// containing "Lab" or a code containing "AB", ignoring case.
        /// </summary>
        public ObservableCollection<LocationBatchItemViewModel> FilteredRawMaterialLocationList
        {
            get
            {
                var searchText = (RawMaterialMetaSearchText ?? "").Trim();
                if (string.IsNullOrEmpty(searchText))
                {
                    return RawMaterialLocationList;
                }
                RawMaterialLocationList ??= new ObservableCollection<LocationBatchItemViewModel>();
                return RawMaterialLocationList.Where(i => IsRawMaterialMetaMatching(i, searchText)).ToObservableCollection();
            }
        }

        /// <summary>
        /// Checks the trimmed name first and the trimmed code only if the name fails, using ordinal
        /// comparison that ignores case. A null name or code is treated as an empty string.
        /// </summary>
        private static bool IsRawMaterialMetaMatching(LocationBatchItemViewModel item, string searchText)
        {
            var name = (item.Name ?? "").Trim();
            if (name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                return true;
            var code = (item.Code ?? "").Trim();
            return code.Contains(searchText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same search rules as FilteredRawMaterialLocationList, applied to the batch list.
        /// </summary>
        public ObservableCollection<LocationBatchItemViewModel> FilteredRawMaterialBatchList
        {
            get
            {
                var searchText = (RawMaterialMetaSearchText ?? "").Trim();
                if (string.IsNullOrEmpty(searchText))
                {
                    return RawMaterialBatchList;
                }
                RawMaterialBatchList ??= new ObservableCollection<LocationBatchItemViewModel>();
                return RawMaterialBatchList.Where(i => IsRawMaterialMetaMatching(i, searchText)).ToObservableCollection();

            }
        }


        #endregion Setups

        /// <summary>
        /// Only after the user confirms, sets each raw material's Quantity to its GuidedQuantity
        /// and refreshes that item. Declining returns false without changes, and exceptions are
        /// passed to Parent.HandleExceptionAsync.
        /// </summary>
        private async Task<bool> AutoFillRawMaterialsQuantityAsync()
        {
            try
            {
                var title = AppResource.FillRemainingQuestion;
                if (await Dialog.ConfirmAsync(title) == false)
                {
                    return false;
                }

                foreach (var item in RawMaterialItems ?? new ObservableCollection<RawMaterialItemViewModel>())
                {
                    item.Quantity = item.GuidedQuantity;
                    item.UpdateUi();
                }
                return true;
            }
            catch (Exception ex)
            {
                await Parent.HandleExceptionAsync(ex);
                return false;
            }
        }

        /// <summary>
        /// Stores the addon that asked for a file and opens the upload source chooser. TakePhoto,
        /// PickPhoto and PickFiles then act on this stored addon.
        /// </summary>
        public bool ShowFilePicker(CheckoutAddonFileItemViewModel sender)
        {
            FileCheckoutAddon = sender;
            RawMaterialPopupType = PopupType.ChooseUploadFrom;
            return UpdateUi();
        }

        private void ClearRawMaterialPopupSearch(object obj)
        {
            RawMaterialMetaSearchText = string.Empty;
        }

        /// <summary>
        /// Clears the edited raw material and returns to PopupType.None without taking a quantity
        /// snapshot.
        /// </summary>
        public void CloseRawMaterialMetaPopup()
        {
            EditedRawMaterial = null;
            ShowDefaultRawMaterialPopup(isSavingCurrentQuantity: false);
        }

        /// <summary>
        /// Example: with Quantity at 5, calling this with true stores 5 in LastQuantity. If the
        /// user then changes the quantity to 8, ClosePopupAndRevertChanges sets it back to 5.
        /// </summary>
        public void ShowDefaultRawMaterialPopup(bool isSavingCurrentQuantity)
        {
            if (isSavingCurrentQuantity)
            {
                LastQuantity = Quantity;
            }

            RawMaterialPopupType = PopupType.None;
            UpdateUi();
        }
        /// <summary>
        /// From the location view this goes back to no popup. From the batch view it steps back to
        /// the location view and selects the location tab. For any other popup it only refreshes.
        /// Exceptions are only logged.
        /// </summary>
        public void OnClickingBackInRawMaterialPopup()
        {
            try
            {
                if (RawMaterialPopupType == PopupType.LocationsView)
                {
                    ShowDefaultRawMaterialPopup(isSavingCurrentQuantity: false);
                }
                else if (RawMaterialPopupType == PopupType.BatchView)
                {
                    RawMaterialPopupType = PopupType.LocationsView;
                    SelectedRawMaterialPopupTabHeaderIndex = ConstantValues.IndexOfSelectLocation;
                }
                UpdateUi();


            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }
        }
        private void OnParentClosingPopup()
        {
            Parent.ClosePopup();
        }
        /// <summary>
        /// Maps Overview and Attachments to the matching tab index of the finish-good popup. Any
        /// other popup type returns false without opening anything.
        /// </summary>
        private async Task<bool> OnClickFinishGoodItemAsync(PopupType popupType)
        {
            try
            {
                switch (popupType)
                {
                    case PopupType.Overview:
                        return await Parent.ShowFinishGoodPopupAsync(this, finishGoodTabIndex: ConstantValues.IndexOfManufactureOverviewTab);
                    case PopupType.Attachments:
                        return await Parent.ShowFinishGoodPopupAsync(this, finishGoodTabIndex: ConstantValues.IndexOfManufactureAttachmentTab);
                }
                return false;
            }
            catch (Exception ex)
            {
                await Parent.HandleExceptionAsync(ex);
                return false;
            }
        }

        /// <summary>
        /// Raises a fixed set of derived properties and then asks Parent to refresh its own view.
        /// It always returns true, so callers can return its result directly.
        /// </summary>
        public bool UpdateUi()
        {
            RaisePropertyChanged(() => FilteredRawMaterialBatchList);
            RaisePropertyChanged(() => FilteredRawMaterialLocationList);

            RaisePropertyChanged(() => FinishGoodErrorMessage);

            RaisePropertyChanged(() => IsAttachmentTabVisibe);
            RaisePropertyChanged(() => IsEditingBatch);
            RaisePropertyChanged(() => IsEditingLocation);
            RaisePropertyChanged(() => IsError);
            RaisePropertyChanged(() => IsConfirmButtonEnabled);
            RaisePropertyChanged(() => IsConfirmRawMaterialButtonVisible);
            RaisePropertyChanged(() => IsOverviewOrAttachmentTabVisible);
            RaisePropertyChanged(() => IsOverviewTabVisible);
            RaisePropertyChanged(() => IsRawMaterialPopupVisible);
            RaisePropertyChanged(() => IsRemarkInputVisible);
            RaisePropertyChanged(() => IsSelectingAttachmentSourcePopupVisible);
            RaisePropertyChanged(() => IsTotalRawMaterialVisible);
            RaisePropertyChanged(() => LocationTabHeaders);
            RaisePropertyChanged(() => QuantityText);

            RaisePropertyChanged(() => RawMaterialBatchList);
            RaisePropertyChanged(() => RawMaterialItems);
            RaisePropertyChanged(() => RawMaterialLocationList);
            RaisePropertyChanged(() => RawMaterialMetaSearchText);
            RaisePropertyChanged(() => SaveButtonText);
            RaisePropertyChanged(() => SelectedRawMaterialPopupTabHeaderIndex);
            RaisePropertyChanged(() => TabHeaderSelectedIndex);
            RaisePropertyChanged(() => TotalRawMaterialText);
            Parent?.UpdateUIBasedOnPropertiesChanged();

            return true;
        }

        /// <summary>
        /// Parent lets the user pick a raw material. A null result means nothing was chosen and
        /// returns false. Exceptions are logged and also return false.
        /// </summary>
        public async Task<bool> AddRawMaterialViaProductSelectionAsync()
        {
            try
            {
                var newRawMaterialItem = await Parent.SelectRawMaterialAsync(this);
                if (newRawMaterialItem == null)
                    return false;
                RawMaterialItems.Add(newRawMaterialItem);
                RawMaterialItems = RawMaterialItems;
                return UpdateUi();
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                return false;
            }
        }

        /// <summary>
        /// BillOfMaterials is stored before the early exits, so the guided flags update even when
        /// nothing is added. The method stops when the product is missing, the bill is empty, or
        /// raw materials already exist, so existing lines are never replaced. Otherwise it caches
        /// the bill's products and adds one guided raw material per entry. For example, a bill with
        /// two entries on an empty list adds two items that share one location list.
        /// </summary>
        public async Task<bool> UpdateRawMaterialsViaBillOfMaterialsAsync()
        {
            try
            {
                var parentProduct = Product;
                if (parentProduct == null)
                {
                    return false;
                }
                BillOfMaterials = parentProduct.GetBillOfMaterials() ?? new List<WpBillOfMaterial>();
                if (BillOfMaterials.Count <= 0)
                    return false;

                if (RawMaterialItems.Any())
                {
                    return false;
                }

                var ids = WpProductExtensionMethods.GetProductIdsFromBillOfMaterials(BillOfMaterials);

                await _productRepository.FetchAndCacheProductsAsync(CurrentSupplier, ids);
                // Built without an edited raw material, so every location in this shared list
                // shows a stock of zero.
                RawMaterialLocationList = GetRawMaterialLocationList(editedRawMaterial: null);
                var toAddRawMaterials = BillOfMaterials
                    .Select(i => new RawMaterialItemViewModel(
                        finishGoodParent: this,
                        source: i,
                        isGuided: true,
                        finishGoodQuantity: Quantity,
                        locationList: RawMaterialLocationList,
                        canEdit: CanEditFinishGood)).ToList();
                RawMaterialItems.AddRange(toAddRawMaterials);
                RawMaterialItems = RawMaterialItems;
                return true;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                Parent?.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Setting Quantity also runs the change handler registered in the constructor, so the
        /// restored value reaches the raw materials before the popup closes.
        /// </summary>
        public bool ClosePopupAndRevertChanges()
        {
            Quantity = LastQuantity;
            return Parent.ClosePopup();
        }

        /// <summary>
        /// After saving, refreshes Parent.SelectedFinishGoodItem, or the static
        /// CurrentFinishGoodItem when the parent has none, and then closes the popup.
        /// </summary>
        public async Task<bool> ConfirmRawMaterialsAsync()
        {
            // The toast and close run only when saving succeeds.
            if (!await SaveFinishGoodToLocalDatabaseAsync())
                return false;
            Dialog.ShowToast(AppResource.RawMaterialsAreSaved);
            var currentItem = Parent.SelectedFinishGoodItem ?? CurrentFinishGoodItem;
            currentItem?.UpdateUi();
            return Parent.ClosePopup();
        }

        /// <summary>
        /// Loads the cart through Parent and finds its finished-good line. If there is no such line
        /// it returns false and saves nothing. On an exception it returns whatever
        /// HandleExceptionAsync returns, so ConfirmRawMaterialsAsync continues only when that value
        /// is true.
        /// </summary>
        private async Task<bool> SaveFinishGoodToLocalDatabaseAsync()
        {
            try
            {
                var cart = Parent.GetCartFromLocalDataBase();
                var finishGoodItem = InventoryCartService.GetFinishGoodCartLineItemFromCart(cart);
                if (finishGoodItem == null)
                {
                    return false;
                }

                finishGoodItem.Quantity = Quantity;
                finishGoodItem.Remark = Remarks;
                finishGoodItem.RawMaterials = CreateRawMaterials();

                // The cart's addon dictionary is replaced rather than merged, so afterwards it
                // holds at most the Attachment entry.
                cart.CheckoutAddOns = CreateCartCheckoutAddonList();

                return Parent.SaveCartToLocalDataBase(cart);
            }
            catch (Exception ex)
            {
                return await Parent.HandleExceptionAsync(ex);
            }
        }

        /// <summary>
        /// Adds the file addon only when it has a value, under the "Attachment" key that
        /// GetFileCheckoutAddonFromCart and GetFileCheckoutAddonFromOrder read back.
        /// </summary>
        private Dictionary<string, WpCheckoutAddOn> CreateCartCheckoutAddonList()
        {
            var list = new Dictionary<string, WpCheckoutAddOn>();
            if (FileCheckoutAddon?.HasValue == true)
            {
                var fileCheckoutAddOn = FileCheckoutAddon.ConvertToWpCheckoutAddon();
                list["Attachment"] = fileCheckoutAddOn;
            }

            return list;
        }

        private List<RawMaterialCartLineItem> CreateRawMaterials()
        {
            return RawMaterialCartLineItem.CreateCartRawMaterials(RawMaterialItems);
        }

        /// <summary>
        /// Builds a location list with stock figures for the given raw material and shows it
        /// through the static ManufactureViewModel.CurrentManufactureViewModel, which must be set
        /// at that moment.
        /// </summary>
        public bool EditLocationOfRawMaterial(IRawMaterialItemViewModel updated)
        {
            EditedRawMaterial = updated;
            RawMaterialLocationList = GetRawMaterialLocationList(EditedRawMaterial);
            return ManufactureViewModel.CurrentManufactureViewModel.DisplayRawMaterialListInCurrentPage(RawMaterialLocationList);
        }
        /// <summary>
        /// Defines a non-compulsory file addon named "Attachment" for the
        /// "StockItemAssemblyCartName" cart. If the service returns a different addon type, the
        /// cast throws, the exception is logged, and null is returned.
        /// </summary>
        private CheckoutAddonFileItemViewModel CreateFileCheckoutAddon(bool isEditable)
        {
            try
            {
                var source = new WpSpOrderCheckoutAddon
                {
                    Name = "Attachment",
                    Type = "file",
                    Options = new List<WpSpOrderCheckoutAddonOption>(),
                    IsDisplayed = true,
                    IsCompulsory = false
                };
                return (CheckoutAddonFileItemViewModel)_checkoutAddonService.CreateCheckoutAddon(source, "StockItemAssemblyCartName", CheckoutAddonTypes.FileType, isEditable);
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs the addon's camera command and then closes the popup through
        /// Parent.RunInForeground. It returns true even when FileCheckoutAddon is null, in which
        /// case only the popup closes. PickPhoto and PickFiles follow the same pattern.
        /// </summary>
        public bool TakePhoto()
        {
            Parent.RunInForeground(() =>
            {
                FileCheckoutAddon?.TakePhotoCommand.Execute(null);
                CloseRawMaterialMetaPopup();
            });
            return true;
        }

        public bool PickPhoto()
        {
            Parent.RunInForeground(() =>
            {
                FileCheckoutAddon?.PickPhotoCommand.Execute(null);
                CloseRawMaterialMetaPopup();
            });
            return true;
        }

        public bool PickFiles()
        {
            Parent.RunInForeground(() =>
            {
                FileCheckoutAddon?.PickFilesCommand.Execute(null);
                CloseRawMaterialMetaPopup();
            });
            return true;
        }

        private CheckoutAddonFileItemViewModel GetFileCheckoutAddonFromCart()
        {
            var checkoutAddon = _checkoutAddonService.GetCheckoutAddOn("StockItemAssemblyCartName", "Attachment");
            if (checkoutAddon == null)
            {
                return CreateFileCheckoutAddon(isEditable: true);
            }

            var source = new KeyValuePair<string, WpCheckoutAddOn>("Attachment", checkoutAddon);
            return _checkoutAddonService.ConvertToCheckOutAddon<CheckoutAddonFileItemViewModel>(source);
        }

        /// <summary>
        /// Returns null when the order has no addons or no "Attachment" key. Unlike the cart path,
        /// the conversion also receives OrderSource.
        /// </summary>
        private CheckoutAddonFileItemViewModel GetFileCheckoutAddonFromOrder()
        {
            var checkoutAddons = OrderSource?.CheckoutAddOns ?? new Dictionary<string, WpCheckoutAddOn>();
            if (checkoutAddons.Count <= 0)
            {
                return null;
            }

            var containingAttachmentInKey = checkoutAddons.ContainsKey("Attachment");
            if (!containingAttachmentInKey)
            {
                return null;
            }

            var checkoutAddon = checkoutAddons["Attachment"];
            var source = new KeyValuePair<string, WpCheckoutAddOn>("Attachment", checkoutAddon);
            return _checkoutAddonService.ConvertToCheckOutAddon<CheckoutAddonFileItemViewModel>(source, OrderSource);
        }

        /// <summary>
        /// Pushes the new quantity into the raw materials and then refreshes the view. Exceptions
        /// go to Parent.HandleException.
        /// </summary>
        private void OnChangingFinishGoodQuantity()
        {
            try
            {
                UpdateQuantitiesOfRawMaterials();
                UpdateUi();
            }
            catch (Exception ex)
            {
                Parent.HandleException(ex);
            }
        }

        /// <summary>
        /// Gives each raw material the current finished-good quantity and refreshes it. A null
        /// collection is treated as empty.
        /// </summary>
        private bool UpdateQuantitiesOfRawMaterials()
        {
            foreach (var item in RawMaterialItems ?? new ObservableCollection<RawMaterialItemViewModel>())
            {
                item.FinishGoodQuantity = Quantity;
                item.UpdateUi();
            }
            return true;
        }

        /// <summary>
        /// Starts from the destination branch locations and keeps only those with a Branch. Stock
        /// is zero when there is no edited raw material, no product found, no variations, or no
        /// variation matching the unit. Only when a variation matches is stock read per branch and
        /// the product attached to each row. Exceptions give an empty list.
        /// </summary>
        private ObservableCollection<LocationBatchItemViewModel> GetRawMaterialLocationList(IRawMaterialItemViewModel editedRawMaterial)
        {
            try
            {
                var branchIdsToShareOverwrite = new List<int>();
                var locationListBase = (_destinationsViewModel.GetToBranchLocations(string.Empty) ?? new ObservableCollection<LocationItemViewModel>());
                var locationList = locationListBase.Where(i => i.Branch != null).ToObservableCollection();
                
                if (editedRawMaterial == null)
                {
                    return locationList.Select(i => 
                    {
                        var branch = i.Branch;
                        var branchId = i.BranchId;
                        var name = i.Name;
                        var code = i.Code;
                        const decimal quantity = decimal.Zero;
                        var uom = string.Empty;
                        var isEditable = true;
                        const PopupType popupType = PopupType.LocationsView;

                        return new LocationBatchItemViewModel(this, source: branch, product: null, name: name,
                        code: code, stock: quantity, uom: uom, isArrowVisible: isEditable, popupType: popupType);
                    }).ToObservableCollection();
                }

                // Uses the raw material's own product when it has one. Otherwise it looks the
                // product up by SKU or variation SKU for the current supplier.
                var product = editedRawMaterial.Product ?? _productRepository.GetProductBySkuOrVariationSku(
                    CurrentSupplier, 
                    sku: editedRawMaterial.ProductSku);

                var rawMaterialUom = editedRawMaterial.Uom;

                if (product == null)
                {
                    return locationList.Select(i =>
                    {
                        var branch = i.Branch;
                        var branchId = i.BranchId;
                        var name = i.Name;
                        var code = i.Code;
                        decimal quantity = decimal.Zero;
                        string uom = rawMaterialUom;
                        var isEditable = true;
                        const PopupType popupType = PopupType.LocationsView;

                        return new LocationBatchItemViewModel(this, source: branch, product: null, name: name,
                            code: code, stock: quantity, uom: uom, isArrowVisible: isEditable, popupType: popupType);
                    }).ToObservableCollection();
                }
                else if ((product?.Variations ?? new List<WpVariation>()).Count <= 0)
                {
                    return locationList.Select(i =>
                    {
                        var branch = i.Branch;
                        var branchId = i.BranchId;
                        var name = i.Name;
                        var code = i.Code;
                        decimal quantity = decimal.Zero;
                        string uom = rawMaterialUom;
                        var isEditable = true;
                        const PopupType popupType = PopupType.LocationsView;

                        return new LocationBatchItemViewModel(this, source: branch, product: null, name: name,
                            code: code, stock: quantity, uom: uom, isArrowVisible: isEditable, popupType: popupType);
                    }).ToObservableCollection();
                }
                // Looks for a variation matching the raw material's unit under the "uom" attribute
                // first and under "variations" second.
                var byUomVariation = _productIntegrity.GetSelectedVariation(product, "uom", rawMaterialUom);
                byUomVariation ??= _productIntegrity.GetSelectedVariation(product, "variations", rawMaterialUom);
                if (byUomVariation == null)
                {
                    return locationList.Select(i =>
                    {
                        var branch = i.Branch;
                        var branchId = i.BranchId;
                        var name = i.Name;
                        var code = i.Code;
                        decimal quantity = decimal.Zero;
                        string uom = rawMaterialUom;
                        var isEditable = true;
                        const PopupType popupType = PopupType.LocationsView;

                        return new LocationBatchItemViewModel(this, source: branch, product: null, name: name, 
                            code: code, stock: quantity, uom: uom, isArrowVisible: isEditable, popupType: popupType);
                    }).ToObservableCollection();
                }
                return locationList.Select(i =>
                {
                    var branch = i.Branch;
                    var branchId = i.BranchId;
                    var quantity = _productIntegrity.GetStockQuantityBasedOnBranchId(byUomVariation, branchId, branchIdsToShareOverwrite);
                    var name = i.Name;
                    var code = i.Code;
                    var uom = rawMaterialUom;
                    var isEditable = true;
                    const PopupType popupType = PopupType.LocationsView;

                    return new LocationBatchItemViewModel(this, source: branch, product: product, name: name,
                    code: code, stock: quantity, uom: uom, isArrowVisible: isEditable, popupType: popupType);
                }).ToObservableCollection();
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                return new ObservableCollection<LocationBatchItemViewModel>();
            }
        }

        /// <summary>
        /// Removes the item only after the user confirms the message built by InventoryCartService.
        /// This method has no try block, so exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> DeleteRawMaterialAsync(RawMaterialItemViewModel deleted)
        {
            var message = InventoryCartService.GetMessageForDeletingRawMaterial(deleted);
            var shouldDelete = await Dialog.ConfirmAsync(message);
            if (!shouldDelete)
            {
                return false;
            }
            RawMaterialItems.Remove(deleted);
            return UpdateUi();
        }

        /// <summary>
        /// A positive quantity is always valid. A zero or negative quantity is valid only in a
        /// guided assembly where at least one raw material has a positive quantity. Example: in a
        /// guided assembly with quantities 0 and 2, the 0 item passes, but it fails when all items
        /// are 0 or when the assembly is not guided.
        /// </summary>
        internal static bool ValidateRawMaterialQuantity(RawMaterialItemViewModel validated, IFinishGoodItemViewModel finishGoodParent)
        {
            if (validated.Quantity > decimal.Zero)
            {
                return true;
            }

            if (!finishGoodParent.IsGuidedStockItemAssembly)
            {
                return false;
            }

            return (finishGoodParent.RawMaterialItems ?? new ObservableCollection<RawMaterialItemViewModel>()).Any(i => i.Quantity > decimal.Zero);

        }

        /// <summary>
        /// Runs from the handler registered in the constructor whenever RawMaterialMetaSearchText
        /// changes.
        /// </summary>
        private void OnChangingMetaSearchText()
        {
            RaisePropertyChanged(() => FilteredRawMaterialBatchList);
            RaisePropertyChanged(() => FilteredRawMaterialLocationList);
        }
    }
}
