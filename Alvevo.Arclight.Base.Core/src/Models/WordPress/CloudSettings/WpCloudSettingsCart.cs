
namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Cart Settings
    /// </summary>
    public class WpCloudSettingsCart
    {
        /// <summary>
        /// cart sort mode
        /// */ [doc->Default->Default->azioned/trade]
        /// [json=cart_sort_mode])]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cart_sort_mode")]
        public string CartSortMode { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Always Refresh/Recalculate Shopping Cart]
        /// [show->ALL]
        /// [description->If this is checked, the shopping cart will be automatically recalculated each time when:
        ///
        /// :: Use [cart_reload] shortcode
        /// :: Viewing product page
        /// :: Viewing/accessing the shopping cart]
        /// [json=enable_cart_reload]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_cart_reload")]
        public bool EnableCartReload { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Rounding Adjustments]
        /// [show->ALL]
        /// [description->If this is checked, user can manually add a rounding amount after applying discounts, and before showing the total amount to be paid.]
        /// [json=enable_rounding_adjustments]
        /// </summary>

        [Newtonsoft.Json.JsonProperty("enable_rounding_adjustments")]
        public bool EnableRoundingAdjustments { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Allow Line Item Remarks Edit]
        /// [json=enable_cart_line_item_remark_edit]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_cart_line_item_remark_edit")]
        public bool EnableCartLineItemRemarkEdit { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Allow Line Item "to_location_id" Edit]
        /// [json=enable_cart_line_item_to_location_edit]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_cart_line_item_to_location_edit")]
        public bool EnableCartLineItemToLocationEdit { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Allow Line Item "return_reason", "exchange_reason" Edit]
        /// [json=enable_cart_line_item_return_reason_edit]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_cart_line_item_return_reason_edit")]
        public bool EnableCartLineItemReturnReasonEdit { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Allow Line Item Shipping Address Edit]
        /// [json=enable_cart_line_item_shipping_address_edit]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_cart_line_item_shipping_address_edit")]
        public bool EnableCartLineItemShippingAddressEdit { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Editing Cart Item on Shopping Cart Page]
        /// [json=enable_edit_cart_item_ui]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_edit_cart_item_ui")]
        public bool EnableEditCartItemUI { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Multiple Same SKU with Different Trade Agreements]
        /// [json=enable_multiple_same_sku_trade_agreement]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_multiple_same_sku_trade_agreement")]
        public bool EnableMultipleSameSKUTradeAgreement { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Sync Attached Files When Submitting Document]
        /// [json=enable_delayed_upload_documents]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_delayed_upload_documents")]
        public bool EnableDelayedUploadDocuments { get; set; }
    }
}
