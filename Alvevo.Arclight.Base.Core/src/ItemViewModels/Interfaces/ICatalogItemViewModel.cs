/*
 * Defines what a catalog list row exposes, whether it stands for a category or a product. That
 * covers display names, editable quantities and prices, stock and variation data, and ToCartItem
 * for turning the row into a CartLineItem. CatalogItemType is compared with the TypeCategory and
 * TypeProduct constants. ProductId has a default body that returns null when Product is null, so
 * implementers need not supply it.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces
{
    public interface ICatalogItemViewModel : IPriceEditorConsumer
    {
        public const string TypeCategory = "Category";
        public const string TypeProduct = "Product";

        public string CatalogItemType { get; }
        public string CategoryDisplayName { get; }
        public string ProductDisplayName { get; }
        public bool CanAddToCart { get; }
        public decimal Quantity { get; set; }
        public decimal ProductVolume { get; }
        public decimal ProductWeight { get; }
        public decimal FocQuantity { get; set; }
        public WpCategory Category { get; }
        public WpProduct Product { get; }
        public bool IsCategory { get; }
        public int? ProductId => Product?.Id;
        public decimal ProductUnitPrice { get; set; }
        public decimal ProductRegularPrice { get; set; }
        public WpVariation SelectedVariation { get; }
        public decimal ProductStockQuantity { get; }
        public bool ProductIsBackorderAllowed { get; }
        public bool IsPriceEdited { get; set; }
        public string SelectedVisibleAttributeOption { get; set; }
        CartLineItem ToCartItem(bool isFocItem = false);
        bool IsGalleryView { get; }
        public bool IsPriceChangedDisabled { get; set; }
    }
}
