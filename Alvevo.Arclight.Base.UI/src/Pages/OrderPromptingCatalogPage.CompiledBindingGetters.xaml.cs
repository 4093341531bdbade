/*
 * Exposes per-item page state as plain methods that each take one catalog item view model and
 * either read a member from it, write a member on it, or hand back the same instance. Every reader
 * uses a property pattern, so a null item yields the type default (false, null, 0m or a null
 * command) instead of throwing. Every writer does nothing for a null item. The methods keep no
 * state of their own: all values live on the item view model and, for the selection-mode flags, on
 * its Parent.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using WpProduct = Alvevo.Arclight.Base.Core.Models.WordPress.WpProduct;

namespace Alvevo.Arclight.Base.UI.Pages
{
  public partial class OrderPromptingCatalogPage : BaseContentPage<OrderPromptingCatalogViewModel>
  {
    #region Parent:[OrderPromptingCatalogPage] Child:[OrderPromptingCatalogPage.DataTemplate]

    #region Page Support Elements
    /// <summary>
    /// Identity accessor that returns the item itself, so nested elements can use the same instance
    /// as their source. The other item- or object-typed passthroughs below follow the same rule.
    /// </summary>
    public OrderPromptingCatalogItemViewModel ProductItemViewModel(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    #region Page Properties
    /// <summary>
    /// The pattern matches only a non-null item, so a missing item reads as false and the image
    /// stays hidden.
    /// </summary>
    public bool ProductIsImageVisible(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { IsImageVisible: var isImageVisible } ? isImageVisible : default;
    public string ProductImageUrl(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { ImageUrl: var imageUrl } ? imageUrl : default;

    /// <summary>
    /// A null item gives a null SKU, not an empty string.
    /// </summary>
    public string OrderProductSku(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { ProductSku: var sku } ? sku : default;

    /// <summary>
    /// Paired with SetStockCountViewModel below. Reading a null item gives null and the setter
    /// skips null items, so neither side throws.
    /// </summary>
    public StockQuantityItemViewModel StockCountViewModel(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { ProductStockQuantityItemViewModel: var stockViewModel }
        ? stockViewModel : default;
    public void SetStockCountViewModel(OrderPromptingCatalogItemViewModel viewModel, StockQuantityItemViewModel value)
    {
      if (viewModel != null) viewModel.ProductStockQuantityItemViewModel = value;
    }

    /// <summary>
    /// Returned as object, so a consumer sees the item only through its runtime type.
    /// </summary>
    public object SelectAllOption(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    #region Discount

    /// <summary>
    /// Needs both the item and its Parent to be non-null with Parent.IsSelectionMode true; a null
    /// Parent reads as false. OrderItemCanDisplayProductSelection near the end applies the
    /// identical test.
    /// </summary>
    public bool OrderItemCanSetReducedOrderPrice(OrderPromptingCatalogItemViewModel viewModel) => viewModel is
        { Parent: { IsSelectionMode: var isSelectionMode } } && isSelectionMode;

    public string ProductDisplayNameBinding(OrderPromptingCatalogItemViewModel viewModel) => viewModel is
      { ProductDisplayName: var productDisplayName } ? productDisplayName : default;

    /// <summary>
    /// A null item gives false, which keeps the price-edit control hidden.
    /// </summary>
    public bool ProductEditReducedOrderPriceIsVisible(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { IsEditUnitPriceVisible: var isVisible } ? isVisible : default;

    /// <summary>
    /// A null item yields a null command, so whatever invokes it has nothing to execute.
    /// </summary>
    public ICommand ProductEditReducedOrderPriceCommand(OrderPromptingCatalogItemViewModel viewModel) => viewModel is
        { EditUnitPriceCommand: var editUnitPriceCommand } ? editUnitPriceCommand : default;

    #endregion

    #region Unit Price

    public OrderPromptingCatalogItemViewModel ProductUnitPriceViewModel(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    public bool ProductHasDiscount(OrderPromptingCatalogItemViewModel viewModel) => viewModel is
        { IsProductDiscounted: var isProductDiscounted } ? isProductDiscounted : default;
    public object ExpanderState(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    /// <summary>
    /// A null item reads as 0m. A non-null item with ProductDiscountPercentage 15 returns 15
    /// unchanged; no scaling happens here.
    /// </summary>
    public decimal ProductDiscountPercentage(OrderPromptingCatalogItemViewModel viewModel) => viewModel is
        { ProductDiscountPercentage: var percentageDiscount } ? percentageDiscount : default;

    public object AttributeSelectionState(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    /// <summary>
    /// The "&amp;&amp; option" form gives the same result as the ternary form used elsewhere: false
    /// when the item is null or the flag is false.
    /// </summary>
    public bool IsAttributeOptionEnabled(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { IsAttributeOptionEnabled: var option } && option;

    public bool IsAttributeOptionVisible(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { IsAttributeOptionVisible: var option } && option;

    public OrderPromptingCatalogItemViewModel AttributeItemViewModel(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    /// <summary>
    /// Reads Product. SetSelectedProduct and the stock-count product pair below read and write this
    /// same property, so a change made through either pair shows up in the other.
    /// </summary>
    public WpProduct SelectedProduct(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { Product: var product } ? product : default;

    public void SetSelectedProduct(OrderPromptingCatalogItemViewModel viewModel, WpProduct value)
    {
      if (viewModel != null) viewModel.Product = value;
    }

    public object SelectedAttributeState(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    /// <summary>
    /// Unlike the stock-count variant, this pair reads and writes SelectedVisibleAttributeOption.
    /// </summary>
    public string SelectedAttribute(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { SelectedVisibleAttributeOption: var attribute } ? attribute : default;

    public void SetSelectedAttribute(OrderPromptingCatalogItemViewModel viewModel, string value)
    {
      if (viewModel != null) viewModel.SelectedVisibleAttributeOption = value;
    }

    public object StockCountQuantityViewModel(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    public bool IsStockCountQuantityPopulated(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { IsStockCountQuantityPopulated: var option } && option;

    public void SetIsStockCountQuantityPopulated(OrderPromptingCatalogItemViewModel viewModel, bool value)
    {
      if (viewModel != null) viewModel.IsStockCountQuantityPopulated = value;
    }

    public object StockCountQuantityState(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    /// <summary>
    /// StockCountQuantity is a separate value from the Quantity read by SelectedQuantity. A null
    /// item reads as 0m.
    /// </summary>
    public decimal StockCountQuantity(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { StockCountQuantity: var quantity } ? quantity : default;

    public void SetStockCountQuantity(OrderPromptingCatalogItemViewModel viewModel, decimal value)
    {
      if (viewModel != null) viewModel.StockCountQuantity = value;
    }

    public object AttributeState(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    /// <summary>
    /// Reads the same IsAttributeOptionEnabled flag as IsAttributeOptionEnabled above, so the two
    /// methods always return the same value.
    /// </summary>
    public bool IsStockAttributeOptionEnabled(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { IsAttributeOptionEnabled: var option } ? option : false;

    /// <summary>
    /// Reads the same flag as IsAttributeOptionVisible above and gives the same result.
    /// </summary>
    public bool IsStockAttributeOptionVisible(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { IsAttributeOptionVisible: var option } && option;

    public OrderPromptingCatalogItemViewModel ItemViewModel(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    public WpProduct StockCountSelectedProduct(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { Product: var product } ? product : default;

    public void SetStockCountSelectedProduct(OrderPromptingCatalogItemViewModel viewModel, WpProduct value)
    {
      if (viewModel != null) viewModel.Product = value;
    }

    public object StockCountSelectedAttributeState(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    /// <summary>
    /// Backed by StockCountSelectedVisibleAttributeOption, which is kept apart from
    /// SelectedVisibleAttributeOption, so the two attribute selections do not overwrite each other.
    /// </summary>
    public string StockCountSelectedAttribute(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { StockCountSelectedVisibleAttributeOption: var attribute } ? attribute : default;

    public void SetStockCountSelectedAttribute(OrderPromptingCatalogItemViewModel viewModel, string value)
    {
      if (viewModel != null) viewModel.StockCountSelectedVisibleAttributeOption = value;
    }

    public object ProductStockQuantityViewModel(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    public decimal SelectedQuantity(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { Quantity: var quantity } ? quantity : default;

    /// <summary>
    /// Writes Quantity directly with no range check in this method; a null item drops the value.
    /// </summary>
    public void SetSelectedQuantity(OrderPromptingCatalogItemViewModel viewModel, decimal value)
    {
      if (viewModel != null) viewModel.Quantity = value;
    }

    public object AddToCartState(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    public ICommand ProductAddToCartCommand(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { AddToCartCommand: var command } ? command : default;

    public object LayoutSelectionState(OrderPromptingCatalogItemViewModel viewModel) => viewModel;

    /// <summary>
    /// Same test as OrderItemCanSetReducedOrderPrice: false unless the item and its Parent exist
    /// and the Parent is in selection mode.
    /// </summary>
    public bool OrderItemCanDisplayProductSelection(OrderPromptingCatalogItemViewModel viewModel) => viewModel is { Parent: { IsSelectionMode: var isSelectionMode } } && isSelectionMode;

    #endregion
    #endregion
    #endregion

    #endregion
  }
}
