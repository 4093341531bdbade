using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Stock Settings
    /// </summary>
    public class WpCloudSettingsStock
    {
        /// <summary>
        /// Enable Advanced UOM Stock Quantity
        /// /* [doc->checkbox]
        /// [json=enable_advanced_uom_stock_quantity]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_advanced_uom_stock_quantity")]
        public bool EnableAdvancedUomStockQuantity { get; set; }


        /// <summary>
        /// Enable Over-Fulfilment When Receiving Items (Stock In)
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_stock_in_overfulfillment")]
        public bool EnableStockInOverfulfillment { get; set; }


        /// <summary>
        /// Enable Stock Out for Insufficient Amount of Items (Stock Out)
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_stock_out_insufficient_stocks")]
        public bool EnableStockOutInsufficientStocks { get; set; }


        /// <summary>
        /// Enable Picking in Partial Quantities
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_picking_partially")]
        public bool EnablePickingPartially { get; set; }

        /// <summary>
        /// "ready_to_ship_quotes":"Enabled_Order_Statuses_to_Pick-up_Products":
        /// */ [doc->sortmulticheckbox]
        /// [json=enable_order_statuses_to_pickup]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_order_statuses_to_pickup")]
        public IList<string> EnableOrderStatusesToPickup { get; set; }

        /// <summary>
        /// "ready_to_ship_quotes":"Statuses_that_Deduct_Stock":
        /// */ [doc->sortmulticheckbox]
        /// [json=decrease_product_stock_quantity_from_location_order_statuses]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("decrease_product_stock_quantity_from_location_order_statuses")]
        public IList<string> DecreaseProductStockQuantityFromLocationOrderStatuses { get; set; }

        /// <summary>
        /// "ready_to_ship_quotes":"Statuses_that_Restore_Stock":
        /// */ [doc->sortmulticheckbox]
        /// [json=increase_product_stock_quantity_to_location_order_statuses]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("increase_product_stock_quantity_to_location_order_statuses")]
        public IList<string> IncreaseProductStockQuantityToLocationOrderStatuses { get; set; }

        /// <summary>
        /// Enable "Cost Price Per Unit of Measure" At "Perform Stock Count" page
        /// /* [doc->checkbox]
        /// [json=enable_stock_count_price_input]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_stock_count_price_input")]
        public bool EnableStockCountPriceInput { get; set; }


        /// <summary>
        /// Force Item Scanning For All Products During Pickup
        /// </summary>
        [Newtonsoft.Json.JsonProperty("force_scanning_during_pickup")]
        public bool ForceScanningDuringPickup { get; set; }


        /// <summary>
        /// Enable Physical Stock Quantity
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_physical_stock_quantity")]
        public bool EnablePhysicalStockQuantity { get; set; }


        /// <summary>
        /// Use Rack Scanning
        /// </summary>
        [Newtonsoft.Json.JsonProperty("use_rack_scanning")]
        public bool UseRackScanning { get; set; }

        /// <summary>
        /// Transfer Stock Directly to Branch Ids (eg: [1, 3, 4])
        /// </summary>
        [Newtonsoft.Json.JsonProperty("transfer_stock_directly_branch_ids")]
        public object TransferStockDirectlyBranchIds { get; set; }


        /// <summary>
        /// Headquarter Branch ID
        /// */[doc->numeric]
        /// [json=headquarter_branch_id]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("headquarter_branch_id")]
        public int? HeadquarterBranchId { get; set; }

        /// <summary>
        /// Enable Batching
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_batching")]
        public bool EnableBatching { get; set; }

        /// <summary>
        /// Enable Serial Number
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_serial_number")]
        public bool EnableSerialNumber { get; set; }

        /// <summary>
        /// Update Order Status To "Completed Picking" once all items have been packed
        /// </summary>
        [Newtonsoft.Json.JsonProperty("update_order_status_completed_pickup_after_packing")]
        public bool UpdateOrderStatusCompletedPickupAfterPacking { get; set; }

        /// <summary>
        /// Weight Unit Of Measure (uom)
        /// */[doc->textfield]
        /// [json=catch_weight_uom]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("catch_weight_uom")]
        public string CatchWeightUom { get; set; }


        /// <summary>
        /// Enable Guided 
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_guided_mode")]
        public bool EnableGuidedMode { get; set; }


        /// <summary>
        /// Stock Count Requires Approval
        /// </summary>
        [Newtonsoft.Json.JsonProperty("stock_count_requires_approval")]
        public bool StockCountRequiresApproval { get; set; }


        /// <summary>
        /// AllowToUse"Current Van' or 'Primary Assigned Van' of Selected Customer as "Sales Order From" Branch
        /// */[doc->checkbox]
        /// [json=should_sales_order_from_branch_default_to_van_branch]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("should_sales_order_from_branch_default_to_van_branch")]
        public bool ShouldSalesOrderFromBranchDefaultToVanBranch { get; set; }
    }
}
