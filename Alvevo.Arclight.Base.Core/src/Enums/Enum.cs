/*
 * Shared vocabulary for the app: enums for states, modes and kinds, and static classes of string
 * constants for sort keys, event keys, storage keys, labels and capability codes. None of it holds
 * logic or state. The types above the namespace block, and LegacyCapability after it, sit in the
 * global namespace; the rest are in Alvevo.Arclight.Base.Core.Enums. Enum members without explicit
 * values number from 0 in declaration order, so inserting or reordering members changes the number
 * behind a name. String constants are compile-time values copied into every assembly that uses
 * them, so changing one takes effect only after those assemblies are rebuilt.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using Xamarin.Forms;

/// <summary>
/// Explicit values 1 to 3 leave 0 unnamed, so default(DocumentObjectType) is not a member. The
/// numbers do not line up with DocumentTypeEnum: Order is 1 here but 4 there, and StockCount is 2
/// here but 5 there, while only Redemption is 3 in both, so convert between the two by name, not by
/// cast.
/// </summary>
public enum DocumentObjectType 
{
    Order = 1
    , StockCount = 2
    , Redemption =3
}

/// <summary>
/// Members number from 0 in order, so the default value is CustomerDetails (0), while None is 24.
/// Inserting a member above another shifts that member's number and changes the meaning of any
/// stored or cast value.
/// </summary>
public enum PopupType 
{ 
    CustomerDetails,
    Filters,
    PriceHistory,
    WholesaleProductDetails,
    ChooseUploadFrom,
    Discount,
    VolumePricingTiersDetails,
    ErrorDetails,
    HtmlContent,
    ProductCentricView,
    BulkEdit,
    UomConversionRate,
    StockCountSelectedItemDetails,
    StockCountSelectedWholesaleItemDetails,
    Coupons,
    StampPrograms,
    SalesReturnMainView,
    SalesReturnInvoiceDocumentSelectionView,
    TripSummaryDocumentSelection,
    TripSummaryDocumentPrintout,
    CartItemMainView,
    DeliveryAddress,
    LocationsView,
    BatchView,
    None,
    Overview,
    Attachments,
    StockItemAssemblyDetails,
    WarrantyProductDetails,
    ProductLicense,
    ProductDetails,
    BulkStatusChangeDetails,
    IncotermSelection,
    ProductSpecifications,
    ESignature,
}

/// <summary>
/// Each member carries its symbol in a DescriptionAttribute, which has to be read through
/// reflection; ToString returns the member name, so MoreThan gives "MoreThan", not "&gt;". Values
/// start at 1, so 0 is unnamed.
/// </summary>
public enum Operators {

    [Description("=")]
    Equals = 1,

    [Description(">")]
    MoreThan = 2,

    [Description("<")]
    LessThan = 3
}

/// <summary>
/// ViewMode is 0, so an unset field of this type reads as ViewMode.
/// </summary>
public enum UserDetailsMode 
{
    ViewMode, 
    EditMode,
    CreateMode,
    AddNewShippingAddressMode,
    CreateSubUser,
    UpdateSubUser,
}

namespace Alvevo.Arclight.Base.Core.Enums
{
	/// <summary>
	/// NotRequired is 0 and the default; the rest run PendingApproval 1, PartiallyApproved 2,
	/// PartiallyRejected 3, Approved 4 and Rejected 5.
	/// </summary>
	public enum PriceApprovalStatus
	{
		NotRequired,
		PendingApproval,
		PartiallyApproved,
		PartiallyRejected,
		Approved,
		Rejected
	}
    
    /// <summary>
    /// None is 0, so an unset value means no approval type rather than MinimumPriceApproval (1).
    /// </summary>
    public enum PriceApprovalType
    {
        None,
        MinimumPriceApproval,
    }

    /// <summary>
    /// None is 0 and the default; Loading is 1 and Empty is 2.
    /// </summary>
    public enum ViewState
    {
        None,
        Loading,
        Empty
    }

    public enum CouponDiscountType
    {
        FixedCart,
        PercentCart,
        PercentProduct,
        PercentProductRegularPrice
    }

    public enum CouponRestriction
    {
        ProductInclusion,
        ProductExclusion,
        CategoryInclusion,
        CategoryExclusion,
        MinimumAmount
    }

    /// <summary>
    /// Delivery is 0, so an unset value reads as Delivery, not SelfPickUp.
    /// </summary>
    public enum ShippingMethodOption
    {
        Delivery,
        SelfPickUp
    }

    public enum PartialEditOrderMode
    {
        Default,
        Epod,
        StockOperations
    }

    /// <summary>
    /// Name is 0 and the default; Category is 5.
    /// </summary>
    public enum SearchFilterOption 
    {
        Name,
        Sku,
        Barcode,
        Description,
        SerialNumber,
        Category
    }

    /// <summary>
    /// Two sets of sort keys. The first holds display text with spaces, colons and capitals; the
    /// second holds lower snake_case ids. The same option has a different string in each set: Sku
    /// is "SKU" while CartProductSku is "product_sku". Default "Default" and CartDefault "default",
    /// or Name and WpName, differ only by case, so they match only when compared ignoring case.
    /// </summary>
    static public class SortingMethod
    {
        //determine the sorting option that UI has provided
        public const string Default = "Default";
        public const string Name = "Name";
        public const string Sku = "SKU";
        public const string PriceAscending = "Price: Low To High";
        public const string PriceDescending = "Price: High To Low";
        public const string CompanyName = "Company Name";
        public const string FirstName = "First Name";
        public const string DebtorCode = "Debtor Code";
        public const string StockStatus = "Stock Status";
        public const string ShelfAscending = "Shelf: Ascending";
        public const string ShelfDescending = "Shelf: Descending";
        
        //This sorting id is used for communication with the cloud platform
        public const string WpName = "name";
        public const string WpPriceAscending = "price_ascending";
        public const string WpPriceDescending = "price_descending";
        public const string WpStock = "stock";
        public const string WpCustom = "custom";
        public const string CartProductName = "product_name";
        public const string CartProductSku = "product_sku";
        public const string CartLastItemAdded = "last_item_added";
        public const string CartDefault = "default";
    }

    /// <summary>
    /// Lower snake_case keys; CallRate is "call_rate", not its member name.
    /// </summary>
    static public class InsightsMode 
    {
        public const string Sales        = "sales"
                    ,      Collection     = "collection"
                    ,      CallRate       = "call_rate";
    }

    /// <summary>
    /// DoNothing's value is "nothing", not its name, so match on the value. "warn" and "block" are
    /// the same strings as in ProductLicenseMechanism.
    /// </summary>
    static public class CreditLimitExceededAction
    {
        public const string Block =   "block"
                    ,       DoNothing =  "nothing"
                    ,       Warn  =      "warn";
    }

    /// <summary>
    /// Allowed is 0, so an unset value reads as Allowed. The three Denied members are 1 to 3.
    /// </summary>
    public enum PermissionToLoginStatus 
    {
        Allowed,
        DeniedDueToWrongRole,
        DeniedDueToInternet,
        DeniedDueToConcurrentLogin,
    }

    /// <summary>
    /// "en-US" is a standard culture name that CultureInfo.GetCultureInfo accepts.
    /// </summary>
    static public class CultureName
    {
        public const string AmericanEnglish = "en-US";

    }

    /// <summary>
    /// Customer is 0 and the default; SpecificProductTradeAgreementItem is 5.
    /// </summary>
    public enum TradeAgreementValidationType
    {
        Customer,
        CurrentUser,
        Product,
        PriceConditionMode,
        Incoterm,
        SpecificProductTradeAgreementItem,
    }

    /// <summary>
    /// Quantity is 0, so an unset mode reads as Quantity.
    /// </summary>
    public enum TradeAgreementPricingConditionMode
    {
        Quantity,
        Subtotal,
        Volume,
        Weight
    }

    public enum PopupTemplate
    {
        SyncData,
        General,
        Alert,
        ProductDownload,
    }

    public enum MapMarkerTemplate 
    { 
        CurrentLocation,
        AddressLocation,
    }

	public enum CustomerStatus 
	{
		Pending,
		Approved,
		Rejected
	}

    /// <summary>
    /// Eight members on one line, numbered from Default 0 through High 7.
    /// </summary>
    public enum CartProgressStatus { Default, Pending, InProgress, Completed, Success, Unsuccess, Warning, High }

    /// <summary>
    /// Successful is 0, so default(TransactionStatus), and any field of this type that is never
    /// set, reads as Successful.
    /// </summary>
    public enum TransactionStatus 
    {
        Successful,
        FailedDueToInternet,
        FailedDueToInsufficientPaymentAmount,
        Failed,
        Cancelled
    }

    public enum ButtonStatusType 
    {
        Idle,
        Enabled,
        Disabled,
    }

    /// <summary>
    /// Values run from TransferNote 0 to Task 6; see DocumentObjectType for how the two sets of
    /// numbers differ.
    /// </summary>
    public enum DocumentTypeEnum 
    {
        TransferNote,
        PurchaseOrder,
        Return,
        Redemption,
        Order,
        StockCount,
        Task,
    }

    /// <summary>
    /// Waiting is 0 and the default; Error is 5.
    /// </summary>
    public enum DownloadTaskStatus 
    {
        Waiting,
        Downloading,
        Updating,
        Completed,
        NoInternet,
        Error
    }

    /// <summary>
    /// Eleven members on one line, numbered from Settings 0 through PaymentDocumentNumbers 10.
    /// </summary>
    public enum DownloadTaskType { Settings, Category, CategoryImage, Product, ProductImage, ProductVisibility, ProductTradeAgreements, User, PriceBook, Branch, PaymentDocumentNumbers }

    /// <summary>
    /// InStock is 0, so an unset status reads as InStock.
    /// </summary>
    public enum StockStatus 
    {
        InStock,
        OutOfStock,
        BackOrdersAllowed
    }
    
    /// <summary>
    /// SelectedUserInfo is 0 and the default; CreditApproval is 4.
    /// </summary>
    public enum OrderViewModelBottomPopup
    {
        SelectedUserInfo,
        DocumentTransfer,
        EarlyPaymentDiscount,
        PostDocumentOptions,
        CreditApproval
    }

    /// <summary>
    /// Nine members, numbered from Pricing 0 through MinimumPrice 8.
    /// </summary>
    public enum TradeAgreementDataType 
    { 
        Pricing, 
        Document, 
        MinimumStockHolding, 
        MustSell,
        PurchaseLimit,
        Visibility,
        TeamVisibility,
        MixedGroup,
        MinimumPrice
    }

    /// <summary>
    /// Fourteen members, numbered from DefaultView 0 through CountOrder 13; the three SalesReturn
    /// members are 9 to 11.
    /// </summary>
    public enum Mode
    {
        DefaultView,
        Select,
        Confirmation,
        Create,
        Update,
        Edit,
        PaymentView,
        GeneratePaymentLink,
        RewardHistoryView,
        SalesReturn,
        SalesReturnNoneWithPrice,
        SalesReturnDocumentBinding,
        Inventory,
        CountOrder
    }

    /// <summary>
    /// Rep is 0, so an unset value reads as Rep rather than Unknown, which is 6.
    /// </summary>
    public enum AppType 
    { 
        Rep,
        Direct,
        Inventory,
        Drive,
        DirectWhiteLabel,
        DirectB2C,
        Unknown
    }

    /// <summary>
    /// Failed 0, Poor 1, Average 2, Good 3: numbers follow declaration order, so comparing values
    /// with &lt; or &gt; ranks them in that same order.
    /// </summary>
    public enum ConnectionBandwidth 
    {
        Failed,
        Poor,
        Average,
        Good
    }

    /// <summary>
    /// ListView is 0 and the default.
    /// </summary>
    public enum CatalogDisplayMode 
    {
        ListView,
        GalleryView
    }

    /// <summary>
    /// SalesCatalog is 0 and the default; StockOutCatalog is 6.
    /// </summary>
    public enum CatalogMode 
    {
        SalesCatalog,
        Selection,
        RewardsCatalog,
        SelectRawMaterial,
        SelectFinishGood,
        StockInCatalog,
        StockOutCatalog
    }

    /// <summary>
    /// StockIn is 0 and the default; StockItemAssembly is 6.
    /// </summary>
    public enum InventoryMode 
    { 
        StockIn,
        StockOut,
        TransferRequest,
        VanStockIn,
        VanStockOut,
        DeliveryStockOut,
        StockItemAssembly
    }
    
    /// <summary>
    /// Members number 0 to 14 in order. The last line packs three of them, giving Queue 12,
    /// OutOfPurchaseLimit 13 and PurchaseLimitApprovalRejected 14.
    /// </summary>
    public enum LineItemStatus
	{
		Default,
		PendingApproval,
		RequestApproved,
		RequestRejected,
		Respond,
		AddToCartCancelled,
		InvalidMinimumPrice,
		AllowInputPriceBelowMinimum,
		RawMaterial,
		FinishGood,
		MinimumPriceApproved,
		MinimumPriceRejected,
		Queue, OutOfPurchaseLimit, PurchaseLimitApprovalRejected
	}

    public enum LocationOperations 
    { 
        ToLocation, 
        FromLocation, 
        Documents 
    }

    /// <summary>
    /// Values are explicit and listed out of numeric order: Customer is 1 and Branch is 2
    /// regardless of where they sit, and 0 is unnamed. Reordering these lines changes nothing, but
    /// changing a number changes what a stored or cast value means.
    /// </summary>
    public enum LocationType 
    {
        Branch = 2, 
        Customer = 1, 
        Supplier = 3,
        Invalid = 4,
        NoWhere = 5
    }

    /// <summary>
    /// Unpacked is 0, so an unset value reads as Unpacked.
    /// </summary>
    public enum PackStatus 
    {
        Unpacked,
        FullyPacked
    }

    public enum ProductPriceHistoryType
    {
        Variable,
        Composite,
        CompositeComponent,
        Edit,
        Coupon
    }
    
    /// <summary>
    /// Untransferred is 0 and the default; FullyTransferred is 2.
    /// </summary>
    public enum TransferStatus 
    {
        Untransferred,
        PartiallyTransferred,
        FullyTransferred
    }
    
    public enum TradeAgreementVolumePricingType 
    { 
        SimilarSku, 
        MixedSku 
    }
    
    public enum TradeAgreementPrecedenceLevelComparisonType 
    { 
        HigherPriority, 
        LowerPriority, 
        SimilarPriority 
    }

    /// <summary>
    /// The Description text carries the wording for each member; for example, Prompt carries
    /// "Prompt Payment". The member names and values (0 to 2) are separate from that text.
    /// </summary>
    public enum PaymentMode
    {
        [Description("Prompt Payment")]
        Prompt,

        [Description("Delayed Payment")]
        Delayed,
        
        [Description("Mango Credit")]
        MangoCredit
    }

    /// <summary>
    /// Invoice is 0, so an unset value reads as Invoice; NotRelated is 4.
    /// </summary>
    public enum PaymentRelatedDocumentType 
    {
        Invoice,
        CreditNote,
        Payment,
        SalesOrder,
        NotRelated
    }
    
    public enum FeeLinesType
    {
        Shipping,
        Insurance,
        Cart
    }

    /// <summary>
    /// NothingUpdated is 0 and the default; FailedDueToInternetIssue is 3.
    /// </summary>
    public enum OrderUpdatingResultEnum 
    {
        NothingUpdated,
        OrderUpdatedSuccessfully,
        OrderUpdatedFailed,
        FailedDueToInternetIssue
    }

    /// <summary>
    /// Unlike Operators, values start at 0 and carry no symbols: Equal is 0 here, while
    /// Operators.Equals is 1.
    /// </summary>
    public enum ComparisonOperatorType
    {
        Equal,
        GreaterThan,
        LesserThan,
        GreaterThanOrEqual,
        LesserThanOrEqual
    }

    /// <summary>
    /// Initializing is 0 and the default; IndexingCompleted is 3.
    /// </summary>
    public enum LuceneIndexingStatus
    {
        Initializing,
        Indexing,
        Error,
        IndexingCompleted
    }

    public enum MenuCategory
    {
        Settings,
        Tools,
        About,
        Support
    }

    /// <summary>
    /// ScanContinuously is 0, so an unset value reads as continuous scanning.
    /// </summary>
    public enum ScanningMode
    {
        ScanContinuously,
        ScanOnce
    }

    public enum ReturnCountMode
    {
        Sku,
        Batch,
        SerialNumber
    }

    /// <summary>
    /// None is 0 and the default; Branch is 4.
    /// </summary>
    public enum SalesReturnValidationMode
    {
        None,
        NoneWithPrice,
        Basic,
        DocumentBinding,
        // Named by CartViewModel.SalesReturnAndMinimumStockHolding (branch-validated sales returns); nothing sets it in this version.
        Branch
    }

    /// <summary>
    /// AgeingReportExternal is 0 and the default; Report is 6.
    /// </summary>
    public enum DetailsMode 
    {
        AgeingReportExternal,
        AgeingReportInternal,
        About,
        TermsOfService,
        PrivacyPolicy,
        Info,
        Report,
    }

    public enum EditInventoryLineItemMode
    {
        Sku,
        Batch
    }

    public enum SearchMode
    {
        Global,
        Category
    }

    /// <summary>
    /// Event keys. Each value spells its constant's own name exactly, so a sender and a listener
    /// match only when both use the same constant or the same exact text.
    /// </summary>
    static public class MessagingCenterEvent
    {
        public const string ItemAddedToCart = "ItemAddedToCart"
        , ProductSelected = "ProductSelected"
        , SelectedUserChanged = "SelectedUserChanged"
        , OfflineModeChanged = "OfflineModeChanged"
        , OrderPlaced = "OrderPlaced"
        , StockCountOrderPlaced = "StockCountOrderPlaced"
        , LineItemPriceEditedPrefix = "LineItemPriceEditedPrefix"
        , OrderUpdated = "OrderUpdated"
        , OrderCacheUpdated = "OrderCacheUpdated"
        , ShouldCloseViewsAfterPlacingOrder = "ShouldCloseViewsAfterPlacingOrder"
        , ShouldCloseCatalogViews = "ShouldCloseCatalogViews"
        , ShouldCloseStockCountViews = "ShouldCloseStockCountViews"
        , PendingOrderCreated = "PendingOrderCreated"
        , DraftOrderCreated = "DraftOrderCreated"
        , DraftOrderRemoved = "DraftOrderRemoved"
        , OfflineTemporaryOrderRemoved = "OfflineTemporaryOrderRemoved"
        , PendingOrderPlacedToCloud = "PendingOrderPlacedToCloud"
        , PendingOrderRemovedFromRepository = "PendingOrderRemovedFromRepository"
        , PendingOrderFailedToBePlacedToCloud = "PendingOrderFailedToBePlacedToCloud"
        , PendingStockCountFailedToBePlacedToCloud = "PendingStockCountFailedToBePlacedToCloud"
        , PendingStockCountSubmittedToCloud = "PendingStockCountSubmittedToCloud"
        , PendingTaskCreated = "PendingTaskCreated"
        , PendingTaskSubmittedToCloud = "PendingTaskSubmittedToCloud"
        , PendingTaskFailedToBeSubmittedToCloud = "PendingTaskFailedToBeSubmittedToCloud"
        , DownloadTaskUpdateProgression = "DownloadTaskUpdateProgression"
        , CheckedIn = "CheckedIn"
        , UndoCheckedIn = "UndoCheckedIn"
        , PaymentCreatedOrUpdated = "PaymentCreatedOrUpdated"
        , UpdateShippingMethodProgress = "UpdateShippingMethodProgress"
        , UserUpdated = "UserUpdated"
        , PushNotificationUpdated = "PushNotificationUpdated"
        , NewUserAdded = "NewUserAdded"
        , LuceneIndexingStatusChanged = "LuceneIndexingStatusChanged"
        , SearchItemsAfterFetchReceived = "SearchItemsAfterFetchReceived"
        , OpenListMultipleSelectionFilter = "OpenListMultipleSelectionFilter"
        , ProductUpdatedToDatabase = "ProductUpdatedToDatabase"
        , ItemIsScannedWithExternalBarcodeScanner = "ItemIsScannedWithExternalBarcodeScanner"
        , UpdateTaskHistoryPageUi = "UpdateTaskHistoryPageUi"
        , UpdateSalesCatalogPageCartBadgeQuantityUi = "UpdateSalesCatalogPageCartBadgeQuantityUi"
        , EditSalesReturnCartItemFromSalesReturnDocumentBindingItemViewModel = "EditSalesReturnCartItemFromSalesReturnDocumentBindingItemViewModel"
        , CreatePopup = "CreatePopup"
        , DestroyPopup = "DestroyPopup"
        , PopupShow = "PopupShow"
        , PopupHide = "PopupHide"
        , CatalogReload = "CatalogReload"
        , CartReload = "CartReload"
        , CustomerListAdded = "CustomerListAdded"
        , CustomerListRemoved = "CustomerListRemoved"
        , CartSelectedCustomerReload = "CartSelectedCustomerReload"
        , DimissBottomPopup = "DimissBottomPopup"
        , PendingTripCreatedLocallyUpdateUi = "PendingTripCreatedLocallyUpdateUi"
        , PendingTripSubmittedToCloud = "PendingTripSubmittedToCloud"
        , PendingTripFailedToBePlacedToCloud = "PendingTripFailedToBePlacedToCloud"
        , TripDeleted = "TripDeleted"
        , PendingTripTaskCompleted = "PendingTripTaskCompleted"
        , PendingTripOrderPlacedToCloud = "PendingTripOrderPlacedToCloud"
        , SettingUpdated = "SettingUpdated"
        , OrderWariningMessageUpdateUi = "OrderWariningMessageUpdateUi"
        , LuceneAdvanceSearchDownloadingIndexingCompleted = "LuceneAdvanceSearchDownloadingIndexingCompleted"
        , LuceneAdvanceSearchIndexingStatus = "LuceneAdvanceSearchIndexingStatus"
        , DocumentTransferOrderCacheUpdated = "DocumentTransferOrderCacheUpdated";
    }

    /// <summary>
    /// Short keys in two groups. None of the 13 values here repeats, either among themselves or
    /// among the 28 in LiteDbCollectionNames, so no two constants share a key. Changing a value
    /// points every user of the constant at a different key.
    /// </summary>
    static public class LiteDbCollectionNamesV2
    {
        public const string 
                              ForwardStockReport = "fsr"
                            , NndReport = "nr"
                            , Notes = "nts"
                            , StartEndTripSummaryModel = "setsm"
                            , TripSummaryModel = "tsm"
                            , LvTask = "lvtk"
                            , NativeInsightsKpiDetails = "nikd"
                            , NativeInsightsOverallAnalysisModel = "nioam"
                            ;


        //-------------------WP----------------------
        public const string 
                              WpNndBrand = "wnnb"
                            , WpCategoryVisibility = "wcv"
                            , WpInventoryEvent = "wie"
                            , WpOrderNote = "won"
                            , WpOrderPromptHistory = "woph"
                            ;
    }

    /// <summary>
    /// Holds 28 keys. Similar names map to different keys: WpProductVisibility is "wpv" while
    /// ProductVisibilities is "pv".
    /// </summary>
    static  public class LiteDbCollectionNames
    {
        public const string WpStockCountEvent = "wpsce"
                            , WpStockCountEventItem = "wpscei"
                            , WpSyncerRun = "wpsr"
                            , WpUser = "wpu"
                            , WpTimeManagementItem = "wptmi"
                            , WpProductVisibility = "wpv"
                            , WpProduct = "wpp"
                            , WpProductTag = "wpt"
                            , WpPriceHistoryItem = "wphi"
                            , WpPriceBookItem = "wppbi"
                            , WpPost = "wppst"
                            , WpLoyaltyPoint = "wplp"
                            , WpCategory = "wpc"
                            , WpBranch = "wpb"
                            , UserToVisit = "utv"
                            , SupplierCustomer = "sc"
                            , UserSuppliers = "us"
                            , ProductVisibilities = "pv"
                            , ProductTradeAgreements = "pta"
                            , ProductPriceBook = "ppb"
                            , Notification = "ntf"
                            , PersonalizedProducts = "pp"
                            , ProductPurchasedLimits = "ppl"
                            , NativeInsightsChart = "nic"
                            , NativeInsightsTopCustomerProduct = "nicp"
                            , LvJourneyPlan = "lvjp"
                            , ProductLicenseType = "plt"
                            , LvTrip = "lvt";
    }

    /// <summary>
    /// VolumePricing is 0 and the default.
    /// </summary>
    public enum CartItemRelationshipType
    {
        VolumePricing,
        ExcludedVolumePricing
    }

    /// <summary>
    /// Lower snake_case codes; SalesOrder is "sales_order".
    /// </summary>
    static public class DocumentViewCode 
    {
        public const string Quotation = "quotation"
                            , SalesOrder = "sales_order";
    }

    /// <summary>
    /// Uses the same "warn" and "block" strings as CreditLimitExceededAction.
    /// </summary>
    static public class ProductLicenseMechanism
    {
        public const string Warn = "warn"
                            , Block = "block";
    }

    /// <summary>
    /// Values are display-style text: "Trade Agreement" contains a space and "Foc" starts with a
    /// capital, unlike the lower-case values in DiscountType.
    /// </summary>
    static public class DiscountCategory
    {
        public const string TradeAgreement = "Trade Agreement"
                            , Foc = "Foc";
    }

    /// <summary>
    /// Lower-case keys; Total is "total" and Unit is "unit".
    /// </summary>
    static public class DiscountType
    {
        public const string Percentage = "percentage"
        , Total = "total"
        , Unit = "unit";
    }

    /// <summary>
    /// Lower-case keys; each value is its member name in lower case.
    /// </summary>
    static public class QuestionType
    {
        public const string Attachment = "attachment"
                            , Text = "text"
                            , Select = "select";
    }

    /// <summary>
    /// Capitalised values that equal their member names.
    /// </summary>
    static public class StatusLabelBackgroundColorType
    {
        public const string Neutral = "Neutral"
                           , Warning = "Warning"
                           , Success = "Success";
    }
}

/// <summary>
/// Capability codes in lower snake_case, declared after the namespace block and so in the global
/// namespace. Several values differ from their member names: Diagnostic is "debug",
/// ApproveSalesOrder is "approve_sales_orders", CreateStockItemAssembly is
/// "create_stock_item_assemblies" and ReturnWarrantyItems is "create_sales_return_with_warranty".
/// When tracing a code, search by its value.
/// </summary>
static public class LegacyCapability
{
    public const string ScanCoupon = "scan_coupon"
                        , PerformSubmission = "perform_submission"
                        , PrintOfflineDocuments = "print_offline_documents"
                        , ApplyMultiLineItemDiscounts = "apply_multi_line_item_discounts"
                        , ApplyMultiOrderDiscounts = "apply_multi_order_discounts"
                        , ApprovePayments = "approve_payments"
                        , CreatePayments = "create_payments"
                        , EditLocations = "edit_locations"
                        , ApprovePrices = "approve_prices"
                        , ApproveSalesOrder = "approve_sales_orders"
                        , EditPrices = "edit_prices"
                        , ViewMinimumPrices = "view_minimum_prices"
                        , EditShopOrders = "edit_shop_orders"
                        , KnockOffPayments = "knock_off_payments"
                        , PerformTasks = "perform_tasks"
                        , PerformOrderPrompt = "perform_order_prompt"
                        , PerformSalesReturns = "perform_sales_returns"
                        , PerformStockCounts = "perform_stock_counts"
                        , PerformVanSalesReports = "perform_van_sales_reports"
                        , PerformVanSalesReturns = "perform_van_sales_returns"
                        , PerformVanStockIns = "perform_van_stock_ins"
                        , PerformVanStockOuts = "perform_van_stock_outs"
                        , CreateStockItemAssembly = "create_stock_item_assemblies"
                        , PerformVanTransferRequests = "perform_van_transfer_requests"
                        , PerformConsignmentTransferRequests = "perform_consignment_transfer_requests"
                        , CreateCashSales = "create_cash_sales"
                        , CreateInvoices = "create_invoices"
                        , SelectBatches = "select_batches"
                        , ViewExactStockQuantities = "view_exact_stock_quantities"
                        , ViewRoughStockQuantities = "view_rough_stock_quantities"
                        , ViewPaymentPage = "view_payment_page"
                        , ViewPriceHistory = "view_price_history"
                        , FulfillOrders = "fulfill_orders"
                        , ViewInventoryDetails = "view_inventory_details"
                        , ApplyCoupons = "apply_coupons"
                        , ViewNativeInsights = "view_native_insights"
                        , CreateConsumers = "create_consumers"
                        , UpdateMinimumStockHoldings = "update_minimum_stock_holdings"
                        , CountAndOrderWithMinimumStockHoldings = "count_and_order_with_minimum_stock_holdings"
                        , Diagnostic = "debug"
                        , EditBundlePrices = "edit_bundle_prices"
                        , CreateTrips = "create_trips"
                        , ReadPhysicalStocks = "read_physical_stocks"
                        , UpdateCustomerGpsLocations = "update_customer_gps_locations"
                        , ReturnWarrantyItems = "create_sales_return_with_warranty"
                        , CreateSalesOrders = "create_sales_orders"
                        , ReadAgeingSummaries = "read_ageing_summaries"
                        , CreateProductLicenses = "create_product_licenses"
                        , ReadTripSummaries = "read_trip_summaries"
                        , ViewNativeInsightsCapability = "read_native_insights" // The metadata name is different from the corresponding capability function name
                        , ReadTrips = "read_trips"
                        , ReadDocumentPrices = "read_document_prices"
                        , ReadDocumentPDFs = "read_document_pdfs";
}
