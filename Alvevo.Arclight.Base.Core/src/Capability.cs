/*
 * Defines the capability identifier strings that are checked against a user's granted
 * capabilities, and maps legacy capability names onto these current identifiers. The single-string
 * TranslateToNew matches an exact, case-sensitive legacy name in a switch and returns the matching
 * constant; any other input, including names that are already current and null, is returned
 * unchanged. No current value equals a legacy key, so translating a name twice gives the same
 * result as translating it once. The list overload applies the single-string version to each
 * element and returns the results in a new list.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core
{
    public static class Capability
    {
        public const string ScanCoupon = "scan_coupon";
        public const string CreateSubmissions = "create_submissions";
        public const string PrintOfflineDocuments = "print_offline_documents";
        public const string CreateMultiLineItemDiscounts = "create_multi_line_item_discounts";
        public const string CreateMultiDocumentDiscounts = "create_multi_document_discounts";
        public const string ApprovePayments = "approve_payments";
        public const string CreatePayments = "create_payments";
        public const string EditLocations = "edit_locations";
        public const string ApprovePrices = "approve_prices";
        public const string ApproveSalesOrder = "approve_sales_orders";
        public const string EditPrices = "edit_prices";
        public const string ReadMinimumPrices = "read_minimum_prices";
        public const string UpdateDocuments = "update_documents";
        public const string KnockOffPayments = "knock_off_payments";
        public const string CreateTasks = "create_tasks";
        public const string CreateStockCountsAndSalesOrder = "create_stock_counts_and_sales_orders";
        public const string CreateCreditNotes = "create_credit_notes";
        public const string CreateConsumerSalesOrders = "create_consumer_sales_orders";
        public const string CreateStockCounts = "create_stock_counts";
        public const string CreateVanSalesReports = "create_van_sales_reports";
        public const string CreateVanCreditNotes = "create_van_credit_notes";
        public const string CreateVanStockIns = "create_van_stock_ins";
        public const string CreateVanStockOuts = "create_van_stock_outs";
        public const string CreateStockItemAssembly = "create_stock_item_assemblies";
        public const string CreateVanTransferRequests = "create_van_transfer_requests";
        public const string CreateConsignmentTransferRequests = "create_consignment_transfer_requests";
        public const string CreateCashSales = "create_cash_sales";
        public const string CreateInvoices = "create_invoices";
        public const string SelectBatches = "select_batches";
        public const string ReadExactStockQuantities = "read_exact_stock_quantities";
        public const string ReadRoughStockQuantities = "read_rough_stock_quantities";
        public const string ReadPaymentCalculator = "read_payment_calculator";
        public const string ReadPriceHistories = "read_price_histories";
        public const string FulfillOrders = "fulfill_orders";
        public const string ReadInventoryDetails = "read_inventory_details";
        public const string ApplyCoupons = "apply_coupons";
        public const string ReadNativeInsights = "read_native_insights";
        public const string CreateConsumers = "create_consumers";
        public const string UpdateMinimumStockHoldings = "update_minimum_stock_holdings";
        public const string CreateStockCountsAndSalesOrdersWithMinimumStockHolding = "create_stock_counts_and_sales_orders_with_minimum_stock_holding";
        /// <summary>
        /// The stored value is "debug", not a string built from the member name, so checks should
        /// compare against this constant.
        /// </summary>
        public const string Diagnostic = "debug";
        public const string EditBundlePrices = "edit_bundle_prices";
        public const string CreateTrips = "create_trips";
        public const string ReadPhysicalStocks = "read_physical_stocks";
        public const string UpdateCustomerGpsLocations = "update_customer_gps_locations";
        /// <summary>
        /// The value, "create_sales_return_with_warranty", does not follow the member name;
        /// comparisons must use the value.
        /// </summary>
        public const string ReturnWarrantyItems = "create_sales_return_with_warranty";
        public const string CreateSalesOrders = "create_sales_orders";
        public const string ReadAgeingSummaries = "read_ageing_summaries";
        public const string CreateProductLicenses = "create_product_licenses";
        public const string ReadTripSummaries = "read_trip_summaries";
        /// <summary>
        /// Holds the same value as ReadNativeInsights, so a check against either constant matches
        /// the same granted capability; the legacy "view_native_insights" translates to this value.
        /// </summary>
        public const string ViewNativeInsightsCapability = "read_native_insights";
        public const string ReadTrips = "read_trips";
        public const string ReadDocumentPrices = "read_document_prices";
        public const string ReadDocumentPDFs = "read_document_pdfs";
        public const string CreateCustomerShippingAddresses = "create_customer_shipping_addresses";
        public const string ReadCustomerShippingAddresses = "read_customer_shipping_addresses";
        public const string UpdateCustomerShippingAddresses = "update_customer_shipping_addresses";
        public const string DeleteCustomerShippingAddresses = "delete_customer_shipping_addresses";
        public const string CreateSubusers = "create_subusers";
        public const string UpdateSubusers = "update_subusers";
        public const string DeleteSubusers = "delete_subusers";
        public const string CreateGoodsReceived = "create_goods_receiveds";

        /// <summary>
        /// Returns the current identifier for a legacy name, or the input itself when no case
        /// matches; for example "perform_sales_returns" becomes "create_credit_notes", while
        /// "create_credit_notes" passes through as is.
        /// </summary>
        public static string TranslateToNew(string oldCapability)
        {
            string newCapability;

            switch (oldCapability)
            {
                case "apply_multi_line_item_discounts":
                    newCapability = CreateMultiLineItemDiscounts;
                    break;
                case "apply_multi_order_discounts":
                    newCapability = CreateMultiDocumentDiscounts;
                    break;
                case "count_and_order_with_minimum_stock_holdings":
                    newCapability = CreateStockCountsAndSalesOrdersWithMinimumStockHolding;
                    break;
                // The shop-order editing name maps to the broader update_documents capability
                // rather than to an order-specific one.
                case "edit_shop_orders":
                    newCapability = UpdateDocuments;
                    break;
                case "perform_consignment_transfer_requests":
                    newCapability = CreateConsignmentTransferRequests;
                    break;
                // The order-prompt name maps to the combined stock-count-and-sales-order
                // capability, not to CreateSalesOrders.
                case "perform_order_prompt":
                    newCapability = CreateStockCountsAndSalesOrder;
                    break;
                case "perform_sales_returns":
                    newCapability = CreateCreditNotes;
                    break;
                case "perform_stock_counts":
                    newCapability = CreateStockCounts;
                    break;
                case "perform_submission":
                    newCapability = CreateSubmissions;
                    break;
                case "perform_tasks":
                    newCapability = CreateTasks;
                    break;
                case "perform_van_sales_reports":
                    newCapability = CreateVanSalesReports;
                    break;
                case "perform_van_sales_returns":
                    newCapability = CreateVanCreditNotes;
                    break;
                case "perform_van_stock_ins":
                    newCapability = CreateVanStockIns;
                    break;
                case "perform_van_stock_outs":
                    newCapability = CreateVanStockOuts;
                    break;
                case "perform_van_transfer_requests":
                    newCapability = CreateVanTransferRequests;
                    break;
                case "view_exact_stock_quantities":
                    newCapability = ReadExactStockQuantities;
                    break;
                case "view_inventory_details":
                    newCapability = ReadInventoryDetails;
                    break;
                case "view_minimum_prices":
                    newCapability = ReadMinimumPrices;
                    break;
                case "view_native_insights":
                    newCapability = ViewNativeInsightsCapability;
                    break;
                // Viewing the payment page maps to read_payment_calculator, so the legacy and
                // current names share no wording.
                case "view_payment_page":
                    newCapability = ReadPaymentCalculator;
                    break;
                case "view_price_history":
                    newCapability = ReadPriceHistories;
                    break;
                case "view_rough_stock_quantities":
                    newCapability = ReadRoughStockQuantities;
                    break;
                // Unknown, current and null names fall through to here; a null input therefore
                // comes back as null rather than throwing.
                default:
                    newCapability = oldCapability;
                    break;
            }

            return newCapability;
        }

        /// <summary>
        /// Builds a new list with the same count and order as the input, keeping duplicates and
        /// null elements; the input list is not modified, and a null list throws when the foreach
        /// starts.
        /// </summary>
        public static List<string> TranslateToNew(List<string> oldCapabilityList)
        {
            List<string> capabilityList = new List<string>();

            foreach (var oldCapability in oldCapabilityList)
            {
                capabilityList.Add(Capability.TranslateToNew(oldCapability));
            }

            return capabilityList;
        }
    }
}
