/*
 * Persistent cart document stored in LiteDB and keyed by CartName. It gathers line items, fee,
 * shipping and insurance lines, customer, payment, branch, discount and incoterm data for a
 * document being built. The name constants identify the separate carts the app keeps, and
 * StockInOutCartNames groups the four stock in and out names. Several collections are created
 * lazily so their getters never return null, while members marked JsonIgnore are left out of
 * Newtonsoft JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using LiteDB;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class Cart : ILiteObject
    {
        public const string StockItemAssemblyCartName = nameof(StockItemAssemblyCartName);
        public const string MainCartName = "MainCart";
        public const string OrderPromptCartName = "OrderPrompt";
        public const string MinimumStockHoldingCartName = nameof(MinimumStockHoldingCartName);
        public const string SalesReturnCartName = "SalesReturn";
        public const string StockCountCartName = "StockCount";
        public const string VanSalesReportCartName = "VanSalesReport";
        public const string VanSalesReturnCartName = "VanSalesReturn";
        public const string VanStockInCartName = "VanStockIn";
        public const string VanStockOutCartName = "VanStockOut";
        public const string VanTransferRequestCartName = "VanTransferRequest";
        public const string EditCartName = "_Edit";
        public const string RewardsCartName = "RewardsCart";
        public const string SubmissionCartName = "SubmissionCart";
        public const string StockInCartName = "StockIn";
        public const string StockOutCartName = "StockOut";
        public const string StockRequestCartName = "StockRequest";
        public const string CartNameSeparator = ".";
        public const string DocumentTransferCartName = "DocumentTransfer";
        public const string ConsumerSalesOrderCart = nameof(ConsumerSalesOrderCart);

        IList<CartLineItem> _items;
        IDictionary<string, WpCheckoutAddOn> _checkoutAddOns;
        IDictionary<string, string> _customFields;

        IList<WpCouponLineItem> _couponLineItems;
        /// <summary>
        /// Every new cart gets a fresh random Reference. A serializer that calls this constructor
        /// and then assigns Reference from stored data overwrites the generated value.
        /// </summary>
        public Cart()
        {
            Reference = GetReference();
        }

        /// <summary>
        /// These start as empty lists, unlike the lazily created collections, so if they are set to
        /// null they stay null.
        /// </summary>
        public IList<WpSmFeeMethod> ShippingLines { get; set; } = new List<WpSmFeeMethod>();
        public IList<WpSmFeeMethod> InsuranceLines { get; set; } = new List<WpSmFeeMethod>();
        /// <summary>
        /// CartName is the LiteDB _id with automatic ids disabled, so it must be set before saving,
        /// and two carts with the same name share one key.
        /// </summary>
        [LiteDB.BsonId(autoId: false)]
        public string CartName { get; set; }
        public string Reference { get; set; }
        /// <summary>
        /// New carts default to the processing status slug.
        /// </summary>
        public string StatusSlug { get; set; } = "processing";
        public int? OrderId { get; set; }
        public WpAddress ShippingAddress { get; set; }
        public IList<CartLineItem> Items
        {
            // Lazy getter: the setter accepts null, and the next read replaces it with a new empty
            // list, so callers never see null.
            get => _items ?? (_items = new List<CartLineItem>());
            set => _items = value;
        }
        public IList<WpFeeLine> FeeLines { get; set; } = new List<WpFeeLine>();
        /// <summary>
        /// Same lazy pattern as Items, so reads of CheckoutAddOns and CustomFields never return
        /// null.
        /// </summary>
        public IDictionary<string, WpCheckoutAddOn> CheckoutAddOns
        {
            get => _checkoutAddOns ?? (_checkoutAddOns = new Dictionary<string, WpCheckoutAddOn>());
            set => _checkoutAddOns = value;
        }
        public IDictionary<string, string> CustomFields
        {
            get => _customFields ?? (_customFields = new Dictionary<string, string>());
            set => _customFields = value;
        }

        [JsonIgnore]
        public object LiteDbId { get => CartName; }

        public WpUser Customer { get; set; }

        public string PaymentMethodSlug { get; set; }

        public System.DateTime? PaymentValueDate { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until assigned; the same holds for
        /// MultiPaymentMethods and SelectedOrdersIds.
        /// </summary>
        public IList<Discount> Discounts { get; set; }

        public int? FromBranchId { get; set; }

        public int? ToBranchId { get; set; }

        public WpCloudPdfTemplate PdfTemplate { get; set; }

        public string DocumentType { get; set; }

        public decimal PointsEarned { get; set; }

        public decimal PointsRedeemed { get; set; }

        /// <summary>
        /// For convenience only, can be removed. This serves to only store the dynamically changed document agent code,
        /// that is original, so that we can revert it back when doing operations like Quick Change Agent.
        /// </summary>
        public string OriginalDocumentAgentCode { get; set; }

        /// <summary>
        /// For convenience only, can be removed. This serves to only store the dynamically changed document agent name,
        /// that is original, so that we can revert it back when doing operations like Quick Change Agent.
        /// </summary>
        public string OriginalDocumentAgentName { get; set; }

        public LiteIndex[] GetIndexes()
        {
            // Returns null, so this type supplies no index definitions of its own.
            return null;
        }

        public System.DateTime? PreferredDeliveryDate { get; set; }

        public bool? IsFreeShippingRequirementHit { get; set; }

        public bool? IsFlatRateRequirementHit { get; set; }

        /// <summary>
        /// Not written by Newtonsoft, so a cart that goes through a JSON round trip comes back with
        /// the enum's default value.
        /// </summary>
        [JsonIgnore]
        public ShippingMethodOption ShippingMethodType { get; set; }

        public Pickup PickupDetails { get; set; }

        public LocationType DestinationLocationType { get; set; }

        /// <summary>
        /// Lazy like Items: a null assignment is replaced by an empty list on the next read.
        /// </summary>
        public IList<WpCouponLineItem> CouponLineItems
        {
            get => _couponLineItems ?? (_couponLineItems = new List<WpCouponLineItem>());
            set => _couponLineItems = value;
        }

        /// <summary>
        /// Each overridden fee value is paired with an Is...Overwritten flag below. All four are
        /// excluded from JSON, so a Newtonsoft round trip drops the override and falls back to zero
        /// and false.
        /// </summary>
        [JsonIgnore]
        public decimal OverwrittenShippingFee { get; set; }

        [JsonIgnore]
        public bool IsShippingFeeOverwritten { get; set; }

        [JsonIgnore]
        public decimal OverwrittenInsuranceFee { get; set; }

        [JsonIgnore]
        public bool IsInsuranceFeeOverwritten { get; set; }

        [JsonIgnore]
        public bool IsFromLocationChangedOnce { get; set; }

        public static string GetReference()
        {
            // Draws 10 characters from the 62 digits and upper- and lower-case letters, giving
            // 62^10 possible references; uniqueness is not checked here.
            return StringUtil.GenerateRandomString(10, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz");
        }

        public IEnumerable<int> SelectedOrdersIds { get; set; }

        /// <summary>
        /// Static array shared by all carts; only the array reference is readonly, so its elements
        /// can still be reassigned.
        /// </summary>
        public static readonly string[] StockInOutCartNames = 
        {
            StockInCartName, 
            VanStockInCartName, 
            StockOutCartName, 
            VanStockOutCartName,
        };

        public IList<DocumentItem> MultiPaymentMethods { get; set; }

        /// <summary>
        /// The incoterm text fields are also excluded from JSON, unlike the incoterm selections
        /// kept on each line item.
        /// </summary>
        [JsonIgnore]
        public string IncotermType { get; set; }

        [JsonIgnore]
        public string IncotermFrom { get; set; }

        [JsonIgnore]
        public string IncotermTo { get; set; }
    }
}
