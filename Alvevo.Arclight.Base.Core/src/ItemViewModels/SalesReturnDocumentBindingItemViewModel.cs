/*
 * Wraps one line item from a price history record so it can be offered for a sales return. The
 * constructor copies the record's document fields and quantities, picks the product's
 * unit-of-measure option, and registers a handler that rescales quantities and unit price whenever
 * another option is chosen. Every setter returns early when the value is unchanged; otherwise it
 * raises its own notification and, in some cases, those of computed properties that depend on it.
 * ToCartItem turns the current state into a SalesReturnCartLineItem, and GetLineItemUnitPrice
 * decides whether the unit price is the line's own or an average over its order.
 */
#nullable enable
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Humanizer;
using JetBrains.Annotations;

namespace Alvevo.Arclight.Base.Core.ItemViewModels;

public partial class SalesReturnDocumentBindingItemViewModel : BaseItemViewModel
{
    private Services.IProductIntegrityService? _productIntegrity;
    private Services.ISettingsService? _settings;
    private Services.ITaxService? _tax;
    private int _lineItemIndex;
    private bool _useProductBaseUom;
    private bool _showRemainReturned;
    private string _uniqueId;
    private string _lineItemUomCode;
    /// <summary>
    /// Conversion rate of the variation chosen when the constructor ran, which matches the document
    /// line's unit of measure. Every later rescale divides or multiplies by this baseline.
    /// </summary>
    private decimal _originalConversionRate;
    private string _documentType;
    private int _orderId;
    private int _lineItemId;
    private WpProduct? _product;
    private WpPriceHistoryItem? _historyItem;
    /// <summary>
    /// Set once in the constructor. GetLineItemUnitPrice groups these items by OrderId to compute
    /// the averaged unit price.
    /// </summary>
    private readonly IList<WpPriceHistoryItem> _allInvoiceTypePriceHistoryItems;
    private System.DateTime _documentDate;
    private string _batchNumber;
    private string _serialNumber;
    private string _documentNumber;
    private decimal _unitPrice;
    private decimal _totalPrice;
    private int _quantity;
    private decimal _totalQuantity;
    private decimal _returnedQuantity;
    private decimal _remainingQuantity;
    private ObservableCollection<UomConversionItem>? _uomConversionItems;
    private string _selectedVisibleAttributeOption;
    private string _visibleAttributeOptionName;
    private IList<string>? _visibleAttributeOptions;
    /// <summary>
    /// Service that resolves variations, attributes and conversion items. In the shown code it is
    /// assigned only by the constructor, before any lookup that needs it.
    /// </summary>
    [CanBeNull]
    private Services.IProductIntegrityService? ProductIntegrity
    {
        get
        {
            return _productIntegrity;
        }
        set
        {
            if (object.Equals(_productIntegrity, value))
                return;
            _productIntegrity = value;
            RaisePropertyChanged(_Fields.ProductIntegrity);
        }
    }
    [CanBeNull]
    private Services.ISettingsService? Settings
    {
        get
        {
            return _settings;
        }
        set
        {
            if (object.Equals(_settings, value))
                return;
            _settings = value;
            RaisePropertyChanged(_Fields.Settings);
        }
    }
    [CanBeNull]
    private Services.ITaxService? Tax
    {
        get
        {
            return _tax;
        }
        set
        {
            if (object.Equals(_tax, value))
                return;
            _tax = value;
            RaisePropertyChanged(_Fields.Tax);
        }
    }
    #region Constructors

