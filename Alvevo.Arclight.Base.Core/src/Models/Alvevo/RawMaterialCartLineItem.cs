/*
 * Cart line for a raw material that also acts as the raw-material item view model, so it can be
 * built from another such item or straight from a WpProduct. Every constructor chains to the
 * parameterless one, which resolves the app configuration service from the MvvmCross container;
 * the container must therefore be ready before any instance is created. The static factory turns a
 * list of raw-material items into cart lines, one for each source item.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Utils;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    using ItemViewModels.Interfaces;
    using MvvmCross;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using ViewModels.Interfaces;
    using Xamarin.Forms;
    using Services;

    public class RawMaterialCartLineItem : CartLineItem, IRawMaterialItemViewModel
    {
        readonly IAppConfigurationService _appConfiguration;

        public RawMaterialCartLineItem()
        {
            // IsUomVisible reads from this service, so the resolve happens once for each instance,
            // at construction.
            _appConfiguration = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
        }

        internal RawMaterialCartLineItem(IRawMaterialItemViewModel source)
            : this()
        {
            // Copies the source field by field. The get-only BillOfMaterialQuantity is left at its
            // default here.
            Product = source.Product;
            BillOfMaterialQuantity = source.BillOfMaterialQuantity;
            CanEditRawMaterial = source.CanEditRawMaterial;
            FinishGoodQuantity = source.FinishGoodQuantity;
            ImageUrl = source.ImageUrl;
            // ProductId comes from the copied Product, not from the source, and is 0 when Product
            // is null.
            ProductId = Product?.Id ?? 0;
            ProductName = source.ProductName;
            ProductSku = source.ProductSku;
            Quantity = source.Quantity;
            Uom = source.Uom;
            AvailableStock = source.AvailableStock;
            BatchId = source.BatchId;
            LocationBatch = source.LocationBatch;
            LocationId = source.LocationId;
            Location = source.Location;
            // Only this constructor sets Status; the product-based constructor leaves it at its
            // default.
            Status = Enums.LineItemStatus.RawMaterial;
        }

        /// <summary>
        /// product is dereferenced, so it must be non-null. Quantity, stock and location keep their
        /// defaults.
        /// </summary>
        internal RawMaterialCartLineItem(WpProduct product, bool canEdit) : this()
        {
            Product = product;
            CanEditRawMaterial = canEdit;
            ImageUrl = product.GetSmallThumbnailImageUrl();
            ProductName = product.ProductDisplayName;
            ProductSku = product.Sku;
        }

        public string ProductName { get; set; }
        public string Uom { get; set; }
        public int BatchId { get; set; }
        public int LocationId { get; set; }
        public bool CanEditRawMaterial { get; }
        /// <summary>
        /// Read from the configuration service on every access, not captured.
        /// </summary>
        public bool IsUomVisible => _appConfiguration.IsUomVisible;
        public ObservableCollection<UomConversionItem> UomConversionItems => Product.GetUomConversionItems();
        public Command EditLocationCommand => default;
        /// <summary>
        /// Falls back to a new empty collection when Product or its code list is null.
        /// </summary>
        public ObservableCollection<string> UomCodeList => Product?.UomCodeList ?? new ObservableCollection<string>();
        /// <summary>
        /// Each read creates a new Command instance.
        /// </summary>
        public Command SelectAttributeOptionPopupCommand => new Command(SelectAttributeOptionPopup);

        public IRawMaterialMeta Location { get; set; }
        public IRawMaterialMeta LocationBatch { get; set; }
        public string MetaText { get; } = string.Empty;
        public decimal AvailableStock { get; set; }
        public bool IsError { get; }
        public decimal BillOfMaterialQuantity { get; }
        public decimal FinishGoodQuantity { get; set; }

        public string RequiredQuantityTextPerOneFinishGood
        {
            get
            {
                // Recomputed on every read by the inventory cart service from this line's current
                // values.
                return InventoryCartService.GetRequiredQuantityTextPerOneFinishGood(this);
            }
        }

        private void SelectAttributeOptionPopup(object obj)
        {
            
        }

        internal static List<RawMaterialCartLineItem> CreateCartRawMaterials<T>(IList<T> source) where T : IRawMaterialItemViewModel
        {
            var lineItems = new List<RawMaterialCartLineItem>();
            // A null source is treated like an empty one, so callers always get a list and never
            // null.
            if (source == null) source = new List<T>();
            if (source.Count <= 0)
            {
                return lineItems;
            }

            // Each item goes through the copying constructor, so every resulting line has Status
            // RawMaterial.
            lineItems = source.Select(i => new RawMaterialCartLineItem(i)).ToList();
            
            return lineItems;
        }

        public bool UpdateUi()
        {
            return true;
        }

        public bool SaveMeta()
        {
            return true;
        }
    }
}
