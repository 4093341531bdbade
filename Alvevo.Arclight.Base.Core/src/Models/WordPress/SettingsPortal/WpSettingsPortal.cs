/*
 * Mirrors a settings JSON payload with three lists: rules that name SKUs to find and SKUs to add
 * to the cart, custom order statuses with an item-editing flag, and checkout add-ons whose flags
 * choose the document types they appear on. Every property binds through its JsonProperty key. No
 * collection has a default, so an absent key leaves it null.
 */
using Alvevo.Arclight.Base.Core.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal
{
    public class WpSettingsPortal
    {
        [JsonProperty("add_related_products_to_cart")]
        public IList<WpSpAddRelatedProductsToCart> AddRelatedProductsToCart { get; set; }

        [JsonProperty("custom_order_statuses")]
        public IList<WpSpCustomOrderStatus> CustomOrderStatuses { get; set; }

        [JsonProperty("order_checkout_addons")]
        public IList<WpSpOrderCheckoutAddon> OrderCheckoutAddons { get; set; }
    }

    public class WpSpAddRelatedProductsToCart
    {
        [JsonProperty("find_product_skus")]
        public IList<string> FindProductSkus { get; set; }

        /// <summary>
        /// The JSON key is "add_product_skus" even though the property is named for variations; the
        /// key, not the property name, decides binding.
        /// </summary>
        [JsonProperty("add_product_skus")]
        public IList<string> AddVariationSkus { get; set; }
    }

    public class WpSpCustomOrderStatus
    {
        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("item_editing_enabled")]
        public bool ItemEditingEnabled { get; set; }
    }

    public class WpSpOrderCheckoutAddon
    {
        /// <summary>
        /// Known values for Type. Type is a plain string, so a value outside these four still
        /// deserializes unchanged.
        /// </summary>
        public const string TextType = "text";
        public const string FileType = "file";
        public const string SelectType = "select";
        public const string CustomerType = "customer";

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("display")]
        public bool IsDisplayed { get; set; }

        [JsonProperty("compulsory")]
        public bool IsCompulsory { get; set; }

        [JsonProperty("credit_note")]
        public bool DisplayForCreditNote { get; set; }

        [JsonProperty("invoice")]
        public bool DisplayForInvoice { get; set; }

        [JsonProperty("quotation")]
        public bool DisplayForQuotation { get; set; }

        [JsonProperty("sales_order")]
        public bool DisplayForSalesOrder { get; set; }

        [JsonProperty("transfer_note")]
        public bool DisplayForTransferNote { get; set; }

        /// <summary>
        /// Labels for selectable options, held as objects with one label each.
        /// </summary>
        [JsonProperty("options")]
        public IList<WpSpOrderCheckoutAddonOption> Options { get; set; }
    }

    public class WpSpOrderCheckoutAddonOption
    {
        [JsonProperty("label")]
        public string Label { get; set; }
    }

    public class WpSpUpdatableDuring
    {
        /// <summary>
        /// Two independent flags keyed "picking" and "packing"; absent keys read as false.
        /// </summary>
        [JsonProperty("picking")]
        public bool Picking { get; set; }

        [JsonProperty("packing")]
        public bool Packing { get; set; }
    }
}
