/*
 * Holds the editable state of one product line in an inventory order: product identity,
 * quantities, batches, serial numbers, remarks, variation choice, pricing and an error message.
 * All of it is exposed through change-notifying properties for data binding. Setters skip
 * unchanged values and, besides their own name, raise the computed properties that read them, so
 * views refresh flags such as HasBatches and colors such as BackgroundColor without separate
 * tracking. BackgroundColor combines ErrorMessage, HasQuantityBadge, Quantity and
 * OriginalGuidedModeQuantity into one row color. Product name and SKU, discounts, totals and
 * original quantity have internal setters, so only code in this assembly assigns them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Forms;
using ColorStyle = Alvevo.Arclight.Base.Core.Enums.ColorStyle;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class InventoryOrderLineItemViewModel : BaseItemViewModel
    {
        string _temporaryItemId;
        public string TemporaryItemId
        {
            get => _temporaryItemId;
            set
            {
                // Ordinal comparison is case-sensitive, so a change in letter case alone counts as
                // a new value and notifies.
                if (string.Equals(_temporaryItemId, value, StringComparison.Ordinal))
                    return;

                _temporaryItemId = value;
                RaisePropertyChanged(nameof(TemporaryItemId));
            }
        }

        int _productId;
        public int ProductId
        {
            get => _productId;
            set
            {
                if (_productId == value)
                    return;

                _productId = value;
                RaisePropertyChanged(nameof(ProductId));
            }
        }

        /// <summary>
        /// Whitespace-only URLs count as no image. ImageUrl's setter raises HasImage because this
        /// computed property has no notification of its own.
        /// </summary>
        public bool HasImage => !string.IsNullOrWhiteSpace(ImageUrl);
        public bool HasSelectedAttributeOption => !string.IsNullOrWhiteSpace(SelectedAttributeOption);

        string _imageUrl;
        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
                    return;

                _imageUrl = value;
                RaisePropertyChanged(nameof(HasImage));
                RaisePropertyChanged(nameof(ImageUrl));
            }
        }

        bool _isRemarkVisible;
        public bool IsRemarkVisible
        {
            get => _isRemarkVisible;
            set
            {
                if (_isRemarkVisible == value)
                    return;

                _isRemarkVisible = value;
                RaisePropertyChanged(nameof(ToggleRemarkCommand));
                RaisePropertyChanged(nameof(IsRemarkVisible));
            }
        }

        string _productName;

        /// <summary>
        /// Virtual with an internal setter: subclasses may override what is shown, while only this
        /// assembly assigns the stored name.
        /// </summary>
        public virtual string ProductName
        {
            get => _productName;
            internal set
            {
                if (string.Equals(_productName, value, StringComparison.Ordinal))
                    return;

                _productName = value;
                RaisePropertyChanged(nameof(ProductName));
            }
        }

        string _productSku;

        public virtual string ProductSku
        {
            get => _productSku;
            internal set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal))
                    return;

                _productSku = value;

                RaisePropertyChanged(nameof(ProductSku));
            }
        }

        decimal _quantity;

        /// <summary>
        /// Quantity feeds six computed members, so its setter raises each of them before its own
        /// name. A new property that reads Quantity must be added to this list, or bound views will
        /// show stale values.
        /// </summary>
        public virtual decimal Quantity
        {
            get => _quantity;
            set
            {
                if (decimal.Equals(_quantity, value))
                    return;

                _quantity = value;

                RaisePropertyChanged(nameof(QuantityText));
                RaisePropertyChanged(nameof(HasNewQuantity));
                RaisePropertyChanged(nameof(HasIncorrectQuantity));
                RaisePropertyChanged(nameof(HasCorrectQuantity));
                RaisePropertyChanged(nameof(BackgroundColor));
                RaisePropertyChanged(nameof(CanSelectBatch));
                RaisePropertyChanged(nameof(Quantity));
            }
        }

        /// <summary>
        /// Uses the decimal's default formatting under the current culture, which keeps its scale,
        /// so 2.50m shows as 2.50 rather than 2.5.
        /// </summary>
        public virtual string QuantityText => $"{Quantity}";

        public decimal ProductUnitBasePrice
        {
            get => _productUnitBasePrice;
            set
            {
                if (decimal.Equals(_productUnitBasePrice, value))
                    return;

                _productUnitBasePrice = value;

                RaisePropertyChanged(nameof(ProductUnitBasePrice));
            }
        }

        decimal _catchWeightQuantity;
        public decimal CatchWeightQuantity
        {
            get => _catchWeightQuantity;
            set
            {
                if (decimal.Equals(_catchWeightQuantity, value))
                    return;

                _catchWeightQuantity = value;

                RaisePropertyChanged(nameof(IsCatchWeightQuantityVisible));
                RaisePropertyChanged(nameof(CatchWeightQuantity));
            }
        }

        /// <summary>
        /// Any non-zero catch weight, including a negative one, makes the field visible.
        /// </summary>
        public bool IsCatchWeightQuantityVisible => CatchWeightQuantity != decimal.Zero;

        string _remarks;
        public string Remarks
        {
            get => _remarks;
            set
            {
                if (string.Equals(_remarks, value, StringComparison.Ordinal))
                    return;

                _remarks = value;

                RaisePropertyChanged(nameof(HasRemarks));
                RaisePropertyChanged(nameof(Remarks));
            }
        }

        /// <summary>
        /// Unlike HasImage, this uses IsNullOrEmpty, so a remark made only of spaces still counts
        /// as present.
        /// </summary>
        public bool HasRemarks => !string.IsNullOrEmpty(Remarks);

        string _selectedAttributeName;
        public string SelectedAttributeName
        {
            get => _selectedAttributeName;
            set
            {
                if (string.Equals(_selectedAttributeName, value, StringComparison.Ordinal))
                    return;

                _selectedAttributeName = value;

                RaisePropertyChanged(nameof(SelectedAttributeName));
            }
        }

        string _selectedAttributeOption;
        public string SelectedAttributeOption
        {
            get => _selectedAttributeOption;
            set
            {
                if (string.Equals(_selectedAttributeOption, value, StringComparison.Ordinal))
                    return;

                _selectedAttributeOption = value;

                RaisePropertyChanged(nameof(HasSelectedAttributeOption));
                RaisePropertyChanged(nameof(SelectedAttributeOption));
            }
        }

        WpVariation _selectedVariation;
        public WpVariation SelectedVariation
        {
            get => _selectedVariation;
            set
            {
                // object.Equals is used, so whether another instance counts as unchanged follows
                // WpVariation's own equality.
                if (Equals(_selectedVariation, value))
                    return;

                _selectedVariation = value;

                RaisePropertyChanged(nameof(SelectedVariation));
            }
        }

        WpProduct _product;
        public WpProduct Product
        {
            get => _product;
            set
            {
                if (Equals(_product, value))
                    return;

                _product = value;

                RaisePropertyChanged(nameof(Product));
            }
        }

        bool _canModifyQuantity;
        /// <summary>
        /// Backs ProductUnitBasePrice, declared above. No computed member in this class reads the
        /// price, so changing it raises only its own notification.
        /// </summary>
        private decimal _productUnitBasePrice;

        public bool CanModifyQuantity
        {
            get => _canModifyQuantity;
            set
            {
                if (_canModifyQuantity == value)
                    return;

                _canModifyQuantity = value;
                RaisePropertyChanged(nameof(CanModifyQuantity));
            }
        }

        /// <summary>
        /// Each read creates a new Command wrapping ToggleRemark; nothing caches it.
        /// </summary>
        public ICommand ToggleRemarkCommand => new Command(ToggleRemark);

        /// <summary>
        /// Flips the flag through its setter, which already raises IsRemarkVisible and
        /// ToggleRemarkCommand. The expression-based call after it sends IsRemarkVisible once more.
        /// </summary>
        void ToggleRemark()
        {
            IsRemarkVisible = !IsRemarkVisible;
            RaisePropertyChanged(() => IsRemarkVisible);
        }


        /// <summary>
        /// Reference quantity for the correctness check. Changing it re-evaluates
        /// HasCorrectQuantity, HasIncorrectQuantity and BackgroundColor, since these compare it
        /// with Quantity.
        /// </summary>
        decimal _originalGuidedModeQuantity;
        public decimal OriginalGuidedModeQuantity
        {
            get => _originalGuidedModeQuantity;
            set
            {
                if (decimal.Equals(_originalGuidedModeQuantity, value))
                    return;

                _originalGuidedModeQuantity = value;

                RaisePropertyChanged(nameof(HasCorrectQuantity));
                RaisePropertyChanged(nameof(BackgroundColor));
                RaisePropertyChanged(nameof(HasIncorrectQuantity));
                RaisePropertyChanged(nameof(OriginalGuidedModeQuantity));
            }
        }

        bool _isGuidedMode;
        public bool IsGuidedMode
        {
            get => _isGuidedMode;
            set
            {
                if (_isGuidedMode == value)
                    return;

                // Stored for binding only. No computed member here reads it, so guided mode by
                // itself does not change BackgroundColor or the quantity flags.
                _isGuidedMode = value;

                RaisePropertyChanged(nameof(IsGuidedMode));
            }
        }

        /// <summary>
        /// Checked in order. An error comes first and gives the danger color. Otherwise only rows
        /// showing a quantity badge are judged: danger when Quantity differs from
        /// OriginalGuidedModeQuantity, the correct color when they match. Rows with no badge and no
        /// error are white. For example, with the badge on, no error and an original of 5, a
        /// quantity of 3 gives danger and a quantity of 5 gives the correct color.
        /// </summary>
        public System.Drawing.Color BackgroundColor
        {
            get
            {
                if (HasError)
                    return ColorStyle.DangerBackgroundColor;

                if (HasQuantityBadge)
                {
                    if (!HasCorrectQuantity)
                        return ColorStyle.DangerBackgroundColor;

                    return ColorStyle.CorrectItemBackgroundColor;
                }

                return ColorStyle.WhiteColor;
            }
        }

        /// <summary>
        /// A zero quantity counts as new. The flags can overlap: with Quantity 0 and original 0,
        /// HasNewQuantity and HasCorrectQuantity are both true. HasIncorrectQuantity is true only
        /// when the quantity is non-zero and differs from the original, such as 4 against 6.
        /// </summary>
        public bool HasNewQuantity => Quantity == decimal.Zero;
        public bool HasCorrectQuantity => OriginalGuidedModeQuantity == Quantity;
        public bool HasIncorrectQuantity => !HasNewQuantity && !HasCorrectQuantity;


        bool _hasQuantityBadge;
        public bool HasQuantityBadge
        {
            get => _hasQuantityBadge;
            set
            {
                if (_hasQuantityBadge == value)
                    return;

                _hasQuantityBadge = value;

                // Toggling the badge changes which branch BackgroundColor takes, so the color is
                // raised as well.
                RaisePropertyChanged(nameof(BackgroundColor));
                RaisePropertyChanged(nameof(HasQuantityBadge));
            }
        }

        string _batchNumber;
        public string BatchNumber
        {
            get => _batchNumber;
            set
            {
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal))
                    return;

                _batchNumber = value;

                RaisePropertyChanged(nameof(HasBatchNumber));
                RaisePropertyChanged(nameof(BatchNumber));
            }
        }

        /// <summary>
        /// Whitespace-only batch numbers count as missing.
        /// </summary>
        public bool HasBatchNumber => !string.IsNullOrWhiteSpace(BatchNumber);

        string _barcode;
        public string Barcode
        {
            get => _barcode;
            set
            {
                if (string.Equals(_barcode, value, StringComparison.Ordinal))
                    return;

                _barcode = value;

                RaisePropertyChanged(nameof(HasBarcode));
                RaisePropertyChanged(nameof(Barcode));
            }
        }

        /// <summary>
        /// The barcode and shelf checks use IsNullOrEmpty, so whitespace-only values still count as
        /// present.
        /// </summary>
        public bool HasBarcode => !string.IsNullOrEmpty(Barcode);

        string _variationShelf;
        public string VariationShelf
        {
            get => _variationShelf;
            set
            {
                if (string.Equals(_variationShelf, value, StringComparison.Ordinal))
                    return;

                _variationShelf = value;

                RaisePropertyChanged(nameof(HasVariationShelf));
                RaisePropertyChanged(nameof(VariationShelf));
            }
        }

        public bool HasVariationShelf => !string.IsNullOrEmpty(VariationShelf);

        decimal _shippedQuantity;
        public decimal ShippedQuantity
        {
            get => _shippedQuantity;
            set
            {
                if (decimal.Equals(_shippedQuantity, value))
                    return;

                _shippedQuantity = value;

                RaisePropertyChanged(nameof(ShippedQuantity));
            }
        }

        /// <summary>
        /// Batch selection stays open while nothing has been counted, or once at least one batch
        /// exists. The Quantity and Batches setters both raise it.
        /// </summary>
        public bool CanSelectBatch => Quantity == decimal.Zero || HasBatches;

        bool _canAddSerialNumber;
        public bool CanAddSerialNumber
        {
            get => _canAddSerialNumber;
            set
            {
                if (_canAddSerialNumber == value)
                    return;

                _canAddSerialNumber = value;

                RaisePropertyChanged(nameof(CanAddSerialNumber));
            }
        }


        /// <summary>
        /// Starts as an empty collection, so HasBatches and BatchFieldText can read it on a new
        /// instance without hitting null.
        /// </summary>
        ObservableCollection<BatchItem> _batches = new ObservableCollection<BatchItem>();

        public ObservableCollection<BatchItem> Batches
        {
            get => _batches;
            set
            {
                // Only replacing the collection raises HasBatches, CanSelectBatch and
                // BatchFieldText. Adding to or removing from the current collection fires only the
                // collection's own change events, not these derived properties.
                if (Equals(Batches, value))
                    return;

                _batches = value;

                RaisePropertyChanged(nameof(HasBatches));
                RaisePropertyChanged(nameof(CanSelectBatch));
                RaisePropertyChanged(nameof(BatchFieldText));
                RaisePropertyChanged(nameof(Batches));
            }
        }

        ObservableCollection<string> _serialNumbers = new ObservableCollection<string>();

        public ObservableCollection<string> SerialNumbers
        {
            get => _serialNumbers;
            set
            {
                if (Equals(SerialNumbers, value))
                    return;

                _serialNumbers = value;

                RaisePropertyChanged(nameof(HasSerialNumbers));
                RaisePropertyChanged(nameof(SerialNumberFieldText));
                RaisePropertyChanged(nameof(SerialNumbers));
            }
        }

        public bool HasBatches => Batches.Any();
        public bool HasSerialNumbers => !SerialNumbers.IsNullOrEmpty();

        /// <summary>
        /// Exactly one batch shows its own number. Any other count shows the Multiple resource with
        /// the count, so three batches read Multiple +3 and none read Multiple +0.
        /// </summary>
        public string BatchFieldText => Batches.Count != 1 ? $"{AppResource.Multiple} +{Batches.Count}" : Batches[0].BatchNumber;

        /// <summary>
        /// Uses the same rule as BatchFieldText: a single serial number shows itself, and any other
        /// count shows Multiple plus the count.
        /// </summary>
        public string SerialNumberFieldText => SerialNumbers.Count != 1 ? $"{AppResource.Multiple} +{SerialNumbers.Count}" : SerialNumbers[0];

        ObservableCollection<FilterOptionItemViewModel> _productVariations;

        public ObservableCollection<FilterOptionItemViewModel> ProductVariations
        {
            get => _productVariations;
            set
            {
                if (Equals(ProductVariations, value))
                    return;

                _productVariations = value;

                RaisePropertyChanged(nameof(ProductVariations));
            }
        }

        FilterOptionItemViewModel _selectedProductVariation;

        public FilterOptionItemViewModel SelectedProductVariation
        {
            get => _selectedProductVariation;
            set
            {
                if (Equals(_selectedProductVariation, value))
                    return;

                _selectedProductVariation = value;

                RaisePropertyChanged(nameof(SelectedProductVariation));
            }
        }

        /// <summary>
        /// Builds fresh options from the first product attribute marked as a variation, one entry
        /// per option string. Product must be set and must have such an attribute, because First
        /// throws InvalidOperationException when none matches. It returns a new collection and does
        /// not assign ProductVariations.
        /// </summary>
        public ObservableCollection<FilterOptionItemViewModel> GetProductVariations()
            => Product.Attributes.First(attr => attr.IsVariation).Options
                .Select(option => new FilterOptionItemViewModel { Name = option })
                .ToObservableCollection();

        bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }


        StockQuantityItemViewModel _stockQuantityViewModel;
        public StockQuantityItemViewModel StockQuantityViewModel
        {
            get => _stockQuantityViewModel;
            set
            {
                if (Equals(_stockQuantityViewModel, value))
                    return;

                _stockQuantityViewModel = value;

                RaisePropertyChanged(nameof(StockQuantityViewModel));
            }
        }

        /// <summary>
        /// Whitespace-only messages count as no error. ErrorMessage's setter raises this and
        /// BackgroundColor, because an error decides the row color before anything else.
        /// </summary>
        public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

        string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                    return;

                _errorMessage = value;

                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(BackgroundColor));
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Discounts, totals and the original quantity have internal setters and are not derived
        /// from Quantity or ProductUnitBasePrice in this class, so code in this assembly must keep
        /// them up to date.
        /// </summary>
        IList<WpDiscount> _discounts;
        public IList<WpDiscount> Discounts
        {
            get => _discounts;
            internal set
            {
                if (Equals(Discounts, value))
                    return;

                _discounts = value;

                RaisePropertyChanged(nameof(Discounts));
            }
        }

        decimal _total;
        public decimal Total
        {
            get => _total;
            internal set
            {
                if (decimal.Equals(_total, value))
                    return;

                _total = value;

                RaisePropertyChanged(nameof(Total));
            }
        }

        decimal _subtotal;
        public decimal Subtotal
        {
            get => _subtotal;
            internal set
            {
                if (decimal.Equals(_subtotal, value))
                    return;

                _subtotal = value;

                RaisePropertyChanged(nameof(Subtotal));
            }
        }

        /// <summary>
        /// Separate from OriginalGuidedModeQuantity: nothing in this class reads it, and changing
        /// it affects no computed property.
        /// </summary>
        decimal _originalQuantity;
        public decimal OriginalQuantity
        {
            get => _originalQuantity;
            internal set
            {
                if (decimal.Equals(_originalQuantity, value))
                    return;

                _originalQuantity = value;

                RaisePropertyChanged(nameof(OriginalQuantity));
            }
        }
    }
}
