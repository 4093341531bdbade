/*
 * Describes how orders are synced: lists of status names, start points kept as raw strings, output
 * paths and formats, field mappings, and switches that decide which documents get created or
 * updated. Each bool is false when its key is missing, and each list, map or string is null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal {
    public class WpSpSyncerOrder
    {

        /// <summary>
        /// An empty JSON array yields an empty list while a missing key yields null, so code
        /// reading these status lists must handle both cases.
        /// </summary>
        [JsonProperty("ActiveOrderStatuses")]
        public IList<string> ActiveOrderStatuses { get; set; }

        [JsonProperty("OrderStatusesThatReserveStockQuantities")]
        public IList<string> OrderStatusesThatReserveStockQuantities { get; set; }

        /// <summary>
        /// The Since values stay strings with no parsing here, so a malformed value only fails
        /// where a caller converts it.
        /// </summary>
        [JsonProperty("CreateOrdersFromPurchaseOrdersSince")]
        public string CreateOrdersFromPurchaseOrdersSince { get; set; }

        [JsonProperty("CreateOrdersFromSalesOrdersSince")]
        public string CreateOrdersFromSalesOrdersSince { get; set; }

        [JsonProperty("InvoicePdfsPath")]
        public string InvoicePdfsPath { get; set; }

        /// <summary>
        /// Renaming the C# property does no harm because JsonProperty fixes the wire key, but
        /// editing the attribute text changes which JSON key binds.
        /// </summary>
        [JsonProperty("Mappings")]
        public IDictionary<string, string> Mappings { get; set; }

        [JsonProperty("StatusToSetAfterCreatingSalesOrder")]
        public string StatusToSetAfterCreatingSalesOrder { get; set; }

        [JsonProperty("SyncCashSalesSince")]
        public string SyncCashSalesSince { get; set; }

        [JsonProperty("SyncCreditNotesSince")]
        public string SyncCreditNotesSince { get; set; }

        [JsonProperty("ToCreateDeliveryOrders")]
        public bool ToCreateDeliveryOrders { get; set; }

        [JsonProperty("ToCreateSalesOrders")]
        public bool ToCreateSalesOrders { get; set; }

        [JsonProperty("ToCreateTransferNoteOnlyWhenReceiving")]
        public bool ToCreateTransferNoteOnlyWhenReceiving { get; set; }

        [JsonProperty("ToEnableRoundingAdjustments")]
        public bool ToEnableRoundingAdjustments { get; set; }

        [JsonProperty("ToGenerateInvoicePdfs")]
        public bool ToGenerateInvoicePdfs { get; set; }

        [JsonProperty("ToSyncReadyForPickupOrders")]
        public bool ToSyncReadyForPickupOrders { get; set; }

        [JsonProperty("CustomSalesOrderNumberFormat")]
        public string CustomSalesOrderNumberFormat { get; set; }

        [JsonProperty("ToCreatePurchaseOrdersOnGoodsReceived")]
        public bool ToCreatePurchaseOrdersOnGoodsReceived { get; set; }

        [JsonProperty("ToCreateGoodsReceivedNoteOnGoodsReceived")]
        public bool ToCreateGoodsReceivedNoteOnGoodsReceived { get; set; }

        [JsonProperty("ToCreatePurchaseInvoicesOnGoodsReceived")]
        public bool ToCreatePurchaseInvoicesOnGoodsReceived { get; set; }

        [JsonProperty("ToUpdateSalesOrders")]
        public bool ToUpdateSalesOrders { get; set; }
    }

}
