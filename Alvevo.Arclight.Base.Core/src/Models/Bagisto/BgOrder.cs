/*
 * Holds one order as the Bagisto API returns it, with Json.NET attributes mapping each snake_case
 * key to a property and LiteDB attributes deciding what gets persisted. Money comes in groups of
 * amount, invoiced and refunded, each as a decimal with a preformatted string twin and a base_
 * variant. All of them are kept as received, with no arithmetic here. Extra checkout fields live
 * in the CheckoutAddOns dictionary under plain string keys, and Remark and the get/set helpers all
 * read and write that one store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Bagisto
{
    public class BgOrder
    {
        /// <summary>
        /// Key strings for CheckoutAddOns entries, and only RemarkKey is used inside this class.
        /// The dictionary's default comparer is ordinal and case-sensitive, so keys must match
        /// exactly, spaces included.
        /// </summary>
        public const String RemarkKey = "Remark";
        public const String VehicleRegistrationNumberKey = "Vehicle Registration Number";
        public const String ReceiptKey = "Receipt";
        public const string BonusLinkNumberKey = "BonusLink Number";

        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("status_label")] public string StatusLabel { get; set; }
        [JsonProperty("channel_name")] public string ChannelName { get; set; }

        /// <summary>
        /// MerchantId and PickupTime are nullable, so a missing or null key leaves them null
        /// instead of 0 or DateTime.MinValue.
        /// </summary>
        [JsonProperty("merchant_id")] public int? MerchantId { get; set; }
        [JsonProperty("bonuslink_number")] public string BonusLinkNumber { get; set; }
        [JsonProperty("vehicle_number")] public string VehicleNumber { get; set; }
        [JsonProperty("pickup_time")] public DateTime? PickupTime { get; set; }

        /// <summary>
        /// IsGuest and IsGift are plain bools, so an absent key reads as false.
        /// </summary>
        [JsonProperty("is_guest")] public bool IsGuest { get; set; }

        [JsonProperty("customer_email")] public string CustomerEmail { get; set; }
        [JsonProperty("customer_first_name")] public string CustomerFirstName { get; set; }
        [JsonProperty("customer_last_name")] public string CustomerLastName { get; set; }
        [JsonProperty("shipping_method")] public string ShippingMethod { get; set; }
        [JsonProperty("shipping_title")] public string ShippingTitle { get; set; }
        [JsonProperty("payment_title")] public string PaymentTitle { get; set; }
        [JsonProperty("shipping_description")] public string ShippingDescription { get; set; }
        /// <summary>
        /// CouponCode is typed object, so whatever JSON value arrives is held without conversion,
        /// and callers must check its runtime type.
        /// </summary>
        [JsonProperty("coupon_code")] public object CouponCode { get; set; }
        [JsonProperty("is_gift")] public bool IsGift { get; set; }
        /// <summary>
        /// Item counts are declared decimal, so a fractional JSON number is accepted as it is.
        /// </summary>
        [JsonProperty("total_item_count")] public decimal TotalItemCount { get; set; }
        [JsonProperty("total_qty_ordered")] public decimal TotalQtyOrdered { get; set; }
        [JsonProperty("base_currency_code")] public string BaseCurrencyCode { get; set; }
        [JsonProperty("channel_currency_code")] public string ChannelCurrencyCode { get; set; }
        [JsonProperty("order_currency_code")] public string OrderCurrencyCode { get; set; }
        /// <summary>
        /// Every money block from here follows the same pattern of value, invoiced and refunded,
        /// each with a Formated and a base_ form. The Formated strings are server display text and
        /// are not recomputed, so changing a decimal leaves its string twin stale.
        /// </summary>
        [JsonProperty("grand_total")] public decimal GrandTotal { get; set; }
        [JsonProperty("formated_grand_total")] public string FormatedGrandTotal { get; set; }
        [JsonProperty("base_grand_total")] public decimal BaseGrandTotal { get; set; }
        [JsonProperty("formated_base_grand_total")] public string FormatedBaseGrandTotal { get; set; }
        [JsonProperty("grand_total_invoiced")] public decimal GrandTotalInvoiced { get; set; }
        [JsonProperty("formated_grand_total_invoiced")] public string FormatedGrandTotalInvoiced { get; set; }
        [JsonProperty("base_grand_total_invoiced")] public decimal BaseGrandTotalInvoiced { get; set; }
        [JsonProperty("formated_base_grand_total_invoiced")] public string FormatedBaseGrandTotalInvoiced { get; set; }
        [JsonProperty("grand_total_refunded")] public decimal GrandTotalRefunded { get; set; }
        [JsonProperty("formated_grand_total_refunded")] public string FormatedGrandTotalRefunded { get; set; }
        [JsonProperty("base_grand_total_refunded")] public decimal BaseGrandTotalRefunded { get; set; }
        [JsonProperty("formated_base_grand_total_refunded")] public string FormatedBaseGrandTotalRefunded { get; set; }
        [JsonProperty("sub_total")] public decimal SubTotal { get; set; }
        [JsonProperty("formated_sub_total")] public string FormatedSubTotal { get; set; }
        [JsonProperty("base_sub_total")] public decimal BaseSubTotal { get; set; }
        [JsonProperty("formated_base_sub_total")] public string FormatedBaseSubTotal { get; set; }
        [JsonProperty("sub_total_invoiced")] public decimal SubTotalInvoiced { get; set; }
        [JsonProperty("formated_sub_total_invoiced")] public string FormatedSubTotalInvoiced { get; set; }
        [JsonProperty("base_sub_total_invoiced")] public decimal BaseSubTotalInvoiced { get; set; }
        [JsonProperty("formated_base_sub_total_invoiced")] public string FormatedBaseSubTotalInvoiced { get; set; }
        [JsonProperty("sub_total_refunded")] public decimal SubTotalRefunded { get; set; }
        [JsonProperty("formated_sub_total_refunded")] public string FormatedSubTotalRefunded { get; set; }
        /// <summary>
        /// DiscountPercent has no formatted or base twin.
        /// </summary>
        [JsonProperty("discount_percent")] public decimal DiscountPercent { get; set; }
        [JsonProperty("discount_amount")] public decimal DiscountAmount { get; set; }
        [JsonProperty("formated_discount_amount")] public string FormatedDiscountAmount { get; set; }
        [JsonProperty("base_discount_amount")] public decimal BaseDiscountAmount { get; set; }
        [JsonProperty("formated_base_discount_amount")] public string FormatedBaseDiscountAmount { get; set; }
        [JsonProperty("discount_invoiced")] public decimal DiscountInvoiced { get; set; }
        [JsonProperty("formated_discount_invoiced")] public string FormatedDiscountInvoiced { get; set; }
        [JsonProperty("base_discount_invoiced")] public decimal BaseDiscountInvoiced { get; set; }
        [JsonProperty("formated_base_discount_invoiced")] public string FormatedBaseDiscountInvoiced { get; set; }
        [JsonProperty("discount_refunded")] public decimal DiscountRefunded { get; set; }
        [JsonProperty("formated_discount_refunded")] public string FormatedDiscountRefunded { get; set; }
        [JsonProperty("base_discount_refunded")] public decimal BaseDiscountRefunded { get; set; }
        [JsonProperty("formated_base_discount_refunded")] public string FormatedBaseDiscountRefunded { get; set; }
        [JsonProperty("tax_amount")] public decimal TaxAmount { get; set; }
        [JsonProperty("formated_tax_amount")] public string FormatedTaxAmount { get; set; }
        [JsonProperty("base_tax_amount")] public decimal BaseTaxAmount { get; set; }
        [JsonProperty("formated_base_tax_amount")] public string FormatedBaseTaxAmount { get; set; }
        [JsonProperty("tax_amount_invoiced")] public decimal TaxAmountInvoiced { get; set; }
        [JsonProperty("formated_tax_amount_invoiced")] public string FormatedTaxAmountInvoiced { get; set; }
        [JsonProperty("base_tax_amount_invoiced")] public decimal BaseTaxAmountInvoiced { get; set; }
        [JsonProperty("formated_base_tax_amount_invoiced")] public string FormatedBaseTaxAmountInvoiced { get; set; }
        [JsonProperty("tax_amount_refunded")] public decimal TaxAmountRefunded { get; set; }
        [JsonProperty("formated_tax_amount_refunded")] public string FormatedTaxAmountRefunded { get; set; }
        [JsonProperty("base_tax_amount_refunded")] public decimal BaseTaxAmountRefunded { get; set; }
        [JsonProperty("formated_base_tax_amount_refunded")] public string FormatedBaseTaxAmountRefunded { get; set; }
        [JsonProperty("shipping_amount")] public decimal ShippingAmount { get; set; }
        [JsonProperty("formated_shipping_amount")] public string FormatedShippingAmount { get; set; }
        [JsonProperty("base_shipping_amount")] public decimal BaseShippingAmount { get; set; }
        [JsonProperty("formated_base_shipping_amount")] public string FormatedBaseShippingAmount { get; set; }
        [JsonProperty("shipping_invoiced")] public decimal ShippingInvoiced { get; set; }
        [JsonProperty("formated_shipping_invoiced")] public string FormatedShippingInvoiced { get; set; }
        [JsonProperty("base_shipping_invoiced")] public decimal BaseShippingInvoiced { get; set; }
        [JsonProperty("formated_base_shipping_invoiced")] public string FormatedBaseShippingInvoiced { get; set; }
        [JsonProperty("shipping_refunded")] public decimal ShippingRefunded { get; set; }
        [JsonProperty("formated_shipping_refunded")] public string FormatedShippingRefunded { get; set; }
        [JsonProperty("base_shipping_refunded")] public decimal BaseShippingRefunded { get; set; }
        [JsonProperty("formated_base_shipping_refunded")] public string FormatedBaseShippingRefunded { get; set; }
        /// <summary>
        /// Channel and both addresses deserialize from nested JSON objects, and a missing key
        /// leaves them null. WpAddressBgAddressAdapter maps a null address to null.
        /// </summary>
        [JsonProperty("channel")] public BgChannel Channel { get; set; }
        [JsonProperty("shipping_address")] public BgAddress ShippingAddress { get; set; }
        [JsonProperty("billing_address")] public BgAddress BillingAddress { get; set; }
        [JsonProperty("items")] public IList<BgLineItem> LineItems { get; set; }
        /// <summary>
        /// Invoices and Shipments stay as untyped object lists, and this model never inspects them.
        /// </summary>
        [JsonProperty("invoices")] public IList<object> Invoices { get; set; }
        [JsonProperty("shipments")] public IList<object> Shipments { get; set; }
        /// <summary>
        /// These timestamps are non-nullable, so a missing key leaves default(DateTime).
        /// </summary>
        [JsonProperty("updated_at")] public DateTime UpdatedAt { get; set; }
        [JsonProperty("created_at")] public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Remark has no storage of its own: it reads and writes CheckoutAddOns["Remark"], and the
        /// ignore attributes stop LiteDB and Json.NET from writing it a second time. Setting "Leave
        /// at gate" stores an entry with Type "text" and that Value. Setting null keeps the old
        /// entry, and reading with no entry gives string.Empty.
        /// </summary>
        [BsonIgnore] [JsonIgnore] public string Remark
        {
            get => GetCheckoutAddOn(RemarkKey);
            set => SetCheckoutAddOn(RemarkKey, "text", value);
        }

        /// <summary>
        /// Every exception from the lookup is caught, so a null dictionary, a missing key or a null
        /// entry all give string.Empty. A stored Value that is itself null is returned as null.
        /// </summary>
        public string GetCheckoutAddOn(string key)
        {
            try
            {
                return CheckoutAddOns[key].Value;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Replaces any entry under key with a new one holding type and value. A null value is
        /// ignored and leaves the existing entry in place, but an empty string is stored. The
        /// dictionary is created on demand, because an assignment, including a null checkout_addons
        /// from JSON, can leave it null.
        /// </summary>
        public void SetCheckoutAddOn(string key, string type, string value)
        {
            if (value == null)
                return;
            
            if (CheckoutAddOns == null)
            {
                CheckoutAddOns = new Dictionary<string, BgCheckoutAddOn>();
            }

            CheckoutAddOns[key] = new BgCheckoutAddOn()
            {
                Type = type,
                Value = value,
            };
        }
        
        /// <summary>
        /// Returns the whole entry, Type included, not just its Value. A null or empty dictionary
        /// or a missing key gives null instead of throwing.
        /// </summary>
        public BgCheckoutAddOn GetImageCheckoutAddOn(string key)
        {
            if (CheckoutAddOns is null || CheckoutAddOns.Any(i => true) == false || CheckoutAddOns.ContainsKey(key) == false)
            {
                return null;
            }

            return CheckoutAddOns[key];

        }

        /// <summary>
        /// Stores the media's Id as text in Value and sets no Type, so GetCheckoutAddOn on the same
        /// key returns that text: a media with Id 42 gives "42". image must not be null, because
        /// its Id is read directly.
        /// </summary>
        public void SetImageCheckoutAddOn(string key, WpMedia image)
        {
            if (CheckoutAddOns == null)
            {
                CheckoutAddOns = new Dictionary<string, BgCheckoutAddOn>();
            }

            CheckoutAddOns[key] = new BgCheckoutAddOn()
            {
                Value = image.Id.ToString(),
            };
        }
        
        /// <summary>
        /// Starts as an empty dictionary, so a new order can be read before any add-on is set.
        /// Json.NET fills it from checkout_addons.
        /// </summary>
        [JsonProperty("checkout_addons")] public IDictionary<string, BgCheckoutAddOn> CheckoutAddOns { get; set; } = new Dictionary<string, BgCheckoutAddOn>();
    }
}