    /// <summary>
    /// Assignment order matters. The services and _allInvoiceTypePriceHistoryItems must be set
    /// before the unit price and the variation are computed. OrderId must be set before
    /// GetLineItemUnitPrice runs, because the average is looked up by this.OrderId. The
    /// option-change handler is registered before the base-UOM switch, so that switch is rescaled
    /// too.
    /// </summary>
    public SalesReturnDocumentBindingItemViewModel([NotNull] WpProduct product, [NotNull] WpPriceHistoryItem historyItem, [NotNull] Services.ISettingsService settingsService, [CanBeNull] Services.IProductIntegrityService? productIntegrity, [CanBeNull] Services.ITaxService? taxService, [NotNull] IList<WpPriceHistoryItem> allInvoiceTypePriceHistoryItems, bool useProductBaseUom)
    {
        Product = product;
        HistoryItem = historyItem;
        ProductIntegrity = productIntegrity;
        Settings = settingsService;
        Tax = taxService;
        _allInvoiceTypePriceHistoryItems = allInvoiceTypePriceHistoryItems;
        LineItemIndex = historyItem.LineItemIndex;

        UseProductBaseUom = useProductBaseUom;
        UniqueId = historyItem.Id;
        DocumentNumber = historyItem.DocumentNumber;
        DocumentDate = historyItem.DocumentDate;
        BatchNumber = historyItem.BatchId;
        // Only the first serial number is kept. A missing list or an empty one leaves SerialNumber
        // null, which means the line is not returned by serial number.
        SerialNumber = historyItem.SerialNumbers?.FirstOrDefault();
        OrderId = historyItem.OrderId;
        LineItemId = historyItem.LineItemId;
        // Humanizer turns the enum value into readable text for display.
        DocumentType = historyItem.DocumentType.Humanize();

        // The three quantities start in the document line's own unit of measure. The option-change
        // handler later rescales them from the history item, not from these values.
        TotalQuantity = historyItem.LineItemQuantity;
        ReturnedQuantity = historyItem.LineItemQuantityTransferred;
        RemainingQuantity = historyItem.LineItemQuantityUntransferred;
        // Set before the division on the unit-price line so the divisor is 1. If Quantity were
        // still 0 there, the decimal division would throw.
        Quantity = 1;

        // Depends on SerialNumber, which is assigned above. Serial-number returns never show the
        // returned/remaining figures.
        ShowRemainReturned = ReturnedQuantity > 0 && !IsReturningBySerialNumber;

        TotalPrice = historyItem.LineItemTotal;
        UnitPrice = GetLineItemUnitPrice(historyItem) / Quantity;

        LineItemUomCode = historyItem.LineItemUomCode;
        // Selects the option named by the line's UOM code. An empty code falls back to the first
        // option.
        SelectVariation(product, LineItemUomCode);

        // Captured after SelectVariation and before the change handler exists, so the baseline is
        // the rate of the document's unit of measure.
        var variationBeforeChange = ProductIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName, SelectedVisibleAttributeOption);
        OriginalConversionRate = variationBeforeChange.ConversionRate;
        // Rescales from the original history values each time, so repeated switches do not
        // accumulate rounding. Example: a line of 2 boxes at 60 each, with box rate 12, switched
        // to an option with rate 1, gives TotalQuantity 2*12/1 = 24 and UnitPrice 60*1/12 = 5.
        OnChanged(this, () => SelectedVisibleAttributeOption, () =>
        {
            var variation = ProductIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName, SelectedVisibleAttributeOption);
            var conversionRate = variation.ConversionRate;
            TotalQuantity = historyItem.LineItemQuantity * OriginalConversionRate / conversionRate;
            ReturnedQuantity = historyItem.LineItemQuantityTransferred * OriginalConversionRate / conversionRate;
            RemainingQuantity = historyItem.LineItemQuantityUntransferred * OriginalConversionRate / conversionRate;
            UnitPrice = GetLineItemUnitPrice(historyItem) * conversionRate / OriginalConversionRate;

            // Resets a zero quantity to one unit after a unit change.
            if (Quantity == 0) Quantity = 1;

            // Keeps exactly the conversion items whose UnitOfMeasure equals the new option marked
            // as selected.
            foreach (var conversionItem in UomConversionItems)
            {
                conversionItem.IsSelected = conversionItem.UnitOfMeasure == SelectedVisibleAttributeOption;
            }

            RaisePropertyChanged(() => CanAddToCart);
        });
        OnChanged(this, () => Quantity, () => { RaisePropertyChanged(() => CanAddToCart); });
        // Runs after the handlers are registered, so assigning the base variation's option
        // triggers the rescale. If that option equals the current one, the setter returns early
        // and nothing is rescaled.
        if (UseProductBaseUom)
        {
            var baseVariation = ProductIntegrity.GetBaseVariation(Product);
            var attr = ProductIntegrity.GetFirstVisibleProductAttribute(Product, false);

            // When the product has no visible attribute, or the base variation lacks it, the
            // current selection stays.
            var foundAttribute = attr == null ? null : baseVariation.Attributes.FirstOrDefault(x => x.Name == attr.Name);
            if (foundAttribute != null)
            {
                SelectedVisibleAttributeOption = foundAttribute.Option;
            }
        }
    }

    #endregion

    #region Properties

    [UsedImplicitly]
    public int LineItemIndex
    {
        get
        {
            return _lineItemIndex;
        }
        set
        {
            if (_lineItemIndex == value) return;
            _lineItemIndex = value;
            RaisePropertyChanged(_Fields.LineItemIndex);
        }
    }

    [UsedImplicitly]
    public bool UseProductBaseUom
    {
        get
        {
            return _useProductBaseUom;
        }
        set
        {
            if (_useProductBaseUom == value) return;
            _useProductBaseUom = value;
            // IsAttributeOptionEnabled is computed from this flag, so its binding is refreshed as
            // well.
            RaisePropertyChanged(_Fields.IsAttributeOptionEnabled);
            RaisePropertyChanged(_Fields.UseProductBaseUom);
        }
    }

    [UsedImplicitly]
    public bool ShowRemainReturned
    {
        get
        {
            return _showRemainReturned;
        }
        set
        {
            if (_showRemainReturned == value) return;
            _showRemainReturned = value;
            RaisePropertyChanged(_Fields.ShowRemainReturned);
        }
    }

    public string UniqueId
    {
        get
        {
            return _uniqueId;
        }
        set
        {
            if (string.Equals(_uniqueId, value, System.StringComparison.Ordinal))
                return;
            _uniqueId = value;
            RaisePropertyChanged(_Fields.UniqueId);
        }
    }

    [UsedImplicitly]
    public string LineItemUomCode
    {
        get
        {
            return _lineItemUomCode;
        }
        set
        {
            if (string.Equals(_lineItemUomCode, value, System.StringComparison.Ordinal))
                return;
            _lineItemUomCode = value;
            RaisePropertyChanged(_Fields.LineItemUomCode);
        }
    }

    public decimal OriginalConversionRate
    {
        get
        {
            return _originalConversionRate;
        }
        set
        {
            if (decimal.Equals(_originalConversionRate, value))
                return;
            _originalConversionRate = value;
            RaisePropertyChanged(_Fields.OriginalConversionRate);
        }
    }

    public string DocumentType
    {
        get
        {
            return _documentType;
        }
        set
        {
            if (string.Equals(_documentType, value, System.StringComparison.Ordinal))
                return;
            _documentType = value;
            RaisePropertyChanged(_Fields.DocumentType);
        }
    }

    public int OrderId
    {
        get
        {
            return _orderId;
        }
        set
        {
            if (_orderId == value) return;
            _orderId = value;
            RaisePropertyChanged(_Fields.OrderId);
        }
    }

    public int LineItemId
    {
        get
        {
            return _lineItemId;
        }
        set
        {
            if (_lineItemId == value) return;
            _lineItemId = value;
            RaisePropertyChanged(_Fields.LineItemId);
        }
    }

    [CanBeNull]
    public WpProduct? Product
    {
        get
        {
            return _product;
        }
        set
        {
            if (object.Equals(_product, value))
                return;
            _product = value;
            RaisePropertyChanged(_Fields.Product);
        }
    }

    [CanBeNull]
    public WpPriceHistoryItem? HistoryItem
    {
        get
        {
            return _historyItem;
        }
        set
        {
            if (object.Equals(_historyItem, value))
                return;
            _historyItem = value;
            RaisePropertyChanged(_Fields.HistoryItem);
        }
    }

    /// <summary>
    /// Quantity is an int compared against a decimal remaining amount. For example, remaining 2.5
    /// allows quantity 1 or 2, while 0 or 3 disables adding.
    /// </summary>
    [UsedImplicitly]
    public bool CanAddToCart => Quantity > 0 && Quantity <= RemainingQuantity;

    [UsedImplicitly]
    public System.DateTime DocumentDate
    {
        get
        {
            return _documentDate;
        }
        set
        {
            if (System.DateTime.Equals(_documentDate, value))
                return;
            _documentDate = value;
            RaisePropertyChanged(_Fields.DocumentDate);
        }
    }

    public string BatchNumber
    {
        get
        {
            return _batchNumber;
        }
        set
        {
            if (string.Equals(_batchNumber, value, System.StringComparison.Ordinal))
                return;
            _batchNumber = value;
            RaisePropertyChanged(_Fields.BatchNumber);
        }
    }

    public string SerialNumber
    {
        get
        {
            return _serialNumber;
        }
        set
        {
            if (string.Equals(_serialNumber, value, System.StringComparison.Ordinal))
                return;
            _serialNumber = value;
            // IsReturningBySerialNumber and TotalQuantityToShowInUI both read SerialNumber, so
            // they are re-raised.
            RaisePropertyChanged(_Fields.IsReturningBySerialNumber);
            RaisePropertyChanged(_Fields.TotalQuantityToShowInUI);
            RaisePropertyChanged(_Fields.SerialNumber);
        }
    }

    public string DocumentNumber
    {
        get
        {
            return _documentNumber;
        }
        set
        {
            if (string.Equals(_documentNumber, value, System.StringComparison.Ordinal))
                return;
            _documentNumber = value;
            RaisePropertyChanged(_Fields.DocumentNumber);
        }
    }

    public decimal UnitPrice
    {
        get
        {
            return _unitPrice;
        }
        set
        {
            if (decimal.Equals(_unitPrice, value))
                return;
            _unitPrice = value;
            RaisePropertyChanged(_Fields.UnitPrice);
        }
    }

    public decimal TotalPrice
    {
        get
        {
            return _totalPrice;
        }
        set
        {
            if (decimal.Equals(_totalPrice, value))
                return;
            _totalPrice = value;
            RaisePropertyChanged(_Fields.TotalPrice);
        }
    }

    public int Quantity
    {
        get
        {
            return _quantity;
        }
        set
        {
            if (_quantity == value) return;
            _quantity = value;
            // CanAddToCart reads Quantity, so its binding is notified whenever the quantity
            // changes.
            RaisePropertyChanged(_Fields.CanAddToCart);
            RaisePropertyChanged(_Fields.Quantity);
        }
    }

    public decimal TotalQuantity
    {
        get
        {
            return _totalQuantity;
        }
        set
        {
            if (decimal.Equals(_totalQuantity, value))
                return;
            _totalQuantity = value;
            // TotalQuantityToShowInUI returns this value unless a serial number is set.
            RaisePropertyChanged(_Fields.TotalQuantityToShowInUI);
            RaisePropertyChanged(_Fields.TotalQuantity);
        }
    }

    public decimal ReturnedQuantity
    {
        get
        {
            return _returnedQuantity;
        }
        set
        {
            if (decimal.Equals(_returnedQuantity, value))
                return;
            _returnedQuantity = value;
            RaisePropertyChanged(_Fields.ReturnedQuantity);
        }
    }

    public decimal RemainingQuantity
    {
        get
        {
            return _remainingQuantity;
        }
        set
        {
            if (decimal.Equals(_remainingQuantity, value))
                return;
            _remainingQuantity = value;
            // CanAddToCart compares against this value, so it is re-raised after every rescale.
            RaisePropertyChanged(_Fields.CanAddToCart);
            RaisePropertyChanged(_Fields.RemainingQuantity);
        }
    }

    public ObservableCollection<UomConversionItem>? UomConversionItems
    {
        get
        {
            return _uomConversionItems;
        }
        set
        {
            if (object.Equals(UomConversionItems, value))
                return;
            _uomConversionItems = value;
            RaisePropertyChanged(_Fields.UomConversionItems);
        }
    }

    /// <summary>
    /// The constructor's OnChanged registration reacts to this property. Setting it is what
    /// triggers rescaling of quantities and price.
    /// </summary>
    public string SelectedVisibleAttributeOption
    {
        get
        {
            return _selectedVisibleAttributeOption;
        }
        set
        {
            if (string.Equals(_selectedVisibleAttributeOption, value, System.StringComparison.Ordinal))
                return;
            _selectedVisibleAttributeOption = value;
            RaisePropertyChanged(_Fields.SelectedVisibleAttributeOption);
        }
    }

    public string VisibleAttributeOptionName
    {
        get
        {
            return _visibleAttributeOptionName;
        }
        set
        {
            if (string.Equals(_visibleAttributeOptionName, value, System.StringComparison.Ordinal))
                return;
            _visibleAttributeOptionName = value;
            // IsAttributeOptionVisible is derived from this name.
            RaisePropertyChanged(_Fields.IsAttributeOptionVisible);
            RaisePropertyChanged(_Fields.VisibleAttributeOptionName);
        }
    }

    /// <summary>
    /// True only after SelectVariation found a visible attribute with a non-blank name.
    /// </summary>
    public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);

    /// <summary>
    /// The option picker is enabled only in document-UOM mode and only when there is a real choice.
    /// A product with a single option gets a disabled picker.
    /// </summary>
    public bool IsAttributeOptionEnabled => !UseProductBaseUom && VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;

    public IList<string>? VisibleAttributeOptions
    {
        get
        {
            return _visibleAttributeOptions;
        }
        set
        {
            if (object.Equals(VisibleAttributeOptions, value))
                return;
            _visibleAttributeOptions = value;
            RaisePropertyChanged(_Fields.IsAttributeOptionEnabled);
            RaisePropertyChanged(_Fields.VisibleAttributeOptions);
        }
    }

    /// <summary>
    /// Fills the attribute name, the option list, the selected option and the conversion items from
    /// the product's first visible attribute. The constructor calls it once, before reading
    /// OriginalConversionRate.
    /// </summary>
    private void SelectVariation(WpProduct product, string selectedAttributeOption)
    {
        var firstVisibleAttribute = ProductIntegrity.GetFirstVisibleProductAttribute(product, false);

        // A product without a visible attribute leaves the name, options, selection and conversion
        // items unset.
        if (firstVisibleAttribute is null)
            return;

        VisibleAttributeOptionName = firstVisibleAttribute.Name;
        VisibleAttributeOptions = firstVisibleAttribute.Options;

        // Null or empty input picks the first option, and First requires the option list to have
        // at least one entry.
        if (string.IsNullOrEmpty(selectedAttributeOption))
        {
            SelectedVisibleAttributeOption = VisibleAttributeOptions.First();
        }
        else
        {
            SelectedVisibleAttributeOption = selectedAttributeOption;
        }

        // Builds conversion items for all options of the attribute, relative to the option just
        // selected, and wraps them for binding.
        UomConversionItems = ProductIntegrity.GetUomConversionItemsOfProduct(Product, VisibleAttributeOptions, VisibleAttributeOptionName, SelectedVisibleAttributeOption).ToObservableCollection();
    }

    #endregion

    /// <summary>
    /// Only null counts as "no serial". An empty string would still be treated as a serial-number
    /// return.
    /// </summary>
    [UsedImplicitly]
    public bool IsReturningBySerialNumber => SerialNumber != null;

    /// <summary>
    /// A serial-number return always represents a single unit, whatever the document line's
    /// quantity was.
    /// </summary>
    [UsedImplicitly]
    public decimal TotalQuantityToShowInUI => IsReturningBySerialNumber ? 1 : TotalQuantity;

    #region Methods

    /// <summary>
    /// Resolves the variation for the current option and copies the current, possibly rescaled
    /// values into a cart line. UnitPrice fills both the product unit price and the document-based
    /// price. The remaining and returned amounts are in the currently selected unit, and the
    /// document identifiers let the return be matched to the original line.
    /// </summary>
    public CartLineItem ToCartItem()
    {
        var variation = ProductIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName, SelectedVisibleAttributeOption);

        var cartItem = new SalesReturnCartLineItem
        {
            Quantity = Quantity,

            ProductId = variation.Id,
            ProductAttributeOptions = VisibleAttributeOptions,
            ProductAttributeOptionName = VisibleAttributeOptionName,
            ProductSelectedAttributeOption = SelectedVisibleAttributeOption,
            ImageUrl = Product.GetSmallThumbnailImageUrl(),
            ProductDisplayName = Product.ProductDisplayName,
            ProductSku = Product.Sku,
            Product = Product,
            ProductUnitPrice = UnitPrice,

            TaxClass = Product.TaxClass,
            TaxRate = Tax.GetTaxRate(Product.TaxClass),
            Status = LineItemStatus.Default,
            Weight = variation != null ? variation.Weight.GetValueOrDefault() : 0,
            Volume = variation?.Volume ?? 0,
            BatchNumber = BatchNumber,
            SerialNumbers = IsReturningBySerialNumber ? new List<string> { SerialNumber } : new List<string>(),
            UnitPriceBasedOnDocument = UnitPrice,

            DocumentNumber = DocumentNumber,
            OrderIdBasedOnDocument = OrderId,
            LineItemIdBasedOnDocument = LineItemId,
            LineItemIndexOnDocument = LineItemIndex,
            RemainingAmount = RemainingQuantity,
            ReturnedAmount = ReturnedQuantity
        };

        // Weight and volume fall back to 0 when the variation or its value is missing.
        // SerialNumbers holds either the single serial or nothing.
        return cartItem;
    }

    /// <summary>
    /// When the cloud setting is off, the history item's own unit price is used. When it is on, the
    /// result is the order-wide average: total of all line totals divided by total quantity, across
    /// invoice-type items sharing this.OrderId. Example: lines of order 7 with totals 100 and 50
    /// and quantities 4 and 1 give 150/5 = 30.
    /// </summary>
    public decimal GetLineItemUnitPrice(WpPriceHistoryItem historyItem)
    {
        if (!Settings.CloudSettings.Ordering.EnableSalesReturnAverageUnitPrice)
        {
            return historyItem.LineItemUnitPrice;
        }

        // Picks the group for this view model's OrderId, or null when no invoice-type item belongs
        // to that order.
        var historyItemGroup = _allInvoiceTypePriceHistoryItems.GroupBy(x => x.OrderId).FirstOrDefault(x => x.Key == this.OrderId);

        if (historyItemGroup == null)
        {
            return historyItem.LineItemUnitPrice;
        }

        var totalPrice = historyItemGroup.Sum(x => x.LineItemTotal);
        var totalQuantity = historyItemGroup.Sum(x => x.LineItemQuantity);

        // A zero or negative summed quantity falls back to the line's own unit price instead of
        // dividing.
        if (totalQuantity > 0)
        {
            return totalPrice / totalQuantity;
        }
        else
        {
            return historyItem.LineItemUnitPrice;
        }
    }
    #endregion
}
