/*
 * Bindable model for one add-to-cart row that works in count, order or FOC mode, selected through
 * the Type string. Every setter raises PropertyChanged only when the value actually changes.
 * Choosing a unit of measure through UomSelectedCommand moves the single selection flag to the
 * tapped conversion item. It then writes that unit onto the selected catalog item, onto
 * SelectedProductItemViewModel and onto this model, and reloads Quantity and the hint from the
 * catalog item for each mode that Type matches. SelectedCatalogItem, SelectedProductItemViewModel
 * and Type must be set before a unit is chosen, because the selection path reads all three.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class AddToCartItemModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The three mode markers are tested with string.Contains against Type, not with equality.
        /// A Type holding more than one marker runs more than one branch, and the test is case
        /// sensitive.
        /// </summary>
        public const string Count = "Count";
        public const string Order = "Order";
        public const string FOC = "FOC";
        private string _type;
        private string _name;
        private decimal _quantity;
        private bool _isReadOnly;
        private bool _isRequired;
        /// <summary>
        /// Starts as an empty collection rather than null, so the FirstOrDefault lookup in
        /// UomSelectedFunction works before anything is assigned. Assigning null would make that
        /// lookup throw.
        /// </summary>
        private ObservableCollection<UomConversionItem> _uomConversionItems = new ObservableCollection<UomConversionItem>();
        private SelectedProductItemViewModel _selectedProductItemViewModel;
        private IBoCatalogItemViewModel _selectedCatalogItem;
        private string _selectedVisibleAttributeOption;
        private string _selectedStockCountVisibleAttributeOption;
        private string _selectedFocVisibleAttributeOption;
        private string _hintMessage;
        private bool _isHintMessageVisible;

        /// <summary>
        /// Decides which branches of SetVisibleAttributeOption run when a unit is chosen. It also
        /// notifies UomSelectedCommand so bound views fetch a fresh command.
        /// </summary>
        public string Type
        {
            get => _type;
            set
            {
                // string.Equals here is an ordinal comparison; setting the same text again raises
                // no notification.
                if (string.Equals(_type, value))
                    return;
                _type = value;
                OnPropertyChanged(nameof(UomSelectedCommand));
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value))
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public decimal Quantity
        {
            get => _quantity;
            set
            {
                if (_quantity == value)
                    return;
                _quantity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Drives the CanExecute of UomSelectedCommand. Raising a change for the command makes
        /// bindings pick up a new command whose CanExecute is evaluated against the current value.
        /// </summary>
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                    return;
                _isReadOnly = value;
                OnPropertyChanged(nameof(UomSelectedCommand));
                OnPropertyChanged();
            }
        }

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                if (_isRequired == value)
                    return;
                _isRequired = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<UomConversionItem> UomConversionItems { get => _uomConversionItems;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                // Assigning the same instance is ignored, while a different collection with
                // identical items still notifies.
                if (Equals(_uomConversionItems, value))
                    return;
                _uomConversionItems = value;
                OnPropertyChanged(nameof(UomSelectedCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Receives the chosen unit alongside the catalog item. It must be non-null whenever a unit
        /// is selected for a count, order or FOC row of a handled catalog item type.
        /// </summary>
        public SelectedProductItemViewModel SelectedProductItemViewModel { get => _selectedProductItemViewModel;
            set
            {
                if (Equals(_selectedProductItemViewModel, value))
                    return;
                _selectedProductItemViewModel = value;
                OnPropertyChanged(nameof(UomSelectedCommand));
                OnPropertyChanged();
            }
        }

        public IBoCatalogItemViewModel SelectedCatalogItem { get => _selectedCatalogItem;
            set
            {
                if (Equals(_selectedCatalogItem, value))
                    return;
                _selectedCatalogItem = value;
                OnPropertyChanged(nameof(UomSelectedCommand));
                OnPropertyChanged();
            }
        }

        public string SelectedVisibleAttributeOption { get => _selectedVisibleAttributeOption;
            set
            {
                if (string.Equals(_selectedVisibleAttributeOption, value))
                    return;
                _selectedVisibleAttributeOption = value;
                OnPropertyChanged();
            }
        }

        public string SelectedStockCountVisibleAttributeOption
        {
            get => _selectedStockCountVisibleAttributeOption;
            set
            {
                if (string.Equals(_selectedStockCountVisibleAttributeOption, value))
                    return;
                _selectedStockCountVisibleAttributeOption = value;
                OnPropertyChanged();
            }
        }

        public string SelectedFocVisibleAttributeOption { get => _selectedFocVisibleAttributeOption;
            set
            {
                if (string.Equals(_selectedFocVisibleAttributeOption, value))
                    return;
                _selectedFocVisibleAttributeOption = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled from the catalog item when a count or order unit is chosen. The FOC branches
        /// leave it unchanged.
        /// </summary>
        public string HintMessage { get => _hintMessage;
            set
            {
                if (string.Equals(_hintMessage, value))
                    return;
                _hintMessage = value;
                OnPropertyChanged();
            }
        }

        public bool IsHintMessageVisible
        {
            get => _isHintMessageVisible;
            set
            {
                if (_isHintMessageVisible == value)
                    return;
                _isHintMessageVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new Command is built on every read, so it holds no state of its own. The CanExecute
        /// lambda reads IsReadOnly live; the command parameter is the tapped UomConversionItem.
        /// </summary>
        public ICommand UomSelectedCommand => new Command<UomConversionItem>((item) => UomSelectedFunction(item),
            (item) => !IsReadOnly);

        /// <summary>
        /// Tapping an already-selected unit returns at once, so quantities and hints are not
        /// reloaded. Otherwise the first item flagged as selected is cleared before the new one is
        /// flagged, which keeps at most one selection per tap. A null parameter throws at the
        /// IsSelected check.
        /// </summary>
        private void UomSelectedFunction(UomConversionItem uomConversionItem)
        {
            if (uomConversionItem.IsSelected)
                return;

            var selectedItem = UomConversionItems.FirstOrDefault(i => i.IsSelected);
            if (selectedItem != null)
                selectedItem.IsSelected = false;
            uomConversionItem.IsSelected = true;
            SetVisibleAttributeOption(Type, uomConversionItem.UnitOfMeasure);
        }

        /// <summary>
        /// Calls Contains on addToCartModelItemType, so Type must be non-null whenever
        /// SelectedCatalogItem is one of the two handled types. For any other catalog item type,
        /// only the selection flags change.
        /// </summary>
        private void SetVisibleAttributeOption(string addToCartModelItemType, string unitOfMeasure)
        {
            // Example: Type "Order" and unit "CASE" set all three SelectedVisibleAttributeOption
            // values to "CASE", then copy the catalog item's Quantity, AddedToCartQuantityText and
            // IsAddedToCartQuantityVisible here.
            if (SelectedCatalogItem is CatalogCountOrderItemViewModel catalogCountOrderItemViewModel)
            {
                if (addToCartModelItemType.Contains(Count))
                {
                    catalogCountOrderItemViewModel.StockCountSelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedProductItemViewModel.StockCountSelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedStockCountVisibleAttributeOption = unitOfMeasure;
                    Quantity = catalogCountOrderItemViewModel.StockCountQuantity;
                    HintMessage = catalogCountOrderItemViewModel.MinimumStockHoldingQuantityText;
                    IsHintMessageVisible = catalogCountOrderItemViewModel.IsMinimumStockHoldingQuantityVisible;
                }
                // These are separate ifs, not else-ifs. With Type "CountOrder", both blocks run
                // and the Order block's Quantity and hint overwrite the Count ones.
                if(addToCartModelItemType.Contains(Order))
                {
                    catalogCountOrderItemViewModel.SelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedProductItemViewModel.SelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedVisibleAttributeOption = unitOfMeasure;
                    Quantity = catalogCountOrderItemViewModel.Quantity;
                    HintMessage = catalogCountOrderItemViewModel.AddedToCartQuantityText;
                    IsHintMessageVisible = catalogCountOrderItemViewModel.IsAddedToCartQuantityVisible;
                }
                if (addToCartModelItemType.Contains(FOC))
                {
                    // Sets no hint, so HintMessage and IsHintMessageVisible keep whatever an
                    // earlier selection left.
                    catalogCountOrderItemViewModel.FocSelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedProductItemViewModel.FocSelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedFocVisibleAttributeOption = unitOfMeasure;
                    Quantity = catalogCountOrderItemViewModel.FocQuantity;
                }
            }
            else if (SelectedCatalogItem is CatalogVariableProductItemViewModel catalogVariableProductItemViewModel)
            {
                // Variable products have no count branch. A Type containing only the Count marker
                // changes nothing here beyond the selection flags.
                if(addToCartModelItemType.Contains(Order))
                {
                    catalogVariableProductItemViewModel.SelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedProductItemViewModel.SelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedVisibleAttributeOption = unitOfMeasure;
                    Quantity = catalogVariableProductItemViewModel.Quantity;
                    HintMessage = catalogVariableProductItemViewModel.AddedToCartQuantityText;
                    IsHintMessageVisible = catalogVariableProductItemViewModel.IsAddedToCartQuantityVisible;
                }
                if (addToCartModelItemType.Contains(FOC))
                {
                    catalogVariableProductItemViewModel.FocSelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedProductItemViewModel.FocSelectedVisibleAttributeOption = unitOfMeasure;
                    SelectedFocVisibleAttributeOption = unitOfMeasure;
                    Quantity = catalogVariableProductItemViewModel.FocQuantity;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name. Notifications for
        /// UomSelectedCommand pass that name explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
