/*
 * Holds an editable copy of one cart line for a tabbed popup, and writes quantity, batch number
 * and remark back to the line on request. The constructor copies the line into bindable
 * properties, builds the Incoterm Type list and the tab keys, then registers handlers so each
 * quantity change reprices through the cart service and relabels the confirm button. Every command
 * property returns a new instance on each read, so setters raise command names when their
 * CanExecute inputs change. Incoterm editing switches PageViewType between the main view and a
 * selection list, and IncotermMode decides whether a pick or removal touches Type, From or To.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Edits one cart line in a popup with tabs: Overview, then Annotation and Delivery when they
    /// are visible. The edits are held here and copied to CartLineItem only by
    /// RefreshAndUpdatePriceAndQuantityCartLineItem.
    /// </summary>
    public class EditCartItemViewModel : BaseItemViewModel, ILineItemViewModel
    {
        /// <summary>
        /// Used only by ScanBarcodeAsync, which fills the batch or serial number from a scan.
        /// </summary>
        private readonly IBarcodeScannerService      _barcodeScanner;
        /// <summary>
        /// Read live by several flags (remark, stock, tax display, currency, Incoterm entries), so
        /// nothing here caches a settings value.
        /// </summary>
        private readonly ISettingsService            _settings;
        /// <summary>
        /// Serves two purposes here: resolving the document type from CartName for the Incoterm
        /// check, and repricing the line each time Quantity changes.
        /// </summary>
        private readonly ICartService                _cart;
        /// <summary>
        /// Decides from the cart's document type whether Incoterm fields take part at all.
        /// </summary>
        private readonly ITradeAgreementService      _tradeAgreementService;
        /// <summary>
        /// The cart item whose Product decides IsComplexItem. The quantity handler prices against
        /// the constructor argument instead of this field.
        /// </summary>
        private          CartItemViewModel           _initialCartItemViewModel;
        /// <summary>
        /// The line being edited. It receives edits only when
        /// RefreshAndUpdatePriceAndQuantityCartLineItem runs, and UpdatePrices reads its TaxRate.
        /// </summary>
        private          CartLineItem                _cartLineItem;
        private          EditCartItemMode            _editCartItemMode;
        /// <summary>
        /// Maps each visible segment position to its tab mode. It is built once by
        /// InitializeMenuTabs and read by SelectedIndex and ChangeToAnnotationTabFromCartViewModel.
        /// </summary>
        private          IList<KeyValuePair<int, EditCartItemMode>> _menuTabs;
        private          int                         _selectedIndex;
        private          string                      _confirmButtonText;
        private          string                      _cartName;
        private          ObservableCollection<EditCartItemViewModel> _editCartItemViewModels = new ObservableCollection<EditCartItemViewModel>();
        private          bool                                        _canEditLineItemDeliveryAddress;
        private          bool                                        _isDiscounted;
        private          bool                                        _isPriceVisible;
        private          bool                                        _isPriceEdited;
        private          bool                                        _isShowPriceVisible;
        private          bool                                        _isProductDiscounted;
        private          bool                                        _isEditUnitPriceVisible;
        private          string                                      _discountText;
        private          decimal                                     _unitPriceBasedOnDocument;
        private          decimal                                     _productTaxInclusiveRegularPrice;
        private          decimal                                     _productRegularPrice;
        private          decimal                                     _productTaxInclusiveUnitPrice;
        private          string                                      _productSku;
        private          string                                      _productDisplayName;
        private          decimal                                     _productUnitPrice;
        private          string                                      _imageUrl;
        private          decimal                                     _quantity;

        /// <summary>
        /// The entries the Incoterm selection view lists. InitializeIncoterm fills it with the Type
        /// entries.
        /// </summary>
        private ObservableCollection<IncotermSelectionItemViewModel> _incotermSelectionItemList = new ObservableCollection<IncotermSelectionItemViewModel>();
        private          ObservableCollection<IncotermSelectionItemViewModel>        _incotermTypeList = new ObservableCollection<IncotermSelectionItemViewModel>();
        private          ObservableCollection<IncotermSelectionItemViewModel>        _incotermFromList = new ObservableCollection<IncotermSelectionItemViewModel>();
        private          ObservableCollection<IncotermSelectionItemViewModel>        _incotermToList = new ObservableCollection<IncotermSelectionItemViewModel>();
        /// <summary>
        /// Starts on the main view. NavigateEditIncotermFunction switches to the selection list,
        /// and picking an item or ReturnDefaultPopupViewFunction switches back.
        /// </summary>
        private          PopupType                                                   _pageViewType = PopupType.CartItemMainView;

        public CartItemViewModel InitialCartItemViewModel
        {
            get => _initialCartItemViewModel;
            set
            {
                // object.Equals compares through the item's own Equals and treats two nulls as
                // equal, so assigning the same item again sends no notifications.
                if (Equals(_initialCartItemViewModel, value))
                {
                    return;
                }

                _initialCartItemViewModel = value;
                // IsComplexItem, the batch and serial flags, and the two option commands whose
                // CanExecute uses those flags all depend on the new item's Product, so each is
                // raised.
                RaisePropertyChanged(() => IsComplexItem);
                RaisePropertyChanged(() => IsSerialNumberModeEnabled);
                RaisePropertyChanged(() => SelectSerialNumberOptionCommand);
                RaisePropertyChanged(() => IsBatchModeEnabled);
                RaisePropertyChanged(() => SelectBatchOptionCommand);
                RaisePropertyChanged(() => InitialCartItemViewModel);
            }
        }

        /// <summary>
        /// Replacing the line raises only its own name. Copied fields such as Quantity or Remark
        /// keep the values read at construction.
        /// </summary>
        public CartLineItem CartLineItem
        {
            get => _cartLineItem;
            set
            {
                if (Equals(_cartLineItem, value))
                {
                    return;
                }

                _cartLineItem = value;
                RaisePropertyChanged(() => CartLineItem);
            }
        }

        public EditCartItemMode EditCartItemMode
        {
            get => _editCartItemMode;
            set
            {
                if (_editCartItemMode == value)
                {
                    return;
                }

                _editCartItemMode = value;
                // The three tab flags and IsIncotermVisible are computed from the mode, so each is
                // raised to keep every tab panel and the Incoterm section in step.
                RaisePropertyChanged(() => IsOverviewTab);
                RaisePropertyChanged(() => IsAnnotationTab);
                RaisePropertyChanged(() => IsDeliveryTab);
                RaisePropertyChanged(() => IsIncotermVisible);
                RaisePropertyChanged(() => EditCartItemMode);
            }
        }

        /// <summary>
        /// Private, and compared by reference through object.Equals, so a new list with the same
        /// pairs still replaces the old one and notifies.
        /// </summary>
        private IList<KeyValuePair<int, EditCartItemMode>> MenuTabs
        {
            get => _menuTabs;
            set
            {
                if (Equals(MenuTabs, value))
                {
                    return;
                }

                _menuTabs = value;
                RaisePropertyChanged(() => MenuTabs);
            }
        }

        public int SelectedIndex {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value)
                {
                    return;
                }

                _selectedIndex = value;
                // The index is raised before the mode changes. For example, with Annotation hidden
                // and Delivery shown, index 1 maps to Delivery, and an index of 2 matches no key.
                RaisePropertyChanged(() => SelectedIndex);
                // The index maps back to a mode through MenuTabs, so MenuTabs must be built before
                // any index is set. If no key matches, FirstOrDefault gives a default pair, and
                // the mode becomes the enum's default value.
                EditCartItemMode = MenuTabs.FirstOrDefault(x => x.Key == _selectedIndex).Value;
            }
        }

        /// <summary>
        /// Set by UpdateConfirmButtonText whenever the quantity or the overview option changes.
        /// </summary>
        public string ConfirmButtonText
        {
            get => _confirmButtonText;
            set
            {
                if (string.Equals(_confirmButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _confirmButtonText = value;
                RaisePropertyChanged(() => ConfirmButtonText);
            }
        }

        public string CartName
        {
            get => _cartName;
            set
            {
                if (string.Equals(_cartName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cartName = value;
                // IsIncotermEnable asks the cart and trade agreement services again on each read,
                // so raising it makes bindings re-evaluate it for the new cart name.
                RaisePropertyChanged(() => IsIncotermEnable);
                RaisePropertyChanged(() => IsIncotermVisible);
                RaisePropertyChanged(() => CartName);
            }
        }

        /// <summary>
        /// Each flag compares the mode with a different value, so at most one of the three is true
        /// at a time.
        /// </summary>
        public bool IsOverviewTab => EditCartItemMode == EditCartItemMode.Overview;

        public bool IsAnnotationTab => EditCartItemMode == EditCartItemMode.Annotation;

        public bool IsDeliveryTab => EditCartItemMode == EditCartItemMode.Delivery;

        public bool IsEditable => true;

        /// <summary>
        /// Reads the cloud settings on each access. It is refreshed through
        /// InitialCartItemViewModel, because IsComplexItem depends on it.
        /// </summary>
        public bool IsSerialNumberModeEnabled => _settings.CloudSettings.SettingsStock.EnableSerialNumber && !IsComplexItem;

        /// <summary>
        /// Like the serial number flag, it gates SelectBatchOptionCommand and is refreshed when
        /// InitialCartItemViewModel changes.
        /// </summary>
        public bool IsBatchModeEnabled => _settings.CloudSettings.SettingsStock.EnableBatching && !IsComplexItem;

        /// <summary>
        /// Read on each access, but the constructor uses it once to decide the Annotation segment
        /// and tab key, so a later settings change does not rebuild the tabs.
        /// </summary>
        public bool IsAddRemarkVisible => _settings.CloudSettings.SettingsCart.EnableCartLineItemRemarkEdit;

        /// <summary>
        /// Needs InitialCartItemViewModel and its Product to be non-null, or reading it throws. A
        /// bundle or a composite counts as complex, which turns off both batch and serial number
        /// modes.
        /// </summary>
        public bool IsComplexItem => InitialCartItemViewModel.Product.IsComposite || InitialCartItemViewModel.Product.IsBundle;

        /// <summary>
        /// Taken from the constructor argument and exposed for binding. Nothing else in this class
        /// reads it.
        /// </summary>
        public bool CanEditLineItemDeliveryAddress
        {
            get => _canEditLineItemDeliveryAddress;
            set
            {
                if (_canEditLineItemDeliveryAddress == value)
                {
                    return;
                }

                _canEditLineItemDeliveryAddress = value;
                RaisePropertyChanged(() => CanEditLineItemDeliveryAddress);
            }
        }

        /// <summary>
        /// Fixed at true, so IsDeliveryVisible is always true and the Delivery segment and tab key
        /// are always added.
        /// </summary>
        public bool IsAddLineItemShippingAddressVisible => true;

        /// <summary>
        /// The Annotation tab appears only when remark editing is enabled for cart lines.
        /// </summary>
        public bool IsAnnotationVisible => IsAddRemarkVisible;

        public bool IsDeliveryVisible => IsAddLineItemShippingAddressVisible;

        /// <summary>
        /// Adding has no upper limit here, so AddQuantityCommand can always execute.
        /// </summary>
        public bool IsAddingQuantityEnabled => true;

        /// <summary>
        /// True while one unit can be taken away without going negative. For example, 1 gives true
        /// (1 − 1 = 0), and 0.5 gives false.
        /// </summary>
        public bool IsSubtractingQuantityEnabled => Quantity - 1 >= 0;

        public bool IsDiscounted
        {
            get => _isDiscounted;
            set
            {
                if (_isDiscounted == value)
                {
                    return;
                }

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
                {
                    return;
                }

                _isPriceVisible = value;
                RaisePropertyChanged(() => IsPriceVisible);
            }
        }

        /// <summary>
        /// Copied from the line during construction and again by UpdatePrices.
        /// </summary>
        public bool IsPriceEdited
        {
            get => _isPriceEdited;
            set
            {
                if (_isPriceEdited == value)
                {
                    return;
                }

                _isPriceEdited = value;
                RaisePropertyChanged(() => IsPriceEdited);
            }
        }

        /// <summary>
        /// The backing field is _isShowPriceVisible. The constructor sets it from canViewPrice, and
        /// with it false no unit price editing is offered.
        /// </summary>
        public bool ShowPrice
        {
            get => _isShowPriceVisible;
            set
            {
                if (_isShowPriceVisible == value)
                {
                    return;
                }

                _isShowPriceVisible = value;
                RaisePropertyChanged(() => ShowPrice);
            }
        }

        /// <summary>
        /// Read from the site metadata on each access. Nothing raises it, so bindings keep the
        /// first value they read.
        /// </summary>
        public bool ShouldDisplayPriceInclusiveOfTax => _settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;

        public bool IsProductDiscounted
        {
            get => _isProductDiscounted;
            set
            {
                if (_isProductDiscounted == value)
                {
                    return;
                }

                _isProductDiscounted = value;
                RaisePropertyChanged(() => IsProductDiscounted);
            }
        }

        /// <summary>
        /// Computed once, by SetIsEditUnitPriceVisible during construction.
        /// </summary>
        public bool IsEditUnitPriceVisible
        {
            get => _isEditUnitPriceVisible;
            set
            {
                if (_isEditUnitPriceVisible == value)
                {
                    return;
                }

                _isEditUnitPriceVisible = value;
                RaisePropertyChanged(() => IsEditUnitPriceVisible);
            }
        }

        public string DiscountText
        {
            get => _discountText;
            set
            {
                if (string.Equals(_discountText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _discountText = value;
                RaisePropertyChanged(() => DiscountText);
            }
        }

        public decimal UnitPriceBasedOnDocument
        {
            get => _unitPriceBasedOnDocument;
            set
            {
                // decimal.Equals ignores scale, so changing 5.0 to 5.00 counts as no change and
                // raises nothing. The same holds for every decimal setter here.
                if (decimal.Equals(_unitPriceBasedOnDocument, value))
                {
                    return;
                }

                _unitPriceBasedOnDocument = value;
                RaisePropertyChanged(() => UnitPriceBasedOnDocument);
            }
        }
        /// <summary>
        /// Set only by UpdateDerivedPrices, from ProductRegularPrice and the line's tax rate.
        /// </summary>
        public decimal ProductTaxInclusiveRegularPrice
        {
            get => _productTaxInclusiveRegularPrice;
            set
            {
                if (decimal.Equals(_productTaxInclusiveRegularPrice, value))
                {
                    return;
                }

                _productTaxInclusiveRegularPrice = value;
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
            }
        }

        /// <summary>
        /// The setter does not recompute the tax-inclusive price. That is why
        /// InitialiseViewModelProperties and UpdatePrices call UpdateDerivedPrices after setting
        /// it.
        /// </summary>
        public decimal ProductRegularPrice
        {
            get => _productRegularPrice;
            set
            {
                if (decimal.Equals(_productRegularPrice, value))
                {
                    return;
                }

                _productRegularPrice = value;
                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        /// <summary>
        /// Derived from ProductUnitPrice in UpdateDerivedPrices. The quantity handler changes
        /// ProductUnitPrice without calling that method.
        /// </summary>
        public decimal ProductTaxInclusiveUnitPrice
        {
            get => _productTaxInclusiveUnitPrice;
            set
            {
                if (decimal.Equals(_productTaxInclusiveUnitPrice, value))
                {
                    return;
                }

                _productTaxInclusiveUnitPrice = value;
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
            }
        }


        /// <summary>
        /// Read from settings on each access, with no change notification.
        /// </summary>
        public string CurrencySymbol
        {
            get => _settings.CurrencySymbol;
        }

        public string ProductSku
        {
            get => _productSku;
            set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }

        public string ProductDisplayName
        {
            get => _productDisplayName;
            set
            {
                if (string.Equals(_productDisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productDisplayName = value;
                RaisePropertyChanged(() => ProductDisplayName);
            }
        }

        /// <summary>
        /// Written from the line at construction, by UpdatePrices, and by the quantity handler with
        /// the cart service's price for the new quantity.
        /// </summary>
        public decimal ProductUnitPrice
        {
            get => _productUnitPrice;
            set
            {
                if (decimal.Equals(_productUnitPrice, value))
                {
                    return;
                }

                _productUnitPrice = value;
                // Total depends on this price, so it is raised here as well.
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }

        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _imageUrl = value;
                // IsImageVisible treats null, empty and whitespace-only URLs alike as no image.
                RaisePropertyChanged(() => IsImageVisible);
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        /// <summary>
        /// A decimal, so fractional quantities such as 2.5 are allowed. Negative values are clamped
        /// to 0 by the handler the constructor registers.
        /// </summary>
        public decimal Quantity
        {
            get => _quantity;
            set
            {
                if (decimal.Equals(_quantity, value))
                {
                    return;
                }

                // The commands are created anew on each read. Raising their names makes the
                // bindings fetch new instances, which re-checks CanExecute against the new
                // quantity.
                _quantity = value;
                RaisePropertyChanged(() => IsSubtractingQuantityEnabled);
                RaisePropertyChanged(() => SubtractQuantityCommand);
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => AddQuantityCommand);
                RaisePropertyChanged(() => SelectUomCommand);
                RaisePropertyChanged(() => Quantity);
            }
        }

        public ObservableCollection<EditCartItemViewModel> EditCartItemViewModels
        {
            get => _editCartItemViewModels;
            set
            {
                if (Equals(EditCartItemViewModels, value))
                {
                    return;
                }

                _editCartItemViewModels = value;
                RaisePropertyChanged(() => EditCartItemViewModels);
            }
        }

        private string _productAttributeOptionName;

        private IList<string> _productAttributeOptions;

        /// <summary>
        /// Copied from the line during construction. The setter compares through object.Equals,
        /// which for a List means by reference.
        /// </summary>
        public IList<string> ProductAttributeOptions
        {
            get => _productAttributeOptions;
            set
            {
                if (Equals(ProductAttributeOptions, value))
                {
                    return;
                }

                _productAttributeOptions = value;
                RaisePropertyChanged(() => ProductAttributeOptions);
            }
        }

        private string _productSelectedAttributeOption;

        /// <summary>
        /// The chosen option among ProductAttributeOptions, copied from the line.
        /// </summary>
        public string ProductSelectedAttributeOption
        {
            get => _productSelectedAttributeOption;
            set
            {
                if (string.Equals(_productSelectedAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productSelectedAttributeOption = value;
                RaisePropertyChanged(() => ProductSelectedAttributeOption);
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
                RaisePropertyChanged(() => ProductAttributeOptionName);
            }
        }

        private string _remark;

        /// <summary>
        /// One of the three values RefreshAndUpdatePriceAndQuantityCartLineItem writes back to the
        /// line.
        /// </summary>
        public string Remark
        {
            get => _remark;
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remark = value;
                RaisePropertyChanged(() => Remark);
            }
        }

        private string _batchNumber;

        /// <summary>
        /// HasBatchNumber is derived from it and raised here. Reevaluation clears it in Sku and
        /// SerialNumber modes, and a scan in Batch mode fills it.
        /// </summary>
        public string BatchNumber
        {
            get => _batchNumber;
            set
            {
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _batchNumber = value;
                RaisePropertyChanged(() => HasBatchNumber);
                RaisePropertyChanged(() => BatchNumber);
            }
        }

        private string _serialNumber;

        /// <summary>
        /// Filled from the first of the line's SerialNumbers, by a scan in serial mode, or set to
        /// empty by RemoveSerialNumberCommand and by reevaluation in Sku or Batch mode.
        /// </summary>
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _serialNumber = value;
                RaisePropertyChanged(() => HasSerialNumber);
                RaisePropertyChanged(() => SerialNumber);
            }
        }

        private ObservableCollection<DeliveryAddressItemViewModel> _deliveryAddresses;

        /// <summary>
        /// The setter is private, so the list is fixed at construction from the addresses passed
        /// in.
        /// </summary>
        public ObservableCollection<DeliveryAddressItemViewModel> DeliveryAddresses
        {
            get => _deliveryAddresses;
            private set
            {
                if (Equals(DeliveryAddresses, value))
                {
                    return;
                }

                _deliveryAddresses = value;
                RaisePropertyChanged(() => DeliveryAddresses);
            }
        }

        private WpAddress _selectedDeliveryAddress;

        /// <summary>
        /// Holds the address itself, not the list item that offered it. DisplayAddress is derived
        /// from it and raised here.
        /// </summary>
        public WpAddress SelectedDeliveryAddress
        {
            get => _selectedDeliveryAddress;
            set
            {
                if (Equals(_selectedDeliveryAddress, value))
                {
                    return;
                }

                _selectedDeliveryAddress = value;
                RaisePropertyChanged(() => DisplayAddress);
                RaisePropertyChanged(() => SelectedDeliveryAddress);
            }
        }

        /// <summary>
        /// A null address gives null text rather than an empty string.
        /// </summary>
        public string DisplayAddress => SelectedDeliveryAddress?.ToDisplayString();

        // Incoterm
        public string IncotermTitle => GetIncotermTitle(IncotermMode);

        /// <summary>
        /// Calls _cart and _tradeAgreementService on every read, which needs both services set.
        /// </summary>
        public bool IsIncotermEnable => GetIsIncotermEnabled();

        /// <summary>
        /// Shown only on the Delivery tab. It is raised from both the EditCartItemMode and the
        /// CartName setters, since it depends on both.
        /// </summary>
        public bool IsIncotermVisible => IsIncotermEnable && IsDeliveryTab;

        private IncotermMode _incotermMode;

        /// <summary>
        /// Tells the selection list which of Type, From or To it edits. The title and every
        /// Incoterm command are raised so bindings take fresh instances.
        /// </summary>
        public IncotermMode IncotermMode
        {
            get => _incotermMode;
            set
            {
                if (_incotermMode == value)
                {
                    return;
                }

                _incotermMode = value;
                RaisePropertyChanged(() => IncotermTitle);
                RaisePropertyChanged(() => SelectIncotermCommand);
                RaisePropertyChanged(() => RemoveIncotermCommand);
                RaisePropertyChanged(() => NavigateEditIncotermTypeCommand);
                RaisePropertyChanged(() => IncotermMode);
            }
        }

        /// <summary>
        /// Each read returns a new command, so the command properties are raised whenever the state
        /// they depend on changes.
        /// </summary>
        public ICommand SelectIncotermCommand => new Command<IncotermSelectionItemViewModel>(obj =>
        {
            SelectIncotermFucntion(obj);
        });

        /// <summary>
        /// Clears the field that belongs to the current IncotermMode.
        /// </summary>
        public ICommand RemoveIncotermCommand => new Command(() =>
        {
            RemoveIncotermFucntion();
        });

        /// <summary>
        /// Compared by reference, so a new collection with the same entries still notifies.
        /// </summary>
        public ObservableCollection<IncotermSelectionItemViewModel> IncotermSelectionItemList
        {
            get => _incotermSelectionItemList;
            set
            {
                if (Equals(IncotermSelectionItemList, value))
                {
                    return;
                }

                _incotermSelectionItemList = value;
                RaisePropertyChanged(() => IncotermSelectionItemList);
            }
        }

        private IncotermSelectionItemViewModel _selectedIncotermItem;

        /// <summary>
        /// The entry highlighted in the selection list. It can differ from the stored Type, From or
        /// To object, which is matched by name.
        /// </summary>
        public IncotermSelectionItemViewModel SelectedIncotermItem
        {
            get => _selectedIncotermItem;
            set
            {
                if (Equals(_selectedIncotermItem, value))
                {
                    return;
                }

                _selectedIncotermItem = value;
                RaisePropertyChanged(() => DisplaySelectedIncotermItem);
                RaisePropertyChanged(() => SelectedIncotermItem);
            }
        }

        public string DisplaySelectedIncotermItem => SelectedIncotermItem?.Name;

        /// <summary>
        /// Filled once by InitializeIncoterm from the site's Incoterm settings.
        /// </summary>
        public ObservableCollection<IncotermSelectionItemViewModel> IncotermTypeList
        {
            get => _incotermTypeList;
            set
            {
                if (Equals(IncotermTypeList, value))
                {
                    return;
                }

                _incotermTypeList = value;
                RaisePropertyChanged(() => NavigateEditIncotermTypeCommand);
                RaisePropertyChanged(() => IncotermTypeList);
            }
        }

        private IncotermSelectionItemViewModel _selectedIncotermType;

        /// <summary>
        /// Copied from the line during construction and replaced by a pick in Type mode. The
        /// Navigate command is raised with it.
        /// </summary>
        public IncotermSelectionItemViewModel SelectedIncotermType
        {
            get => _selectedIncotermType;
            set
            {
                if (Equals(_selectedIncotermType, value))
                {
                    return;
                }

                _selectedIncotermType = value;
                RaisePropertyChanged(() => DisplayIncotermType);
                RaisePropertyChanged(() => NavigateEditIncotermTypeCommand);
                RaisePropertyChanged(() => SelectedIncotermType);
            }
        }

        public string DisplayIncotermType => SelectedIncotermType?.Name;

        /// <summary>
        /// Searched by InitializeSelectedIncoterm when IncotermMode is From.
        /// </summary>
        public ObservableCollection<IncotermSelectionItemViewModel> IncotermFromList
        {
            get => _incotermFromList;
            set
            {
                if (Equals(IncotermFromList, value))
                {
                    return;
                }

                _incotermFromList = value;
                RaisePropertyChanged(() => NavigateEditIncotermTypeCommand);
                RaisePropertyChanged(() => IncotermFromList);
            }
        }

        private IncotermSelectionItemViewModel _selectedIncotermFrom;

        /// <summary>
        /// Copied from the line during construction and replaced by a pick in From mode.
        /// </summary>
        public IncotermSelectionItemViewModel SelectedIncotermFrom
        {
            get => _selectedIncotermFrom;
            set
            {
                if (Equals(_selectedIncotermFrom, value))
                {
                    return;
                }

                _selectedIncotermFrom = value;
                RaisePropertyChanged(() => DisplayIncotermFrom);
                RaisePropertyChanged(() => NavigateEditIncotermTypeCommand);
                RaisePropertyChanged(() => SelectedIncotermFrom);
            }
        }

        public string DisplayIncotermFrom => SelectedIncotermFrom?.Name;

        /// <summary>
        /// Searched by InitializeSelectedIncoterm when IncotermMode is To.
        /// </summary>
        public ObservableCollection<IncotermSelectionItemViewModel> IncotermToList
        {
            get => _incotermToList;
            set
            {
                if (Equals(IncotermToList, value))
                {
                    return;
                }

                _incotermToList = value;
                RaisePropertyChanged(() => NavigateEditIncotermTypeCommand);
                RaisePropertyChanged(() => IncotermToList);
            }
        }

        private IncotermSelectionItemViewModel _selectedIncotermTo;

        /// <summary>
        /// Copied from the line during construction and replaced by a pick in To mode.
        /// </summary>
        public IncotermSelectionItemViewModel SelectedIncotermTo
        {
            get => _selectedIncotermTo;
            set
            {
                if (Equals(_selectedIncotermTo, value))
                {
                    return;
                }

                _selectedIncotermTo = value;
                RaisePropertyChanged(() => DisplayIncotermTo);
                RaisePropertyChanged(() => NavigateEditIncotermTypeCommand);
                RaisePropertyChanged(() => SelectedIncotermTo);
            }
        }

        public string DisplayIncotermTo => SelectedIncotermTo?.Name;

        /// <summary>
        /// Unit price times quantity, for example 12.50 × 3 = 37.50. It is raised from both the
        /// ProductUnitPrice and the Quantity setters.
        /// </summary>
        public decimal Total => ProductUnitPrice * Quantity;

        private          bool  _canProceed;

        public bool       CanProceed
        {
            get => _canProceed;
            set
            {
                if (_canProceed == value)
                {
                    return;
                }

                _canProceed = value;
                RaisePropertyChanged(() => CanProceed);
            }
        }

        /// <summary>
        /// Null and empty both count as absent, so clearing to an empty string removes the number
        /// for HasSerialNumber and HasBatchNumber alike.
        /// </summary>
        public bool HasSerialNumber => !string.IsNullOrEmpty(SerialNumber);
        public bool HasBatchNumber  => !string.IsNullOrEmpty(BatchNumber);

        /// <summary>
        /// Switches the popup between the line editor and the Incoterm selection list.
        /// </summary>
        public PopupType PageViewType
        {
            get => _pageViewType;
            set
            {
                if (_pageViewType == value)
                {
                    return;
                }

                _pageViewType = value;
                RaisePropertyChanged(() => PageViewType);
            }
        }

        private EditCartItemOverviewOptions _editCartItemOverviewOptions;

        /// <summary>
        /// Decides what a scan fills, whether the confirm label shows 1 or the quantity, and which
        /// numbers reevaluation clears.
        /// </summary>
        public EditCartItemOverviewOptions EditCartItemOverviewOptions
        {
            get => _editCartItemOverviewOptions;
            set
            {
                if (_editCartItemOverviewOptions == value)
                {
                    return;
                }

                _editCartItemOverviewOptions = value;
                RaisePropertyChanged(() => EditCartItemOverviewOptions);
            }
        }

        private ObservableCollection<SfSegmentItem> _itemCollection;

        /// <summary>
        /// Null until the constructor builds it, and it stays null when the line passed in is null.
        /// </summary>
        public ObservableCollection<SfSegmentItem> ItemCollection
        {
            get => _itemCollection;
            set
            {
                if (Equals(ItemCollection, value))
                {
                    return;
                }

                _itemCollection = value;
                RaisePropertyChanged(() => ItemCollection);
            }
        }

        /// <summary>
        /// CanExecute is fixed at true through IsAddingQuantityEnabled.
        /// </summary>
        public ICommand AddQuantityCommand => new Command(AddQuantity, () => IsAddingQuantityEnabled);

        /// <summary>
        /// CanExecute is checked against the quantity when the command is read. For example, at 0
        /// it is false, and at 3 it is true.
        /// </summary>
        public ICommand SubtractQuantityCommand => new Command(SubtractQuantity, () => IsSubtractingQuantityEnabled);

        public ICommand ViewOverviewTabCommand => new Command(() => EditCartItemMode = EditCartItemMode.Overview);

        /// <summary>
        /// These commands set the mode without touching SelectedIndex. CanExecute follows
        /// IsAnnotationVisible here and IsDeliveryVisible on the next command.
        /// </summary>
        public ICommand ViewAnnotationTabCommand => new Command(() => EditCartItemMode = EditCartItemMode.Annotation, () => IsAnnotationVisible);

        public ICommand ViewDeliveryTabCommand => new Command(() => EditCartItemMode = EditCartItemMode.Delivery, () => IsDeliveryVisible);

        /// <summary>
        /// The Sku option has no CanExecute condition and is always available.
        /// </summary>
        public ICommand SelectSkuOptionCommand => new Command(() =>
        {
            EditCartItemOverviewOptions = EditCartItemOverviewOptions.Sku;
        });

        /// <summary>
        /// Disabled when batching is off in the stock settings or the item is a bundle or
        /// composite.
        /// </summary>
        public ICommand SelectBatchOptionCommand => new Command(() =>
        {
            EditCartItemOverviewOptions = EditCartItemOverviewOptions.Batch;
        }, () => IsBatchModeEnabled);

        public ICommand SelectSerialNumberOptionCommand => new Command(() =>
        {
            EditCartItemOverviewOptions = EditCartItemOverviewOptions.SerialNumber;
        }, () => IsSerialNumberModeEnabled);

        /// <summary>
        /// Sets an empty string, which HasSerialNumber treats as no serial number.
        /// </summary>
        public ICommand RemoveSerialNumberCommand => new Command(() =>
        {
            SerialNumber = string.Empty;
        });
        /// <summary>
        /// Runs AddQuantity, so each execution raises the quantity by one and fires the quantity
        /// handler.
        /// </summary>
        public ICommand SelectUomCommand => new Command(() =>
        {
            AddQuantity();
        });

        /// <summary>
        /// Only the address is kept, not the list item itself.
        /// </summary>
        public ICommand SelectDeliveryAddressCommand => new Command<DeliveryAddressItemViewModel>(x => { SelectedDeliveryAddress = x.Address; });

        /// <summary>
        /// The command wraps an async lambda that awaits the scan, so the value is stored only
        /// after the scanner returns.
        /// </summary>
        public ICommand ScanWithBarcodeScannerCommand => new Command(async () => { await ScanBarcodeAsync(); });

        /// <summary>
        /// Always opens the selection list in Type mode, whatever IncotermMode was before.
        /// </summary>
        public ICommand NavigateEditIncotermTypeCommand => new Command(() =>
        {
            NavigateEditIncotermFunction(IncotermMode.Type);
        });

        /// <summary>
        /// Returns to the line editor without changing any Incoterm selection.
        /// </summary>
        public ICommand ReturnDefaultPopupViewCommand => new Command(() =>
        {
            ReturnDefaultPopupViewFunction();
        });

        /// <summary>
        /// Builds the editor from a cart line. A null line still builds the Incoterm lists and the
        /// tab keys, but none of the line's values.
        /// </summary>
        public EditCartItemViewModel(IBarcodeScannerService                        barcodeScanner,
                                     ISettingsService                              settings,
                                     ICartService                                  cart,
                                     ITradeAgreementService tradeAgreementService,
                                     WpUser                                        sessionCurrentUser,
                                     CartLineItem                                  cartLineItem,
                                     IList<DeliveryAddressItemViewModel>           deliveryAddresses,
                                     bool                                          canEditLineItemDeliveryAddress,
                                     bool                                          canViewPrice,
                                     CartItemViewModel                             cartItemViewModel,
                                     string                                        cartName,
                                     bool                                          cannotEditPrice = false)

        {
            // Services are assigned first, since the property setters below raise flags that read
            // them.
            _barcodeScanner        = barcodeScanner;
            // The settings must be assigned before anything reads the visibility flags, since
            // IsAnnotationVisible and the stock flags read _settings on every access.
            _settings              = settings;
            _cart                  = cart;
            _tradeAgreementService = tradeAgreementService;
            // IsComplexItem reads InitialCartItemViewModel.Product, so the batch and serial flags
            // need this set to a non-null item.
            InitialCartItemViewModel = cartItemViewModel;
            // Kept so RefreshAndUpdatePriceAndQuantityCartLineItem can write back to it.
            CartLineItem           = cartLineItem;
            DeliveryAddresses      = deliveryAddresses.ToObservableCollection();
            // CanEditLineItemDeliveryAddress only stores this argument.
            CanEditLineItemDeliveryAddress = canEditLineItemDeliveryAddress;
            // Must be set before InitializeIncoterm, because IsIncotermEnable resolves the
            // document type from CartName.
            CartName = cartName;
            // Runs before the null-line return, so the Type list is filled even without a line.
            InitializeIncoterm();
            // MenuTabs has to exist before SelectedIndex is ever set, because the index setter
            // maps through it.
            InitializeMenuTabs();

            // A null line item leaves ItemCollection, the prices and the fields from the line
            // unset. Incoterm data and menu tabs are already built above it.
            if (cartLineItem == null)
            {
                return;
            }

            // Segments are added in the same order InitializeMenuTabs hands out keys, so a
            // segment's position equals its tab key.
            ItemCollection = new ObservableCollection<SfSegmentItem>()
            {
                new SfSegmentItem()
                {
                    Text = AppResource.Overview
                }
            };
            if (IsAnnotationVisible)
            {
                ItemCollection.Add(new SfSegmentItem()
                {
                    Text = AppResource.Annotation
                });
            }
            if (IsDeliveryVisible)
            {
                ItemCollection.Add(new SfSegmentItem()
                {
                    Text = AppResource.Delivery
                });
            }

            // Must come before InitialiseViewModelProperties, because SetIsEditUnitPriceVisible
            // reads ShowPrice.
            ShowPrice = canViewPrice;
            // Copies the line's values into the bindable properties and computes the derived
            // prices and the price-edit flag.
            InitialiseViewModelProperties(cartLineItem, sessionCurrentUser, cannotEditPrice);
            // Gives the button an initial label before the overview option is chosen.
            UpdateConfirmButtonText();
            // A batch number takes precedence over a serial number when the line has both. With
            // neither, the Sku option is used.
            EditCartItemOverviewOptions = HasBatchNumber ? EditCartItemOverviewOptions.Batch : HasSerialNumber ? EditCartItemOverviewOptions.SerialNumber : EditCartItemOverviewOptions.Sku;
            // Runs after every change to Quantity. A negative value is clamped to 0, and setting 0
            // goes through this handler once more. The price is then looked up again for the new
            // quantity, so discounts that depend on quantity apply. The button label follows the
            // quantity.
            this.OnChanged(this, () => Quantity, () =>
            {
                if (Quantity < 0)
                {
                    Quantity = 0;
                }

                // Without an initial cart item there is nothing to price against, so the unit
                // price keeps its last value.
                if (cartItemViewModel != null)
                {
                    // Uses the captured constructor argument, not the InitialCartItemViewModel
                    // property, so assigning that property later does not change what is priced.
                    ProductUnitPrice = _cart.GetCartItemRegularPriceWithDiscounts(cartItemViewModel, Quantity);
                }
                // Runs after any repricing, so the label uses the final, clamped quantity.
                UpdateConfirmButtonText();
            });
            // The label shows 1 in serial number mode, so switching the option has to refresh it
            // as well.
            this.OnChanged(this, () => EditCartItemOverviewOptions, UpdateConfirmButtonText);
        }

        /// <summary>
        /// Leaves every service, the line and InitialCartItemViewModel unset. Members that read
        /// _settings, _cart or InitialCartItemViewModel throw on an instance built this way.
        /// </summary>
        public EditCartItemViewModel()
        {
        }

        /// <summary>
        /// Adds exactly one unit, for example 2.5 becomes 3.5. The Quantity setter then raises the
        /// dependent properties, and the registered handler reprices.
        /// </summary>
        public void AddQuantity()
        {
            Quantity += 1;
        }

        public void SubtractQuantity()
        {
            // Stops at zero. A fractional quantity such as 0.5 can still go to -0.5, and the
            // quantity handler then clamps it to 0.
            if (Quantity <= 0)
            {
                return;
            }

            Quantity -= 1;
        }

        public void SelectUom(EditCartItemViewModel selectedUom)
        {
            foreach (EditCartItemViewModel editCartItemViewModel in EditCartItemViewModels)
            {

            }
        }

        /// <summary>
        /// The result must not be null. Interpolation turns a null barcode string into an empty one
        /// before Trim. In Sku mode the scan is discarded.
        /// </summary>
        private async Task ScanBarcodeAsync()
        {
            // Scan with barcode scanner
            ScannedBarcodeResult result = await _barcodeScanner.ScanOnceAsync(false);
            // Whitespace that the scanner adds around the code is removed before the code is
            // stored.
            string barcode = $"{result.ScannedBarcodeString}".Trim();

            // An empty scan string is stored as empty, which HasBatchNumber or HasSerialNumber
            // then treats as absent.
            switch (EditCartItemOverviewOptions)
            {
            case EditCartItemOverviewOptions.Sku:
                {
                    break;
                }
            // The scan replaces any batch number already entered. The overview option stays as it
            // is.
            case EditCartItemOverviewOptions.Batch:
                {
                    BatchNumber = barcode;
                    break;
                }
            // Only one serial number is held. A new scan overwrites the previous one.
            case EditCartItemOverviewOptions.SerialNumber:
                {
                    SerialNumber = barcode;
                    break;
                }
            }
        }

        /// <summary>
        /// Needs non-null line, user and product. The Quantity handler is registered only after
        /// this method returns.
        /// </summary>
        private void InitialiseViewModelProperties(CartLineItem cartLineItem, WpUser sessionCurrentUser, bool cannotEditPrice)
        {
            // Remark, quantity and batch number are the values later written back to the line.
            Remark   = cartLineItem.Remark;
            Quantity = cartLineItem.Quantity;
            BatchNumber = cartLineItem.BatchNumber;
            // A null shipping address leaves DisplayAddress null.
            SelectedDeliveryAddress =  cartLineItem.ShippingAddress;
            // These selections come from the line, so InitializeSelectedIncoterm finds the
            // matching list entry by name rather than by reference.
            SelectedIncotermType = cartLineItem.SelectedIncotermType;
            SelectedIncotermFrom = cartLineItem.SelectedIncotermFrom;
            SelectedIncotermTo = cartLineItem.SelectedIncotermTo;
            // Only the first serial number is edited. An empty list gives null, which makes
            // HasSerialNumber false.
            SerialNumber = cartLineItem.SerialNumbers.FirstOrDefault();
            // Set before the unit price, and both are read by UpdateDerivedPrices further down.
            ProductRegularPrice = cartLineItem.ProductRegularPrice;
            ProductSku               = cartLineItem.ProductSku;
            ProductDisplayName       = cartLineItem.ProductDisplayName;
            ImageUrl                 = cartLineItem.ImageUrl;
            // The options list is taken from the line as given, so both refer to the same list
            // object.
            ProductAttributeOptions  = cartLineItem.ProductAttributeOptions;
            ProductSelectedAttributeOption  = cartLineItem.ProductSelectedAttributeOption;
            ProductAttributeOptionName = cartLineItem.ProductAttributeOptionName;
            // The stored unit price becomes the starting price. Repricing happens only on later
            // quantity changes.
            ProductUnitPrice         = cartLineItem.ProductUnitPrice;
            IsPriceEdited            = cartLineItem.IsPriceEdited;
            // Runs after both the regular and the unit price are set, because it derives from
            // them.
            UpdateDerivedPrices(cartLineItem);
            // Reads ShowPrice, which the constructor sets before calling this method.
            SetIsEditUnitPriceVisible(cartLineItem.Product, sessionCurrentUser, cannotEditPrice);
        }

        /// <summary>
        /// Keys are handed out in order with no gaps, in the same order the constructor adds
        /// segments to ItemCollection: Overview, Annotation, Delivery. With Annotation hidden,
        /// Delivery gets key 1, which keeps segment positions and keys lined up.
        /// </summary>
        private void InitializeMenuTabs()
        {
            // Overview always gets key 0 and is always the first segment.
            List<KeyValuePair<int, EditCartItemMode>> editCartItemModesUi = new List<KeyValuePair<int, EditCartItemMode>>()
            {
                new KeyValuePair<int, EditCartItemMode>(0, EditCartItemMode.Overview),
            };

            // Starts at 1 because key 0 always belongs to Overview.
            int index = 1;

            // Annotation takes the next key only when remark editing is on, and the index advances
            // only then.
            if (IsAnnotationVisible)
            {
                editCartItemModesUi.Add(new KeyValuePair<int, EditCartItemMode>(index, EditCartItemMode.Annotation));
                index++;
            }

            // IsDeliveryVisible is always true, so Delivery takes key 2 with Annotation shown, or
            // key 1 without it.
            if (IsDeliveryVisible)
            {
                editCartItemModesUi.Add(new KeyValuePair<int, EditCartItemMode>(index, EditCartItemMode.Delivery));
            }

            // Assigned once. There is no rebuild if the visibility settings change later.
            MenuTabs = editCartItemModesUi;
        }

        /// <summary>
        /// The mode is set directly and then the index. The index setter maps the index back to the
        /// same mode, so both stay in agreement.
        /// </summary>
        public void ChangeToAnnotationTabFromCartViewModel()
        {
            // When remark editing is off, both the tab and the index stay as they are.
            if (!IsAnnotationVisible)
            {
                return;
            }

            // Setting the mode first switches panels at once. The index assignment below then
            // moves the segment control to match.
            EditCartItemMode = EditCartItemMode.Annotation;
            // If Annotation has no tab entry, the default pair gives key 0.
            SelectedIndex = MenuTabs.FirstOrDefault(x => x.Value == EditCartItemMode.Annotation).Key;
        }

        /// <summary>
        /// Needs non-null user and product. For example, with prices shown and "edit_prices"
        /// granted on a plain product, the editor is visible unless cannotEditPrice is true.
        /// </summary>
        private void SetIsEditUnitPriceVisible(WpProduct product,
                                               WpUser    sessionCurrentUser,
                                               bool      cannotEditPrice)
        {
            // A price can be edited only when prices are shown, the user holds "edit_prices", and
            // the product is neither a bundle nor a composite.
            bool canUserEditNormalProductPrice = ShowPrice &&
                                                 sessionCurrentUser.Can("edit_prices") &&
                                                 !product.IsBundle &&
                                                 !product.IsComposite;

            // Package unit price editing is a separate permission path, and it also needs prices
            // to be shown.
            bool canUserEditPackageUnitPrice = ShowPrice && ProductIntegrityService.CanUserEditPackageUnitPrice(sessionCurrentUser, product);

            // cannotEditPrice overrides both permissions.
            IsEditUnitPriceVisible = (canUserEditNormalProductPrice || canUserEditPackageUnitPrice) && !cannotEditPrice;
        }

        private void SetUomAfterInitializedProductAttributeOptions()
        {
            foreach (var productAttributeOption in ProductAttributeOptions)
            {
            }
            EditCartItemViewModel currentSelectedUom = EditCartItemViewModels.FirstOrDefault(x => x.ProductSelectedAttributeOption == ProductSelectedAttributeOption);
        }

        /// <summary>
        /// Reevaluation has to come first so the cart line receives the cleared batch and the
        /// forced quantity. Only quantity, batch number and remark are written back here.
        /// </summary>
        public void RefreshAndUpdatePriceAndQuantityCartLineItem()
        {
            // In Batch mode this clears the serial number, in Sku mode both numbers, and in
            // SerialNumber mode the batch number while also forcing the quantity to 1.
            ReevaluateAndUpdateViewModel();
            // After reevaluation in serial number mode this value is 1, whatever the user entered.
            CartLineItem.Quantity        = Quantity;
            CartLineItem.BatchNumber   = BatchNumber;
            CartLineItem.Remark = Remark;
        }

        /// <summary>
        /// The number shown follows the overview option, so serial number mode and the forced
        /// quantity agree on the label.
        /// </summary>
        public void UpdateConfirmButtonText()
        {
            // In serial number mode the label always shows 1, matching the Quantity = 1 that
            // ReevaluateAndUpdateViewModel forces. Otherwise it shows the quantity, for example
            // "Confirm (3)".
            ConfirmButtonText = $"{AppResource.Confirm} ({(EditCartItemOverviewOptions == EditCartItemOverviewOptions.SerialNumber ? 1 : Quantity)})";
        }

        /// <summary>
        /// Clears the values that do not belong to the chosen option, so only one of batch or
        /// serial number survives. Setting Quantity to 1 here fires the quantity handler, which
        /// reprices the line and relabels the button.
        /// </summary>
        public void ReevaluateAndUpdateViewModel()
        {
            // For example, in Batch mode with batch "B1" and serial "S9", only "B1" survives.
            switch (EditCartItemOverviewOptions)
            {
                case EditCartItemOverviewOptions.Sku:
                {
                    // Sku mode keeps neither number, so the line is saved without a batch.
                    SerialNumber      = string.Empty;
                    BatchNumber = string.Empty;
                    break;
                }
                case EditCartItemOverviewOptions.Batch:
                {
                    SerialNumber = string.Empty;
                    break;
                }
                case EditCartItemOverviewOptions.SerialNumber:
                {
                    BatchNumber = string.Empty;
                    Quantity    = 1;
                    break;
                }
            }
        }

        /// <summary>
        /// The tax-inclusive prices use the tax rate of the stored CartLineItem, not the argument
        /// passed in.
        /// </summary>
        public  void UpdatePrices(CartItemViewModel cartLineItem)
        {
            // Quantity, remark and the batch and serial numbers are left as they are. Only the
            // three price fields and the derived prices change.
            ProductRegularPrice = cartLineItem.ProductRegularPrice;
            ProductUnitPrice = cartLineItem.ProductUnitPrice;
            IsPriceEdited    = cartLineItem.IsPriceEdited;
            UpdateDerivedPrices(CartLineItem);
        }

        /// <summary>
        /// Needs a non-null line for its TaxRate. Both tax-inclusive prices use the same rate.
        /// </summary>
        private void UpdateDerivedPrices(CartLineItem cartLineItem)
        {
            // The tax-inclusive display prices are recomputed from the current values and are not
            // stored on the line.
            ProductTaxInclusiveRegularPrice = TaxUtil.GetTaxInclusivePrice(ProductRegularPrice, cartLineItem.TaxRate);
            // ProductTaxInclusiveUnitPrice is derived from ProductUnitPrice the same way.
            ProductTaxInclusiveUnitPrice = TaxUtil.GetTaxInclusivePrice(ProductUnitPrice, cartLineItem.TaxRate);
        }

        /// <summary>
        /// The result depends on CartName, which is why the CartName setter raises
        /// IsIncotermEnable.
        /// </summary>
        private bool GetIsIncotermEnabled()
        {
            // The document type comes from the cart service, keyed by this editor's CartName.
            string cartDocumentType = _cart.GetCartDocumentType(CartName);
            return _tradeAgreementService.IsTradeAgreementValidationEnabled(cartDocumentType);
        }

        /// <summary>
        /// Only the Type list is filled here; the From and To lists stay as they are. Each call
        /// appends again, so it is meant to run once, from the constructor.
        /// </summary>
        public void InitializeIncoterm()
        {
            // With trade agreement validation off for this document type, every Incoterm list
            // stays empty.
            if (!IsIncotermEnable)
            {
                return;
            }

            // Add Type Item to List
            foreach (WpIncotermItem incotermType in _settings.CloudSettings.Site?.Incoterm?.IncotermType ?? new List<WpIncotermItem>())
            {
                // Each configured type becomes a Type-mode entry that carries only its name. A
                // missing Site, Incoterm or type list adds nothing.
                IncotermTypeList.Add(new IncotermSelectionItemViewModel()
                {
                    IncotermMode = IncotermMode.Type,
                    Name = incotermType.Name
                });
            }
            // The selection list shown in the popup starts with the Type entries.
            IncotermSelectionItemList.AddRange(IncotermTypeList);
        }

        /// <summary>
        /// The current selection is resolved before the popup switches, so the list opens with the
        /// stored value highlighted.
        /// </summary>
        public void NavigateEditIncotermFunction(IncotermMode incotermMode)
        {
            // The mode is set first, because InitializeSelectedIncoterm picks which list to search
            // from it.
            IncotermMode = incotermMode;
            InitializeSelectedIncoterm();
            // The view switches only after the highlight is resolved.
            PageViewType = PopupType.IncotermSelection;
        }

        public void ReturnDefaultPopupViewFunction()
        {
            // Leaves IncotermMode and every selection unchanged.
            PageViewType = PopupType.CartItemMainView;
        }

        public void InitializeSelectedIncoterm()
        {
            // Used as-is when no case assigns a search result. The Name check below decides
            // whether anything is highlighted.
            IncotermSelectionItemViewModel selectedIncoterm = new IncotermSelectionItemViewModel();

            // Each case looks only at its own list and its own stored selection.
            switch (IncotermMode)
            {
                case IncotermMode.Type:
                    {
                        // An empty list or no stored Type skips the search and leaves the
                        // placeholder in place.
                        if (IncotermTypeList.IsNullOrEmpty() || SelectedIncotermType == null)
                        {
                            break;
                        }
                        // Matching uses Contains on the name, so a name that is a substring of
                        // another can select the first list entry that contains it. Every list
                        // item needs a non-null Name.
                        selectedIncoterm = IncotermTypeList.FirstOrDefault(i => i.Name.Contains(SelectedIncotermType.Name));
                        break;
                    }

                case IncotermMode.From:
                    {
                        // The same rule as for Type, applied to the From list and selection.
                        if (IncotermFromList.IsNullOrEmpty() || SelectedIncotermFrom == null)
                        {
                            break;
                        }
                        selectedIncoterm = IncotermFromList.FirstOrDefault(i => i.Name.Contains(SelectedIncotermFrom.Name));
                        break;
                    }

                case IncotermMode.To:
                    {
                        // The same rule as for Type, applied to the To list and selection.
                        if (IncotermToList.IsNullOrEmpty() || SelectedIncotermTo == null)
                        {
                            break;
                        }
                        selectedIncoterm = IncotermToList.FirstOrDefault(i => i.Name.Contains(SelectedIncotermTo.Name));
                        break;
                    }
            }

            // Covers both a search that found nothing and a break taken before any search. Either
            // way the highlighted item is cleared and not left stale.
            if (string.IsNullOrEmpty(selectedIncoterm?.Name))
            {
                SelectedIncotermItem = null;
                return;
            }

            // Highlights the list entry found by name, not the stored object from the line.
            SelectedIncotermItem = selectedIncoterm;
        }

        /// <summary>
        /// Maps the mode to the selection list's heading. Any other mode falls back to the Type
        /// heading.
        /// </summary>
        public string GetIncotermTitle(IncotermMode incotermMode)
        {
            switch (incotermMode)
            {
                case IncotermMode.Type:
                    {
                        return AppResource.SelectIncotermType;
                    }
                case IncotermMode.From:
                    {
                        return AppResource.SelectIncotermFrom;
                    }
                case IncotermMode.To:
                    {
                        return AppResource.SelectIncotermTo;
                    }
                default:
                    {
                        return AppResource.SelectIncotermType;
                    }
            }
        }

        /// <summary>
        /// An unrecognised mode is treated as Type. After picking, the popup goes back to the main
        /// view.
        /// </summary>
        public void SelectIncotermFucntion(IncotermSelectionItemViewModel incotermSelectionItemViewModel)
        {
            // The picked entry goes to the field that matches the current IncotermMode.
            switch (IncotermMode)
            {
                case IncotermMode.Type:
                    {
                        SelectedIncotermType = incotermSelectionItemViewModel;
                        break;
                    }
                case IncotermMode.From:
                    {
                        SelectedIncotermFrom = incotermSelectionItemViewModel;
                        break;
                    }
                case IncotermMode.To:
                    {
                        SelectedIncotermTo = incotermSelectionItemViewModel;
                        break;
                    }
                default:
                    {
                        SelectedIncotermType = incotermSelectionItemViewModel;
                        break;
                    }
            }

            // The picked entry is highlighted as well, so reopening the list in the same mode
            // shows it.
            SelectedIncotermItem = incotermSelectionItemViewModel;
            // Returns to the line editor right after a pick.
            PageViewType = PopupType.CartItemMainView;
        }

        /// <summary>
        /// Clears only the field of the current mode, and the popup stays on the current view.
        /// </summary>
        public void RemoveIncotermFucntion()
        {
            // An unrecognised mode clears the Type selection, in line with the picking method.
            switch (IncotermMode)
            {
                case IncotermMode.Type:
                    {
                        SelectedIncotermType = null;
                        break;
                    }
                case IncotermMode.From:
                    {
                        SelectedIncotermFrom = null;
                        break;
                    }
                case IncotermMode.To:
                    {
                        SelectedIncotermTo = null;
                        break;
                    }
                default:
                    {
                        SelectedIncotermType = null;
                        break;
                    }
            }

            // The highlight is cleared too, so the list does not show the removed value.
            SelectedIncotermItem = null;
        }

        private IList<Discount> _discounts = new List<Discount>();

        /// <summary>
        /// Starts as an empty list, so reading it needs no null check unless null is assigned.
        /// </summary>
        public IList<Discount> Discounts
        {
            get => _discounts;
            set
            {
                if (Equals(Discounts, value))
                {
                    return;
                }

                _discounts = value;
                RaisePropertyChanged(() => Discounts);
            }
        }

        private bool _isPriceChangedDisabled;

        /// <summary>
        /// A plain bindable flag. Nothing in this class reads it.
        /// </summary>
        public bool IsPriceChangedDisabled
        {
            get => _isPriceChangedDisabled;
            set
            {
                if (_isPriceChangedDisabled == value)
                {
                    return;
                }

                _isPriceChangedDisabled = value;
                RaisePropertyChanged(() => IsPriceChangedDisabled);
            }
        }

        private WpProduct _product;

        /// <summary>
        /// Compared through object.Equals, so the same product instance assigned again raises
        /// nothing.
        /// </summary>
        public WpProduct Product
        {
            get => _product;
            set
            {
                if (Equals(_product, value))
                {
                    return;
                }

                _product = value;
                RaisePropertyChanged(() => Product);
            }
        }

        private decimal _productBaseUnitPrice;

        /// <summary>
        /// Stored for binding only. No price calculation here reads it.
        /// </summary>
        public decimal ProductBaseUnitPrice
        {
            get => _productBaseUnitPrice;
            set
            {
                if (decimal.Equals(_productBaseUnitPrice, value))
                {
                    return;
                }

                _productBaseUnitPrice = value;
                RaisePropertyChanged(() => ProductBaseUnitPrice);
            }
        }

        private decimal _productDiscountPercentage;

        /// <summary>
        /// A decimal setter, so 10.0 and 10.00 count as the same value and raise nothing.
        /// </summary>
        public decimal ProductDiscountPercentage
        {
            get => _productDiscountPercentage;
            set
            {
                if (decimal.Equals(_productDiscountPercentage, value))
                {
                    return;
                }

                _productDiscountPercentage = value;
                RaisePropertyChanged(() => ProductDiscountPercentage);
            }
        }

        private decimal? _compositeDiscountPercentage;

        /// <summary>
        /// Nullable: object.Equals treats two nulls as equal, and two values as equal when decimal
        /// equality holds.
        /// </summary>
        public decimal? CompositeDiscountPercentage
        {
            get => _compositeDiscountPercentage;
            set
            {
                if (Equals(CompositeDiscountPercentage, value))
                {
                    return;
                }

                _compositeDiscountPercentage = value;
                RaisePropertyChanged(() => CompositeDiscountPercentage);
            }
        }

        private WpVariation _selectedVariation;

        /// <summary>
        /// Held for binding and compared through object.Equals.
        /// </summary>
        public WpVariation SelectedVariation
        {
            get => _selectedVariation;
            set
            {
                if (Equals(_selectedVariation, value))
                {
                    return;
                }

                _selectedVariation = value;
                RaisePropertyChanged(() => SelectedVariation);
            }
        }

        private LineItemStatus _status;

        /// <summary>
        /// Enum compared with ==, so only a different member notifies.
        /// </summary>
        public LineItemStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        private string _taxClass;

        /// <summary>
        /// Compared ordinally, so values that differ only in letter case still count as a change.
        /// </summary>
        public string TaxClass
        {
            get => _taxClass;
            set
            {
                if (string.Equals(_taxClass, value, StringComparison.Ordinal))
                {
                    return;
                }

                _taxClass = value;
                RaisePropertyChanged(() => TaxClass);
            }
        }

        private decimal _taxRate;

        /// <summary>
        /// Separate from the line's TaxRate, which is the rate the derived prices use.
        /// </summary>
        public decimal TaxRate
        {
            get => _taxRate;
            set
            {
                if (decimal.Equals(_taxRate, value))
                {
                    return;
                }

                _taxRate = value;
                RaisePropertyChanged(() => TaxRate);
            }
        }

        private bool _isPartOfMixedSkuGroup;

        /// <summary>
        /// A plain bindable flag with no dependants here.
        /// </summary>
        public bool IsPartOfMixedSkuGroup
        {
            get => _isPartOfMixedSkuGroup;
            set
            {
                if (_isPartOfMixedSkuGroup == value)
                {
                    return;
                }

                _isPartOfMixedSkuGroup = value;
                RaisePropertyChanged(() => IsPartOfMixedSkuGroup);
            }
        }

        private bool _hasPriceChanged;

        /// <summary>
        /// The backing field is _hasPriceChanged. Nothing in this class sets it.
        /// </summary>
        public bool IsPriceApprovalNeeded
        {
            get => _hasPriceChanged;
            set
            {
                if (_hasPriceChanged == value)
                {
                    return;
                }

                _hasPriceChanged = value;
                RaisePropertyChanged(() => IsPriceApprovalNeeded);
            }
        }

        private bool _isPurchaseLimitExceeded;

        /// <summary>
        /// The backing field is _isPurchaseLimitExceeded. Nothing in this class sets it.
        /// </summary>
        public bool IsPurchaseLimitApprovalNeeded
        {
            get => _isPurchaseLimitExceeded;
            set
            {
                if (_isPurchaseLimitExceeded == value)
                {
                    return;
                }

                _isPurchaseLimitExceeded = value;
                RaisePropertyChanged(() => IsPurchaseLimitApprovalNeeded);
            }
        }

        private bool _isEditMode;

        /// <summary>
        /// A plain bindable flag. It does not affect which tabs or commands are available.
        /// </summary>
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
                RaisePropertyChanged(() => IsEditMode);
            }
        }

        private TradeAgreementValidationModel _tradeAgreementValidationModel;

        /// <summary>
        /// Compared through object.Equals before the value is replaced.
        /// </summary>
        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get => _tradeAgreementValidationModel;
            set
            {
                if (Equals(_tradeAgreementValidationModel, value))
                {
                    return;
                }

                _tradeAgreementValidationModel = value;
                RaisePropertyChanged(() => TradeAgreementValidationModel);
            }
        }

        private PriceApprovalType _priceApprovalType;

        /// <summary>
        /// Enum compared with ==, so only a different member notifies.
        /// </summary>
        public PriceApprovalType PriceApprovalType
        {
            get => _priceApprovalType;
            set
            {
                if (_priceApprovalType == value)
                {
                    return;
                }

                _priceApprovalType = value;
                RaisePropertyChanged(() => PriceApprovalType);
            }
        }

        private PriceApprovalStatusModel _priceApprovalStatus;

        /// <summary>
        /// Held for binding and compared through object.Equals, so the same instance assigned again
        /// raises nothing.
        /// </summary>
        public PriceApprovalStatusModel PriceApprovalStatus
        {
            get => _priceApprovalStatus;
            set
            {
                if (Equals(_priceApprovalStatus, value))
                {
                    return;
                }

                _priceApprovalStatus = value;
                RaisePropertyChanged(() => PriceApprovalStatus);
            }
        }
    }
}
