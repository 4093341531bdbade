/*
 * One line of a cart, holding product, quantity, prices, tax, packaging roles and approval state,
 * with methods that derive money and points figures from them. GetTotal prices the line at
 * ProductUnitPrice, and GetSubtotal prices it at ProductRegularPrice but never below GetTotal. The
 * two tax methods pass those results to TaxUtil with TaxRate. Composite parents price themselves
 * from their PackageChildren, and a child line can be priced at its suggested component quantity
 * instead of Quantity. Clone and ToSalesReturnCartLineItem copy through a Newtonsoft JSON round
 * trip.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Newtonsoft.Json;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CartLineItem : IRedeemPointItem
    {
        string _productDisplayName;

        public CartLineItem()
        {
            // Each instance gets a new GUID string as Id. Because Id has a public setter, a JSON
            // round trip such as Clone overwrites it with the copied Id, so clones keep the
            // original Id.
            Id = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// These three collections start empty, while PackageChildren, Discounts and
        /// ProductAttributeOptions have no initializer and start null.
        /// </summary>
        public IList<int> MixedGroupTagIds { get; set; } = new List<int>();

        public IList<string> SerialNumbers { get; set; } = new List<string>();

        public IList<BatchItem> Batches { get; set; } = new List<BatchItem>();

        public string Id { get; set; }

        public int? LineItemId { get; set; }

        public WpProduct Product { get; set; }

        public int? UserId { get; set; }

        public int ProductId { get; set; }

        public decimal Quantity { get; set; }

        public decimal UneditedQuantity { get; set; }

        public decimal ProductUnitPrice { get; set; }

        public decimal ProductRegularPrice { get; set; }

        public bool IsPricedIndividually { get; set; }

        public IList<string> ProductAttributeOptions { get; set; }

        public string ProductAttributeOptionName { get; set; }

        public string ProductSelectedAttributeOption { get; set; }

        public string ProductDisplayName
        {
            get
            {
                // Resolves the settings service on every read, so the IoC container must be set up
                // and CloudSettings.SettingsCatalog must be present. When stripping is on, a null
                // name stays null.
                if (!Mvx.IoCProvider.Resolve<ISettingsService>().CloudSettings.SettingsCatalog.RemoveHtmlFromProductName)
                    return _productDisplayName;

                return _productDisplayName?.RemoveHtmlAndDecode();
            }
            set => _productDisplayName = value;
        }

        public string ProductSku { get; set; }

        public string ImageUrl { get; set; }

        public string Remark { get; set; }

        public string ReturnReason { get; set; }

        public int FromBranchId { get; set; }

        public int ToBranchId { get; set; }

        public KeyValuePair<int, string> ToLocation { get; set; }

        public WpAddress ShippingAddress { get; set; }

        public bool IsPriceEdited { get; set; }

        public bool IsBundleParent { get; set; }

        public bool IsBundleChild { get; set; }

        public bool IsCompositeParent { get; set; }

        public bool IsCompositeChild { get; set; }

        /// <summary>
        /// A line counts as parent or child if either its bundle flag or its composite flag is set.
        /// </summary>
        public bool IsParent => IsBundleParent || IsCompositeParent;

        public bool IsChild => IsBundleChild || IsCompositeChild;

        public bool IsPartOfMixedSkuGroup { get; set; }

        public string PackageParentId { get; set; }

        /// <summary>
        /// GetTotal and GetSubtotal read this for composite parents, and it has no default, so it
        /// must be assigned before those calls.
        /// </summary>
        public IList<CartLineItem> PackageChildren { get; set; }

        public IList<Discount> Discounts { get; set; }

        public string BatchNumber { get; set; }

        public string Barcode { get; set; }

        public string VariationShelf { get; set; }

        public string TaxClass { get; set; }

        public decimal TaxRate { get; set; }

        public decimal Weight { get; set; }

        public decimal Volume { get; set; }

        public decimal UnitRedeemPoints { get; set; }

        public LineItemStatus Status { get; set; }

        public bool IsPriceApprovalNeeded { get; set; }

        public bool IsPurchaseLimitApprovalNeeded { get; set; }

        public decimal CompositeComponentSuggestedQuantity { get; set; }

        public decimal BundleComponentSuggestedQuantity { get; set; }

        public decimal CompositeComponentDiscountPercentage { get; set; }

        public bool IsRestoreLineItem { get; set; }

        public bool CompositeComponentDiscountOnRegularPrice { get; set; }

        public decimal? CompositeComponentFixedPrice { get; set; }

        public decimal? CompositeComponentDiscountAmount { get; set; }

        public bool IsCompositeComponentFixedPriceProvided { get; set; }

        public TradeAgreementValidationModel TradeAgreementValidationModel { get; set; }

        public bool IsProductNotVisible { get; set; }

        public decimal ReturnedAmount { get; set; }

        public decimal RemainingAmount { get; set; }

        public bool IsBypassingDocumentBinding { get; set; }

        public IncotermSelectionItemViewModel SelectedIncotermType { get; set; }

        public IncotermSelectionItemViewModel SelectedIncotermFrom { get; set; }

        public IncotermSelectionItemViewModel SelectedIncotermTo { get; set; }

        /// <summary>
        /// With isChildLineItem true, quantity switches to the composite or bundle suggested
        /// quantity, chosen by IsCompositeChild. A composite parent ignores its own price and
        /// quantity and sums each child's unit price times that child's suggested quantity:
        /// children at 2.50 × 4 and 3 × 2 give 16. Other lines return ProductUnitPrice × quantity,
        /// for example 5 × 3 = 15.
        /// </summary>
        public decimal GetTotal(bool isChildLineItem = false)
        {
            var quantity = Quantity;
            if (isChildLineItem)
                quantity = IsCompositeChild ? CompositeComponentSuggestedQuantity : BundleComponentSuggestedQuantity;

            if (IsCompositeParent)
            {
                var total = 0.0m;
                foreach (var childLineItem in PackageChildren)
                {
                    var childLineQuantity = childLineItem.IsCompositeChild ? childLineItem.CompositeComponentSuggestedQuantity : childLineItem.BundleComponentSuggestedQuantity;
                    total += (childLineItem.ProductUnitPrice * childLineQuantity);
                }

                return total;
            }

            return ProductUnitPrice * quantity;
        }

        /// <summary>
        /// Tax on GetTotal for the same quantity choice, computed by TaxUtil with this line's
        /// TaxRate.
        /// </summary>
        public decimal GetTotalTax(bool isChildLineItem = false)
        {
            var totalTax = TaxUtil.GetTax(GetTotal(isChildLineItem), TaxRate);
            return totalTax;
        }

        /// <summary>
        /// Uses the same quantity and composite rules as GetTotal but on ProductRegularPrice, then
        /// raises the result to GetTotal when it is lower. With regular price 4, unit price 5 and
        /// quantity 2 the subtotal is 8, below the total of 10, so 10 is returned; the subtotal is
        /// therefore never less than the total.
        /// </summary>
        public decimal GetSubtotal(bool isChildLineItem = false)
        {
            var quantity = Quantity;
            if (isChildLineItem)
                quantity = IsCompositeChild ? CompositeComponentSuggestedQuantity : BundleComponentSuggestedQuantity;

            var subtotal = ProductRegularPrice * quantity;
            if (IsCompositeParent)
            {
                var total = 0.0m;
                foreach (var childLineItem in PackageChildren)
                {
                    var childLineQuantity = childLineItem.IsCompositeChild ? childLineItem.CompositeComponentSuggestedQuantity : childLineItem.BundleComponentSuggestedQuantity;
                    total += (childLineItem.ProductRegularPrice * childLineQuantity);
                }

                subtotal = total;
            }

            var productTotal = GetTotal(isChildLineItem);
            if (subtotal < productTotal)
            {
                subtotal = productTotal;
            }

            return subtotal;
        }

        /// <summary>
        /// Tax on GetSubtotal for the same quantity choice, computed by TaxUtil with this line's
        /// TaxRate.
        /// </summary>
        public decimal GetSubtotalTax(bool isChildLineItem = false)
        {
            var subtotalTax = TaxUtil.GetTax(GetSubtotal(isChildLineItem), TaxRate);
            return subtotalTax;
        }

        /// <summary>
        /// Maps Status to its text through WpOrderStatuses.
        /// </summary>
        public string GetStatusString()
        {
            return WpOrderStatuses.GetStatusString(Status);
        }

        /// <summary>
        /// Uses Quantity alone, never the suggested component quantities: 50 points per unit × 3 =
        /// 150.
        /// </summary>
        public decimal GetTotalRedeemPoints()
        {
            return UnitRedeemPoints * Quantity;
        }

        /// <summary>
        /// Deep copy by Newtonsoft serialize then deserialize, so only members the serializer
        /// writes and reads survive. ProductDisplayName is copied as its getter returns it, so the
        /// IoC settings must be available here and the copy may store HTML-stripped text.
        /// </summary>
        public CartLineItem Clone()
        {
            var clonedObject = JsonConvert.DeserializeObject<CartLineItem>(JsonConvert.SerializeObject(this));
            return clonedObject;
        }

        public decimal StockCountQuantity { get; internal set; }

        public string StockCountSelectedAttributeOption { get; internal set; }

        /// <summary>
        /// Stored figures set from outside; GetTotal and GetSubtotal neither read nor update them.
        /// </summary>
        public decimal Total { get; set; }

        public decimal Subtotal { get; set; }

        public List<RawMaterialCartLineItem> RawMaterials { get; set; }

        /// <summary>
        /// Copies through JSON into the sales return type, then assigns Quantity directly so the
        /// result carries this line's quantity regardless of how the target maps the serialized
        /// value.
        /// </summary>
        public SalesReturnCartLineItem ToSalesReturnCartLineItem()
        {
            var salesReturnCartLineItem = JsonConvert.DeserializeObject<SalesReturnCartLineItem>(JsonConvert.SerializeObject(this));
            salesReturnCartLineItem.Quantity = Quantity;

            return salesReturnCartLineItem;
        }

        public PriceApprovalType PriceApprovalType { get; set; }

        public PriceApprovalStatusModel PriceApprovalStatus { get; set; }
    }
}
