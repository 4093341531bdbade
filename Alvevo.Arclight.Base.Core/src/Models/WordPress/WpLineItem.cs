/*
 * Models one order line item as exchanged with the WordPress backend through Newtonsoft JSON,
 * alongside JsonIgnore fields that exist only in the app. Free-form attributes travel in the Meta
 * key/value list. Most getters reduce to GetMetaValueBasedOnKey, either with a raw key constant or
 * with a key lowercased by WpLineItemMeta.GetMetaKeyFromLabel. Composite and bundle links are held
 * twice, as server ids and as temporary ids, with -1 meaning "no parent", and the parent/child
 * flags check both sets. Received and shipped totals are summed from the partial order details on
 * each read.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Models.Attributes;
using Humanizer;
using LiteDB;
using MvvmCross;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpLineItem: IRedeemPointItem
    {
        /// <summary>
        /// Sentinel for "no parent", shared by composite and bundle links and by both the server
        /// and temporary ids; the IsChild checks compare against it.
        /// </summary>
        public const int DefaultCompositeParentId = -1;
        /// <summary>
        /// Meta keys matched exactly against WpLineItemMeta.Key. Name, sku, uom, pa_uom, batch_id
        /// and from_branch are looked up as written, while remark, status, return_reason, to_branch
        /// and serial_numbers first pass through GetMetaKeyFromLabel, which lowercases them.
        /// </summary>
        public const string MetaName = "name";
        public const string MetaUomConversionRate = "uom_conversion_rate";
        public const string MetaSku = "sku";
        public const string MetaUom = "uom";
        public const string MetaPaUom = "pa_uom";
        public const string MetaVariations = "variations";
        public const string MetaRemark = "remark";
        public const string MetaStatus = "status";
        public const string MetaBatchNumber = "batch_id";
        public const string MetaCountQuantity = "count_quantity";
        public const string MetaCountUom = "count_uom";
        public const string MetaCatchWeightQuantity = "catch_weight_quantity";
        public const string MetaCatchWeightUom = "catch_weight_uom";
        public const string MetaSerialNumber = "serial_numbers";
        /// <summary>
        /// Default separator for GetSkuSuffix; GetNormalizedSku has no default, so callers pass it.
        /// </summary>
        public const string SkuSeparator = "-";
        public const string MetaReturnReason = "return_reason";
        public const string MetaToLocation = "to_branch";
        public const string MetaFromLocation = "from_branch";

        [JsonProperty("meta")]
        public IList<WpLineItemMeta> Meta { get; set; }
        [JsonProperty("id")]
        public int? LineItemId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("sequence")]
        public int Sequence { get; set; }
        
        
        /// <summary>
        /// Resolves ISettingsService from the MvvmCross container on every read, so the container
        /// must be set up before this is bound. Name is returned as is unless the catalog setting
        /// asks for HTML to be stripped and decoded; a null Name stays null either way.
        /// </summary>
        [JsonIgnore]
        public string ProductDisplayName
        {
            get
            {
                var settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
                if (!settingsService.CloudSettings.SettingsCatalog.RemoveHtmlFromProductName)
                {
                    return Name;
                }

                return Name?.RemoveHtmlAndDecode();
            }
        }
        
        [JsonProperty("sku")]
        public string Sku { get; set; }
        [JsonIgnore]
        public List<WpLineItem> RawMaterials { get; set; }
        [JsonProperty("subtotal")]
        public decimal Subtotal { get; set; }
        [JsonProperty("subtotal_tax")]
        public decimal SubtotalTax { get; set; }
        [JsonProperty("shipping_address")]
        public WpAddress ShippingAddress { get; set; }
        [JsonProperty("total")]
        public decimal Total { get; set; }
        [JsonProperty("total_tax")]
        public decimal TotalTax { get; set; }
        [JsonProperty("total_points")]
        public decimal? TotalPoints { get; set; }
        /// <summary>
        /// A missing total_points value counts as zero.
        /// </summary>
        public decimal GetTotalPoints()
        {
            return TotalPoints.GetValueOrDefault();
        }
        [JsonProperty("product_id")]
        public int? ProductId { get; set; }
        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }
        [JsonProperty("price")] 
        public decimal UnitPrice { get; set; }
        [JsonProperty("_price_is_overwritten")]
        public bool UnitPriceIsOverwritten { get; set; }
        [JsonProperty("discounts")]
        public IList<WpDiscount> Discounts { get; set; }
        [JsonProperty("composite_children")]
        public int[] CompositeChildrenLineItemIds { get; set; }
        
        /// <summary>
        /// Maps a null CompositeParent to -1, so that code comparing against
        /// DefaultCompositeParentId sees "no parent" whether the JSON omitted the field or sent
        /// null.
        /// </summary>
        [JsonIgnore]
        public int CompositeParentLineItemId
        {
            get
            {
                if (CompositeParent.HasValue)
                {
                    return CompositeParent.Value;
                }
                return DefaultCompositeParentId;
            }
        }
        /// <summary>
        /// Starts at -1, but an explicit JSON null sets it to null, which is why readers go through
        /// CompositeParentLineItemId.
        /// </summary>
        [JsonProperty("composite_parent")]
        public int? CompositeParent { get; set; } = DefaultCompositeParentId;
        [JsonProperty("temporary_composite_parent")]
        public int TemporaryCompositeParentLineItemId { get; set; } = DefaultCompositeParentId;
        [JsonProperty("temporary_composite_children")]
        public int[] TemporaryCompositeChildrenLineItemIds { get; set; }
        [JsonProperty("temporary_id")]
        public int TemporaryId { get; set; }
        [JsonProperty("bundled_items")]
        public int[] BundleChildrenLineItemIds { get; set; }
        [JsonProperty("temporary_bundled_items")]
        public int[] TemporaryBundleChildrenLineItemIds { get; set; }
        [JsonProperty("bundled_by")]
        public int BundleParentLineItemId { get; set; } = DefaultCompositeParentId;
        [JsonProperty("temporary_bundled_by")]
        public int TemporaryBundleParentLineItemId { get; set; } = DefaultCompositeParentId;

        /// <summary>
        /// Derived only, so it is excluded from both JSON and LiteDB. It is zero when there are no
        /// details; otherwise it sums ReceivedQuantity over them, e.g. 2 and 3 give 5.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public decimal TotalReceivedQuantity
        {
            get
            {
                if (!HasPartialOrderDetails)
                {
                    return decimal.Zero;
                }
                
                return PartialOrderDetails.Sum(detail => detail.ReceivedQuantity);
            }
        }
        [BsonIgnore]
        [JsonIgnore]
        public decimal TotalShippedQuantity
        {
            get
            {
                if (!HasPartialOrderDetails)
                {
                    return decimal.Zero;
                }
        
                return PartialOrderDetails.Sum(detail => detail.ShippedQuantity);
            }
        }
        
        /// <summary>
        /// Reads the property once into a local, then treats both null and empty as "no details".
        /// </summary>
        [JsonIgnore]
        public bool HasPartialOrderDetails
        {
            get
            {
                var partialOrderDetails = PartialOrderDetails;
                return partialOrderDetails != null && partialOrderDetails.Any();
            }
        }

        /// <summary>
        /// Starts as an empty list, but deserialising a null can replace it, so the readers above
        /// check for null.
        /// </summary>
        [JsonProperty("partial_order_details")]
        public IList<WpPartialOrderDetail> PartialOrderDetails { get; set; } = new List<WpPartialOrderDetail>();

        [JsonProperty("untransferred_quantity")]
        public decimal? NullableUntransferredQuantity { get; set; }
        
        /// <summary>
        /// Falls back to the full Quantity when the server sent no untransferred value. For
        /// example, Quantity 5 with the field absent gives 5, and with the field set to 2 gives 2.
        /// </summary>
        [JsonIgnore]
        public decimal UntransferredQuantity
        {
            get
            {
                if (NullableUntransferredQuantity == null)
                {
                    return Quantity;
                }
                
                return NullableUntransferredQuantity.GetValueOrDefault();
            }
        }

        [JsonProperty("transferred_from")]
        public WcTransferredFrom TransferredFrom { get; set; }


        [JsonProperty("tax_class")]
        public string TaxClass { get; set; }
        [JsonProperty("tax_rate")]
        public decimal TaxRate { get; set; }

        [JsonProperty("weight")]
        public decimal Weight { get; set; }
        [JsonProperty("volume")]
        public decimal Volume { get; set; }
        
        [JsonProperty("incoterm_type")]
        public string IncotermType { get; set; }
        
        [JsonProperty("incoterm_from")]
        public string IncotermFrom { get; set; }
        
        [JsonProperty("incoterm_to")]
        public string IncotermTo { get; set; }
        
        /// <summary>
        /// Copies the one incoterm field that matches the mode into a new view model's Name. A mode
        /// outside Type, From and To leaves Name unset.
        /// </summary>
        public IncotermSelectionItemViewModel GetLineItemIncoterm(IncotermMode incotermMode)
        {
            var incotermSelectionItemViewModel = new IncotermSelectionItemViewModel();
            incotermSelectionItemViewModel.IncotermMode = incotermMode;

            switch (incotermMode)
            {
                case IncotermMode.Type:
                    incotermSelectionItemViewModel.Name = IncotermType;
                    break;
                case IncotermMode.From:
                    incotermSelectionItemViewModel.Name = IncotermFrom;
                    break;
                case IncotermMode.To:
                    incotermSelectionItemViewModel.Name = IncotermTo;
                    break;
            }
            
            return incotermSelectionItemViewModel;
        }
        
        [JsonIgnore]
        public decimal UnitRedeemPoints { get; set; }

        /// <summary>
        /// True when either the server or the temporary children array is non-null and non-empty.
        /// </summary>
        [JsonIgnore]
        public bool IsCompositeParent => CompositeChildrenLineItemIds != null && CompositeChildrenLineItemIds.Length > 0 ||
                                         TemporaryCompositeChildrenLineItemIds != null && TemporaryCompositeChildrenLineItemIds.Length > 0;
        
        /// <summary>
        /// Goes through CompositeParentLineItemId, so a null server parent counts as no parent.
        /// </summary>
        [JsonIgnore]
        public bool IsCompositeChild => CompositeParentLineItemId != DefaultCompositeParentId ||
                                        TemporaryCompositeParentLineItemId != DefaultCompositeParentId;
        
        /// <summary>
        /// Both temporary parents default to -1, so Max picks whichever one is set. For example,
        /// bundle -1 and composite 7 give 7. When neither is set the result stays -1.
        /// </summary>
        [JsonIgnore]
        public int TemporaryParentLineItemId => new[] { TemporaryBundleParentLineItemId, TemporaryCompositeParentLineItemId }.Max();

        /// <summary>
        /// Same rule as IsCompositeParent, applied to the bundle arrays.
        /// </summary>
        [JsonIgnore]
        public bool IsBundleParent => BundleChildrenLineItemIds != null && BundleChildrenLineItemIds.Length > 0 ||
                                      TemporaryBundleChildrenLineItemIds != null && TemporaryBundleChildrenLineItemIds.Length > 0;
        
        /// <summary>
        /// Same -1 sentinel as the composite checks; it is true if either the server or the
        /// temporary bundle parent is set.
        /// </summary>
        [JsonIgnore]
        public bool IsBundleChild => BundleParentLineItemId != DefaultCompositeParentId ||
                                     TemporaryBundleParentLineItemId != DefaultCompositeParentId;

        [JsonIgnore]
        public bool IsParent => IsBundleParent || IsCompositeParent;
        [JsonIgnore]
        public bool IsChild => IsBundleChild || IsCompositeChild;
        
        [JsonIgnore]
        [LocalAnnotation]
        public WpProduct Product { get; set; }
        
        [JsonIgnore]
        public string ProductAttributeOptionName { get; set; }

        public DateTime LastPurchasedDate { get; set; }
        
        [JsonIgnore]
        [LocalAnnotation]
        public string ParentOrderStatus { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public int ParentOrderFromBranch { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public int ParentOrderToBranch { get; set; }
        
        [JsonIgnore]
        [LocalAnnotation]
        public int DocumentBindingLineItemIndex { get; set; }
        
        [JsonIgnore]
        [LocalAnnotation]
        public bool IsBypassingDocumentBinding { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public decimal ProductUnitPrice { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public decimal ProductRegularPrice { get; set; }
        
        [JsonIgnore]
        [LocalAnnotation]
        public decimal UneditedQuantity { get; set; }
        
        [JsonIgnore]
        public bool IsProductNotVisible { get; set; }
        
        [JsonIgnore]
        [LocalAnnotation]
        public decimal? CompositeComponentFixedPrice { get; set; }
        [JsonIgnore]
        [LocalAnnotation]
        public bool IsCompositeComponentFixedPriceProvided { get; set; }

        [JsonIgnore]
        public PriceApprovalType PriceApprovalType { get; set; }
        
        [JsonProperty("price_approval_status")]
        public PriceApprovalStatusModel PriceApprovalStatus { get; set; }

        /// <summary>
        /// A quantity of zero or below is treated as 1, which avoids dividing by zero. For example,
        /// 30 points over quantity 3 give 10, and over quantity 0 give 30.
        /// </summary>
        public decimal GetPointsPerUnit()
        {
            var quantity = Quantity  <= 0 ? 1 : Quantity;
            return GetTotalPoints()  / quantity;
        }
        
        
        /// <summary>
        /// Drops the last separator and everything after it. With "-", "ABC-RED" becomes "ABC" and
        /// "A-B-C" becomes "A-B"; a SKU without the separator is returned unchanged, and a null or
        /// empty SKU gives an empty string.
        /// </summary>
        public static string GetNormalizedSku(string sku, string separator)
        {
            sku = sku ?? "";
            if (string.IsNullOrEmpty(sku))
            {
                return string.Empty;
            }

            var index = sku.LastIndexOf(separator);
            if (index != -1)
            {
                return sku.Remove(index);
            }

            return sku;
        }
        
        /// <summary>
        /// Turns ProductAttributeOptionName into a "pa_"-prefixed lowercase key, then reads that
        /// meta value.
        /// </summary>
        public string GetSelectedProductAttribute()
        {
            var key = WpLineItemMeta.GetMetaKeyFromLabel(ProductAttributeOptionName, isProductAttribute: true);
            return GetMetaValueBasedOnKey(key);
        }
        
        public string GetNormalizedSku(string separator)
        {
            return GetNormalizedSku(Sku, separator); 
        }
        
        /// <summary>
        /// Counterpart of GetNormalizedSku that returns the text after the last separator, e.g.
        /// "ABC-RED" gives "RED". It returns null for a null SKU and an empty string when the
        /// separator is absent.
        /// </summary>
        public string GetSkuSuffix(string separator = SkuSeparator)
        {
            if (Sku == null)
            {
                return null;
            }

            var index = Sku.LastIndexOf(separator);
            if (index != -1)
            {
                return Sku.Substring(index + 1);
            }

            return string.Empty;
        }
        
        public string GetGenericProductName()
        {
            return GetMetaValueBasedOnKey(MetaName);
        }
        public string GetGenericProductSku()
        {
            return GetMetaValueBasedOnKey(MetaSku);
        }
        public string GetGenericProductUom()
        {
            return GetMetaValueBasedOnKey(MetaUom);
        }

        public string GetGenericProductAttributeUom()
        {
            return GetMetaValueBasedOnKey(MetaPaUom);
        }

        /// <summary>
        /// Prefers the uom meta; when that is null or empty it falls back to the pa_uom attribute.
        /// </summary>
        public string GetUom()
        {
            var uom = GetGenericProductUom();
            if (!string.IsNullOrEmpty(uom))
            {
                return uom;
            }
            
            return GetGenericProductAttributeUom(); 
        }

        public string GetLineItemRemark()
        {
            return GetMetaValueBasedOnKey(WpLineItemMeta.GetMetaKeyFromLabel(MetaRemark, false));
        }

        public string GetLineItemReturnReason()
        {
            return GetMetaValueBasedOnKey(WpLineItemMeta.GetMetaKeyFromLabel(MetaReturnReason, false));
        }
        
        public string GetLineItemToLocation()
        {
            return GetMetaValueBasedOnKey(WpLineItemMeta.GetMetaKeyFromLabel(MetaToLocation, false));
        }

        /// <summary>
        /// Serial numbers are stored as one comma-joined value, as the multi-value WpLineItemMeta
        /// constructor builds it, and are split back on the same comma here.
        /// </summary>
        public IList<string> GetSerialNumbers()
        {
            return GetMetaValueBasedOnKey(WpLineItemMeta.GetMetaKeyFromLabel(MetaSerialNumber, false)).SafeSplit(",");
        }

        /// <summary>
        /// A non-null price-approval status string takes precedence over the status meta; the
        /// chosen string is then converted to a LineItemStatus by DehumanizeStatus.
        /// </summary>
        public LineItemStatus GetLineItemStatus()
        {
            return LineItemStatusUtils.DehumanizeStatus(GetPriceApprovalLineItemStatusString() ?? GetMetaValueBasedOnKey(WpLineItemMeta.GetMetaKeyFromLabel(MetaStatus, false)));
        }

        public string GetBatchNumber()
        {
            return GetMetaValueBasedOnKey(MetaBatchNumber);
        }

        public string GetStatusString()
        {
            return WpOrderStatuses.GetStatusString(GetLineItemStatus());
        }
        
        /// <summary>
        /// Returns the whole meta entry rather than its value. When keys repeat, the first entry in
        /// list order wins, and a null Meta list gives null.
        /// </summary>
        public WpLineItemMeta GetLineItemMetaBasedOnKey(string key)
        {
            return Meta?.FirstOrDefault(m => m.Key == key);
        }

        /// <summary>
        /// Key comparison is exact and case-sensitive. The first matching entry wins, and a null
        /// Meta list gives null.
        /// </summary>
        public string GetMetaValueBasedOnKey(string key)
        {
            return Meta?.FirstOrDefault(m => m.Key == key)?.Value;
        }

        /// <summary>
        /// Matches on the display label instead of the key; the same first-match and null rules
        /// apply.
        /// </summary>
        public string GetMetaValueBasedOnLabel(string label)
        {
            return Meta?.FirstOrDefault(m => m.Label == label)?.Value;
        }
        
        /// <summary>
        /// Returns the key, not the value, of the first meta entry whose key starts with "pa_".
        /// </summary>
        public string GetFirstAttributeOptionNameFromMeta()
        {
            return Meta?.FirstOrDefault(k => k.Key.StartsWith(WpLineItemMeta.ProductAttributePrefix))?.Key;
        }

        /// <summary>
        /// Uses the option taken from the SKU through GetDisplaySkuSuffix when it is non-empty.
        /// Otherwise it returns the value of the first "pa_" meta entry.
        /// </summary>
        public string GetSelectedOption()
        {
            var optionFromSuffix = this.GetDisplaySkuSuffix();

            if (string.IsNullOrEmpty(optionFromSuffix))
            {
                var attributeMetaName = GetFirstAttributeOptionNameFromMeta();
                return GetMetaValueBasedOnKey(attributeMetaName);
            }
            
            return optionFromSuffix;
        }
        
        /// <summary>
        /// Tries the transfer's document number first, then its order id when that id is positive.
        /// It returns an empty string when there is no transfer or neither value is usable.
        /// </summary>
        public string GetTransferredFromOrderId()
        {
            var transferredFrom = TransferredFrom;
            if (transferredFrom == null)
            {
                return string.Empty;
            }

            var documentNumber = transferredFrom.DocumentNumber;
            if (!string.IsNullOrEmpty(documentNumber))
            {
                return documentNumber;
            }

            var orderId = transferredFrom.OrderId;
            if (orderId <= 0)
            {
                return string.Empty;
            }
            
            return orderId.ToString();
        }

        internal string GetFromLocation()
        {
            return GetMetaValueBasedOnKey(MetaFromLocation);
        }
        
        /// <summary>
        /// Treats a null detail list as empty, so the result is null when no detail is flagged
        /// IsNew; when several are flagged, the first one is returned.
        /// </summary>
        internal WpPartialOrderDetail GetNewPartialOrderDetail()
        {
            return (PartialOrderDetails ?? new List<WpPartialOrderDetail>())
                .FirstOrDefault(i => i.IsNew);
        }

        public string GetPriceApprovalLineItemStatusString()
        {
            return WpOrderStatuses.GetPriceApprovalLineItemStatusString(PriceApprovalStatus);
        }
    }
}
