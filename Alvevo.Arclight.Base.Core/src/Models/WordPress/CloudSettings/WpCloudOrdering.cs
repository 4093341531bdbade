/*
 * Holds ordering, PDF and sales-return settings that Json.NET fills from snake_case server keys
 * through the JsonProperty attributes, including the two private initial-status properties the
 * attributes expose to it. Keys missing from the JSON leave each property at its C# default, so
 * bools read false, ints read 0 and strings, lists and nested objects read null. String settings
 * are meant to be compared with the constants declared here, and three getters plus one computed
 * property turn raw values into the forms callers use: an enum, status slugs with defaults, and a
 * pagination flag.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
	/// <summary>
	/// Ordering and sales-return rules from the server. The constants are the string values the
	/// server sends.
	/// </summary>
	public partial class WpCloudOrdering
	{
		/// <summary>
		/// GetSalesReturnValidationMode has no arm for this value, so "none" reaches None through
		/// the default arm, the same result as null or an unknown string.
		/// </summary>
		public const string SalesReturnValidationNone = "none";
		public const string SalesReturnValidationBasic = "basic";
		public const string SalesReturnValidationNoneWithPrice = "none_with_price";
		public const string SalesReturnValidationDocumentBinding = "document_binding";

		/// <summary>
		/// OrderSplitMode is kept as a raw string and nothing here maps it, so callers compare it
		/// against these two values themselves; a missing key leaves it null, matching neither.
		/// </summary>
		public const string OrderSplitModeSupplierCode = "supplier_code";
		public const string OrderSplitModeProductCategory = "product_category";

		public const string OrderPdfColumnBarcode = "barcode";
		public const string OrderPdfColumnSequence = "sequence";
		public const string OrderPdfColumnSku = "sku";
		public const string OrderPdfColumnProductName = "product_name";
        public const string OrderPdfColumnRemarkName = "remark";
		public const string OrderPdfColumnQuantity = "quantity";
		public const string OrderPdfColumnUnitPrice = "unit_price";
		/// <summary>
		/// This key and the after-discount key on the next line are distinct from "unit_price", and
		/// all three unit price columns belong to PriceRelatedOrderPdfColumns.
		/// </summary>
		public const string OrderPdfColumnOriginalPrice = "unit_price_before_discount";
		public const string OrderPdfColumnDiscountedPrice = "unit_price_after_discount";
		public const string OrderPdfColumnMultiDiscount = "multi_discount";
		public const string OrderPdfColumnDiscount = "discount";
		public const string OrderPdfColumnTotal = "total";
		/// <summary>
		/// Neither count_quantity nor product_name is in PriceRelatedOrderPdfColumns, so a filter
		/// on that array keeps both as non-price columns.
		/// </summary>
		public const string OrderPdfColumnCountQuantity = "count_quantity";
        public const string OrderPdfColumnTax = "tax";

        /// <summary>
        /// PDF columns that show prices. Sequence, sku, quantity, barcode, remark and tax are not
        /// in this list.
        /// </summary>
        public static readonly string[] PriceRelatedOrderPdfColumns = new string[]
        {
            OrderPdfColumnDiscount,
            OrderPdfColumnMultiDiscount,
            OrderPdfColumnOriginalPrice,
            OrderPdfColumnDiscountedPrice,
            OrderPdfColumnTotal,
            OrderPdfColumnUnitPrice
        };

        [JsonProperty("enable_user_signature")] public WpCloudAppToShow EnableUserSignature { get; set; }
		[JsonProperty("enable_insurance_fee")] public bool EnableInsuranceFee { get; set; }
		[JsonProperty("enable_delivery_date_select")] public bool EnableDeliveryDateSelect { get; set; }
		/// <summary>
		/// Missing key reads as 0.
		/// </summary>
		[JsonProperty("pickup_delay_hours")] public int PickupDelayHours { get; set; }
		[JsonProperty("validate_sales_report_line_item_batch_number")] public bool ValidateSalesReportLineItemBatchNumber { get; set; }
		[JsonProperty("block_document_with_multiple_split_groups")] public bool BlockDocumentWithMultipleSplitGroups { get; set; }
		[JsonProperty("enable_order_splitting")] public bool EnableOrderSplitting { get; set; }
		/// <summary>
		/// Compare with OrderSplitModeSupplierCode or OrderSplitModeProductCategory; the comparison
		/// is exact, so different casing matches neither.
		/// </summary>
		[JsonProperty("order_split_mode")] public string OrderSplitMode { get; set; }
		[JsonProperty("enable_set_foc_line_items_unit_price_zero")] public bool EnableSetFocLineItemsUnitPriceZero { get; set; }
		[JsonProperty("pdf_template")] public WpCloudPdfTemplate PdfTemplate { get; set; }
		[JsonProperty("enable_document_transfers")] public bool EnableDocumentTransfers { get; set; }
		[JsonProperty("enable_quotation_create")] public bool EnableQuotationCreate { get; set; }
		[JsonProperty("enable_sales_order")] public bool EnableSalesOrder { get; set; }
		[JsonProperty("show_documents_based_on_agent_code")] public WpCloudAppToShow ShowDocumentsBasedOnAgentCode { get; set; }
		[JsonProperty("default_order_statuses_to_show")] public WpCloudAppStatusSlugs DefaultOrderStatusesToShow { get; set; }
		/// <summary>
		/// A missing key leaves this list null rather than empty, and the same holds for every
		/// IList property below, so readers need a null check before iterating.
		/// </summary>
		[JsonProperty("order_statuses_in_filter_list")] public IList<string> OrderStatusesInFilterList { get; set; }
		[JsonProperty("workflow_constraints")] public IList<WpCloudWorkflowConstraint> WorkflowConstraints { get; set; }
		[JsonProperty("enable_set_line_item_price_below_minimum")] public bool EnableSetLineItemPriceBelowMinimum { get; set; }
		[JsonProperty("enable_set_line_item_price_below_minimum_requires_approval")] public bool EnableSetLineItemPriceBelowMinimumRequiresApproval { get; set; }
		[JsonProperty("document_view_configuration")] public WpCloudDocumentViewConfiguration DocumentViewConfiguration { get; set; }
		[JsonProperty("show_delivery_pickup_orders")] public WpCloudAppToShow ShowDeliveryPickupOrders { get; set; }
		[JsonProperty("enable_epod_qr_code")] public bool IsEpodQrCodeEnabled { get; set; }
		/// <summary>
		/// Missing key reads as 0 minutes.
		/// </summary>
		[JsonProperty("epod_qr_code_valid_duration_minutes")] public int EpodQrCodeValidityDurationInMinutes { get; set; }
		[JsonProperty("enable_epod_attachment")] public bool IsEpodAttachmentEnabled { get; set; }
		[JsonProperty("enable_free_shipping_progress_display")] public bool IsFreeShippingProgressDisplayEnabled { get; set; }
		[JsonProperty("enable_epod_terms_and_conditions")] public bool IsEpodTermsAndConditionsEnabled { get; set; }
		[JsonProperty("epod_terms_and_conditions")] public string EpodTermsAndConditions { get; set; }
		[JsonProperty("epod_order_statuses")] public IList<string> EpodOrderStatuses { get; set; }
		/// <summary>
		/// Read this through GetSalesReturnValidationMode rather than comparing the string
		/// directly, so null and unrecognised values land on None.
		/// </summary>
		[JsonProperty("sales_return_validation_mode")] public string SalesReturnValidationMode { get; set; }
		/// <summary>
		/// Missing key reads as 0 days.
		/// </summary>
		[JsonProperty("sales_return_documents_within_days")] public int SalesReturnDocumentsWithingDays { get; set; }
		[JsonProperty("sales_return_use_product_base_uom")] public bool SalesReturnUseProductBaseUom { get; set; }
		[JsonProperty("trip_summary_sales_order_statuses")] public IList<string> TripSummarySalesOrderStatuses { get; set; }

		/// <summary>
		/// Private, and read only through GetSalesReturnInitialOrderStatus, which supplies a
		/// default.
		/// </summary>
		[JsonProperty("sales_return_initial_order_status")] private string SalesReturnInitialOrderStatus { get; set; }
		[JsonProperty("enable_sales_return_average_unit_price")] public bool EnableSalesReturnAverageUnitPrice { get; set; }
		/// <summary>
		/// Private, and read only through GetInvoiceInitialOrderStatus, which supplies a default.
		/// </summary>
		[JsonProperty("invoice_initial_order_status")] private string InvoiceInitialOrderStatus { get; set; }
		[JsonProperty("order_pdf_line_item_format")] public IList<string> OrderPdfLineItemFormat { get; set; }
		[JsonProperty("validate_physical_stocks_when_transferring_to_invoice")] public bool ValidatePhysicalStocksWhenTransferringToInvoice { get; set; }
		/// <summary>
		/// Nullable so that an absent or JSON null limit stays distinct from an explicit 0, though
		/// FetchOrdersWithPagination treats both as no pagination.
		/// </summary>
		[JsonProperty("document_pagination_limit")] public int? DocumentPaginationLimit { get; set; }
		/// <summary>
		/// True only for a positive limit. A null, 0 or negative limit means orders are fetched
		/// without pagination.
		/// </summary>
		[JsonIgnore] public bool FetchOrdersWithPagination => DocumentPaginationLimit is not null and > 0;

		/// <summary>
		/// Maps the server string to the enum. Unknown, null and "none" all give None, and matching
		/// is case-sensitive.
		/// </summary>
		public SalesReturnValidationMode GetSalesReturnValidationMode()
		{
			// String switch arms use exact, case-sensitive equality: "document_binding" gives
			// DocumentBinding, while "Document_Binding" or "" falls to the default arm and gives
			// None.
			return SalesReturnValidationMode switch
			{
				SalesReturnValidationNoneWithPrice => Enums.SalesReturnValidationMode.NoneWithPrice,
				SalesReturnValidationBasic => Enums.SalesReturnValidationMode.Basic,
				SalesReturnValidationDocumentBinding => Enums.SalesReturnValidationMode.DocumentBinding,
				_ => Enums.SalesReturnValidationMode.None
			};
		}

		/// <summary>
		/// Only null and "" trigger the default; a whitespace-only value such as " " is returned as
		/// it stands, because the check is IsNullOrEmpty, not IsNullOrWhiteSpace.
		/// </summary>
		public string GetSalesReturnInitialOrderStatus()
		{
			// A null or empty value falls back to "sales-return".
			return !string.IsNullOrEmpty(SalesReturnInitialOrderStatus) ? SalesReturnInitialOrderStatus : "sales-return";
		}

		/// <summary>
		/// Same rule as GetSalesReturnInitialOrderStatus: null or "" gives "invoice", while any
		/// other string, whitespace included, is returned unchanged.
		/// </summary>
		public string GetInvoiceInitialOrderStatus()
		{
			// A null or empty value falls back to "invoice".
			return !string.IsNullOrEmpty(InvoiceInitialOrderStatus) ? InvoiceInitialOrderStatus : "invoice";
		}
	}
}
