/*
 * Models one order-like document (a sales order, a payment, an invoice, a submission, or a coupon
 * redemption) that is read from and written to JSON with Newtonsoft and stored in LiteDB. A large
 * share of its typed properties keep no state of their own: they parse and format entries of the
 * CustomFields string dictionary through DictionaryParserUtil, keyed by the constants declared
 * first, so those values travel inside "custom_fields". Totals are built bottom-up from line,
 * shipping, insurance and fee lines and then discounts, and GetTotal picks which figure applies
 * from StatusSlug, DocumentTypeSlug and Id. The sign of Id separates orders the server has
 * committed from ones created locally, and members marked JsonIgnore hold app-side state that a
 * JSON round trip drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Utils;
using LiteDB;
using Newtonsoft.Json;
using Xamarin.Forms.StateSquid;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpOrder : ILiteObject, IOfflineable, IHistoryData
    {
        /// <summary>
        /// LiteDB expressions that GetIndexes registers, each under its own constant's name, so
        /// lowercase copies of the company name and document number strings can be indexed and
        /// searched.
        /// </summary>
        public const string CompanyNameLowerExpression = "LOWER($.User.BillingAddress.Company)";
        public const string DocumentNumbersStringLowerExpression = "LOWER($.DocumentNumbersString)";
        public const string ExternalDocumentNumbersStringLowerExpression = "LOWER($.ExternalDocumentNumberString)";

        public const string PendingOrdersDatabaseKey = "Pending";

        public const string DraftOrdersDatabaseKey = "Draft";

        public const string PickupShippingMethod = "Click and pick";
        public const string RemarkKey = "Remark";

        /// <summary>
        /// From here on, the key constants are the literal entry names inside CustomFields. The
        /// typed properties further down look values up by these exact strings, so editing a
        /// string's text stops the property from finding entries already stored or sent under the
        /// old text.
        /// </summary>
        public const string OrderSplitGroupKey = "Order Split Group";

        public const string FromBranchIdKey = "From Branch";

        public const string ToBranchIdKey = "To Branch";

        public const string CreatedByKey = "Created By";

        public const string InvoiceIdKey = "Invoice ID";

        public const string PaymentValueDateKey = "Payment Value Date";

        public const string OutstandingKey = "Outstanding";

        public const string PaymentAmountKey = "Payment Amount";

        public const string KnockedOffInvoiceIdsKey = "Knocked Off Invoice IDs";

        public const string KnockedOffInvoiceExternalDocumentNumbersKey = "Knocked Off Invoice External Document Numbers";

        public const string KnockedOffCreditNoteExternalDocumentNumbersKey = "Knocked Off Credit Note External Document Numbers";

        public const string KnockedOffInvoiceAmountsKey = "Knocked Off Invoice Amounts";

        public const string InvoiceEarlyPaymentDiscountsKey = "Invoice Early Payment Discounts";

        public const string ReferenceKey = "Reference";

        public const string PaymentMethodNameKey = "Payment Method";

        public const string PaymentMethodSlugKey = "Payment Method Slug";

        /// <summary>
        /// The stored key text differs from the constant names; only the string value matters when
        /// reading or writing CustomFields.
        /// </summary>
        public const string RazerTransactionAmountKey = "MOLPay Transaction Amount";

        public const string RazerTransactionChannelKey = "MOLPay Transaction Channel";

        public const string RazerTransactionDateTimeKey = "MOLPay Transaction Date/Time";

        public const string RazerTransactionIdKey = "MOLPay Transaction ID";

        public const string StockCountEventIdKey = "Stock Count Event ID";

        public const string MangoCreditRateKey = "Mango Credit Rate";

        public const string MangoCreditLimitAvailableKey = "Mango Credit Limit Available";

        public const string AgentCodeKey = "Agent Code";

        public const string AgentNameKey = "Agent Name";

        public const string SignatureUrlKey = "Signature URL";
        /// <summary>
        /// Private, so only FulfillerId reads and writes this entry.
        /// </summary>
        private const string FulfillerIdKey = "Fulfiller ID";

        public const string CreditNoteIdKey = "Credit Note ID";

        public const string TermsKey = "Terms";

        public const string UnappliedAmountKey = "Unapplied Amount";

        public const string ChequeDateKey = "Cheque Date";

        public const string ChequeNumberKey = "Cheque No";

        public const string KnockedOffCreditNoteIDsKey = "Knocked Off Credit Note IDs";

        public const string KnockedOffCreditNoteAmountsKey = "Knocked Off Credit Note Amounts";

        public const string TemporaryReceiptNumberKey = "Temporary Receipt No";

        public const string PaymentIdKey = "Payment ID";
        /// <summary>
        /// Private, so only PaymentRemark reads and writes this entry.
        /// </summary>
        private const string PaymentRemarkKey = "Payment Remark";

        public const string SalesOrderIdKey = "Sales Order ID";

        public const string DescriptionKey = "Description";

        public const string DocumentTotalKey = "Total";

        public const string PickupDateTimeKey = "Pickup Date/Time";

        public const string IsPickingCompletedKey = "Is Picking Completed";

        public const string PickedAtKey = "Picked At";

        public const string IsPackingCompletedKey = "Is Packing Completed";

        public const string DriverNameKey = "Driver Name";

        public const string DriverPhoneNumberKey = "Driver Phone Number";

        public const string EstimatedTimeOfArrivalKey = "ETA";

        public const string TrackingUrlKey = "Tracking URL";

        public const string VehicleNumberKey = "Vehicle Number";

        public const string BonusLinkNumberKey = "Bonuslink number";

        public const string TripIDKey = "Trip ID";

        public const string TripStartDateTimeKey = "Trip Start Date/Time";

        public const string PickedUpByIdKey = "Picked Up By ID";

        /// <summary>
        /// Starts as an empty dictionary so a new order can use the custom-field properties and
        /// DoesCustomFieldExistWithThisKey before any JSON has filled it.
        /// </summary>
        [JsonProperty("custom_fields")]
        public IDictionary<string, string> CustomFields { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Newtonsoft uses this public parameterless constructor when deserializing. Because
        /// DocumentType has no setter, every deserialized or cloned order reports Order, even when
        /// it began as a redemption.
        /// </summary>
        public WpOrder()
        {
            DocumentType =  DocumentTypeEnum.Order;
        }

        /// <summary>
        /// Builds a display row for a coupon redemption rather than a real order. The Id comes from
        /// the caller, CreatedAt comes from the coupon's UsedAt, and the billing company field
        /// holds the customer's name with tier. Status is worked out last because
        /// GetDefaultStatusFromOrder receives this partly built object, so StatusSlug and
        /// DocumentType must already be set.
        /// </summary>
        public WpOrder(int id, ConsumerRedeemedCouponItem redeemedCoupon)
        {
            DocumentType = DocumentTypeEnum.Redemption;
            
            RedeemedCoupon = redeemedCoupon;
            
            var status = redeemedCoupon?.Status ?? string.Empty;
            var customerWithTierName = redeemedCoupon?.GetFullNameAndTier() ?? string.Empty;

            Id = id;
            CreatedAt = redeemedCoupon.UsedAt;
            BillingAddress = new WpAddress { Company = customerWithTierName };
            StatusSlug = status;
            Status = WpOrderStatuses.GetDefaultStatusFromOrder(this);
        }

        [JsonIgnore]
        public DateTime LastUpdateForPagination { get; set; }

        [JsonIgnore]
        public bool IsSubmissionFailed { get; set; }

        [JsonIgnore]
        public string OfflineableDisplayName => AppResource.Order;

        /// <summary>
        /// A null string makes the lifted comparison null &gt; 0 evaluate to false, so both null
        /// and "" give false.
        /// </summary>
        [JsonIgnore]
        public bool HasExternalDocumentNumber => ExternalDocumentNumber?.Length > 0;

        [JsonIgnore]
        public string OfflineableDisplayDetails
        {
            get { return $"{Status} {CurrencyUtil.GetValueWithCurrency(GetTotal(), CurrencySymbol)} {User?.CompanyName}"; }
            set { }
        }

        [JsonIgnore]
        public DateTime OfflineableTimestamp { get; set; }

        [JsonIgnore]
        public string SubmissionErrorMessage { get; set; }

        [JsonProperty("last_update")]
        public string LastUpdate { get; set; }

        [JsonProperty("billing_address")]
        public WpAddress BillingAddress { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }

        [JsonProperty("shipping_address")]
        public WpAddress ShippingAddress { get; set; }

        [JsonProperty("delivery_date")]
        public DateTime? DeliveryDate { get; set; }

        [JsonProperty("delivered_at")]
        public DateTime? DeliveredAt { get; set; }

        [JsonProperty("delivered_by")]
        public int? DeliveredBy { get; set; }

        [JsonProperty("delivered_by_name")]
        public string DeliveredByName { get; set; }

        [JsonProperty("external_document_number")]
        public string ExternalDocumentNumber { get; set; }

        [JsonProperty("paying_for")]
        public IList<WpPayingItem> PayingFor { get; set; }

        [JsonProperty("paying_with")]
        public IList<WpPayingItem> PayingWith { get; set; }

        /// <summary>
        /// The UTC and local variants are BsonIgnore and JsonIgnore, so they are recomputed on
        /// every read and never stored. For a value whose Kind is Unspecified, ToUniversalTime
        /// treats it as local time and ToLocalTime treats it as UTC.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public DateTime? DeliveryDateUtc => DeliveryDate?.ToUniversalTime();

        [BsonIgnore]
        [JsonIgnore]
        public DateTime? DeliveryDateLocalTime => DeliveryDate?.ToLocalTime();


        [BsonIgnore]
        [JsonIgnore]
        public DateTime? DeliveredAtUTC => DeliveredAt?.ToUniversalTime();

        [BsonIgnore]
        [JsonIgnore]
        public DateTime? DeliveredAtLocalTime => DeliveredAt?.ToLocalTime();

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("currency")]
        public string CurrencyCode { get; set; }

        [JsonProperty("fee_lines")]
        public IList<WpFeeLine> FeeLines { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        /// <summary>
        /// This is the LiteDB primary key, with automatic id generation turned off, so the caller
        /// must assign it. Locally created orders get a negative value from
        /// GenerateUniqueIdBasedOnCurrentTime.
        /// </summary>
        [BsonId(false)]
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// For example, Id 42 gives "WpOrder_42".
        /// </summary>
        [JsonIgnore]
        public string HistoryComboId => $"{nameof(WpOrder)}_{Id}";

        /// <summary>
        /// A string copy of Id, indexed in GetIndexes so text-based lookups by id can use an index.
        /// </summary>
        [JsonIgnore]
        public string IdString => Id.ToString();

        /// <summary>
        /// The serialized list, which may be null after deserialization; the rest of the class goes
        /// through LineItems.
        /// </summary>
        [JsonProperty("line_items")]
        public IList<WpLineItem> LineItemList { get; set; }

        /// <summary>
        /// The getter returns a fresh empty list when LineItemList is null but does not store it,
        /// so items added to that returned list are not kept. The setter turns null into an empty
        /// list, which means assigning through LineItems leaves LineItemList non-null.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public IList<WpLineItem> LineItems
        {
            get => LineItemList ?? new List<WpLineItem>();
            set => LineItemList = value ?? new List<WpLineItem>();
        }

        [JsonProperty("shipping_lines")]
        public IList<WpOrderFeeLine> ShippingLines { get; set; }

        [JsonProperty("insurance_lines")]
        public IList<WpOrderFeeLine> InsuranceLines { get; set; }

        [JsonProperty("shipping_methods")]
        public string ShippingMethod { get; set; }

        [JsonProperty("payment_details")]
        public object PaymentDetails { get; set; }

        [JsonProperty("status")]
        public string StatusSlug { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("customer")]
        public WpUser User { get; set; }

        [JsonProperty("customer_id")]
        public int? UserId { get; set; }

        [JsonProperty("checkout_add_ons")]
        public IDictionary<string, WpCheckoutAddOn> CheckoutAddOns { get; set; }

        [JsonProperty("discounts")]
        public IList<WpDiscount> Discounts { get; set; }

        [JsonProperty("pdf_url")]
        public string GenericPdfUrl { get; set; }

        [JsonProperty("invoice_file_url")]
        public string InvoiceFileUrl { get; set; }

        [JsonProperty("invoice_payment_details")]
        public WpInvoicePaymentDetail InvoicePaymentDetails { get; set; }

        [JsonProperty("attachments")]
        public IList<WpAttachment> Attachments { get; set; }

        [JsonProperty("pdf_template")]
        public WpCloudPdfTemplate PdfTemplateSelectedContents { get; set; }

        [JsonProperty("_calculate_shipping_fee")]
        public bool ToCalculateShippingFee { get; set; }

        [JsonProperty("to_overwrite_line_items")]
        public bool ToOverwriteLineItems { get; set; }

        [JsonProperty("coupon_lines")]
        public IList<WpCouponLineItem> CouponLineItems { get; set; }

        [JsonProperty("incoterm_type")]
        public string IncotermType { get; set; }

        [JsonProperty("incoterm_from")]
        public string IncotermFrom { get; set; }

        [JsonProperty("incoterm_to")]
        public string IncotermTo { get; set; }

        [JsonProperty("epod_bypass_remark")]
        public string EpodBypassRemark { get; set; }

        [JsonProperty("received_at")]
        public DateTime? ReceivedAt { get; set; }

        [JsonProperty("received_by")]
        public string ReceivedBy { get; set; }

        [JsonProperty("received_by_identification_number")]
        public string ReceivedByIdentificationNumber { get; set; }

        [JsonProperty("received_by_phone")]
        public string ReceivedByPhone { get; set; }

        [JsonProperty("received_at_longitude")]
        public double? ReceivedAtLongitude { get; set; }
        
        [JsonProperty("received_at_latitude")]
        public double? ReceivedAtLatitude { get; set; }
        
        [JsonIgnore]
        public ShippingMethodOption ShippingMethodType { get; set; }

        [JsonIgnore]
        public string AttachmentUrl => Attachments?.FirstOrDefault()?.Url;

        /// <summary>
        /// Picks the first attachment when it is not an image, then a non-blank GenericPdfUrl, then
        /// InvoiceFileUrl. For example, an attachment ending in ".pdf" wins, while one ending in
        /// ".png" falls through to GenericPdfUrl, or to InvoiceFileUrl when GenericPdfUrl is blank.
        /// </summary>
        [JsonIgnore]
        public string PdfUrl => IsAttachmentUrlValid ? AttachmentUrl : string.IsNullOrWhiteSpace(GenericPdfUrl) ? InvoiceFileUrl : GenericPdfUrl;

        [JsonIgnore]
        public bool HasPdfUrl => !string.IsNullOrWhiteSpace(PdfUrl);

        /// <summary>
        /// Only the first attachment is considered. It is valid when it is non-blank and does not
        /// end with one of the listed image extensions (compared case-insensitively), so "a.PDF" is
        /// valid and "a.JPG" is not. The test looks only at the string's end, so "a.png?x=1" counts
        /// as valid.
        /// </summary>
        [JsonIgnore]
        public bool IsAttachmentUrlValid
        {
            get
            {
                var attachmentUrl = AttachmentUrl;

                return !(string.IsNullOrWhiteSpace(attachmentUrl) ||
                         attachmentUrl.EndsWith(".apng", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".avif", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".gif", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".jfif", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".pjpeg", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".pjp", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) ||
                         attachmentUrl.EndsWith(".webp", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The LocalAnnotation members are excluded from JSON but still mapped by LiteDB. The app
        /// fills them locally, and DocumentNumbersString and ExternalDocumentNumberString are
        /// indexed and searched through the lowercase expressions above.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        public string CurrencySymbol { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public string DocumentNumbersString { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public string ExternalDocumentNumberString { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public string Status { get; set; }

        /// <summary>
        /// Resolves the display name for StatusSlug from the portal's custom statuses and falls
        /// back to the raw slug when none matches. It also caches the result in Status, which
        /// OfflineableDisplayDetails then shows. settingsPortal and its CustomOrderStatuses must be
        /// non-null.
        /// </summary>
        public string GetStatus(WpSettingsPortal settingsPortal)
        {
            var status = settingsPortal.CustomOrderStatuses
                .FirstOrDefault(s => s.Slug == StatusSlug)?.Name
                         ?? StatusSlug;

            Status = status;

            return Status;
        }

        [JsonIgnore]
        public Pickup PickupDetails { get; set; }

        [JsonIgnore]
        public bool IsAgentCodeVisible { get; set; }

        [JsonIgnore]
        public bool IsTransferStatusVisible { get; set; }

        [JsonIgnore]
        public bool IsPackStatusVisible { get; set; }

        [JsonIgnore]
        public bool IsPriceApprovalStatusVisible { get; set; }

        [JsonIgnore]
        public bool IsPendingPaymentApproval { get; set; }

        [JsonIgnore]
        public decimal PendingPaymentApprovalAmount { get; set; }

        [JsonIgnore]
        public string SelectedHistoryDocumentStatus { get; set; }

        [JsonIgnore]
        public string KnockedOffInvoiceStatusSlug { get; set; }

        [JsonIgnore]
        public bool IsProductLicenseExpired { get; set; }


        [JsonIgnore]
        public bool IsProductLicenseBlocked { get; set; }

        /// <summary>
        /// Sums line items, shipping and insurance (each including tax) plus fee lines (without
        /// tax). Example: a line item of 100 with 6 tax, shipping of 10 with 0.6 tax, and fees of 5
        /// give 121.6.
        /// </summary>
        private decimal GetSubtotal()
        {
            var lineItemsTotal = GetLineItemsTotalWithTax();
            var shippingLinesTotal = GetShippingLinesTotalWithTax();
            var insuranceLinesTotal = GetInsuranceLinesTotalWithTax();
            var feeLinesTotal = GetFeeLinesTotal();

            var total = lineItemsTotal + shippingLinesTotal + insuranceLinesTotal + feeLinesTotal;
            return total;
        }

        public decimal GetFeeLinesTotal()
        {
            // Fee lines contribute only Total; no tax is added for them here or in GetTotalTax.
            return FeeLines?.Sum(feeLine => feeLine.Total) ?? 0;
        }

        public decimal GetLineItemsTotalWithTax()
        {
            return LineItems?.Sum(lineItem => lineItem.Total + lineItem.TotalTax) ?? 0;
        }

        public decimal GetShippingLinesTotal()
        {
            return ShippingLines?.Sum(shippingLine => shippingLine.Total) ?? 0;
        }

        public decimal GetInsuranceLinesTotal()
        {
            return InsuranceLines?.Sum(insuranceLine => insuranceLine.Total) ?? 0;
        }

        public decimal GetShippingLinesTotalWithTax()
        {
            return ShippingLines?.Sum(shippingLine => shippingLine.Total + shippingLine.TotalTax) ?? 0;
        }

        public decimal GetInsuranceLinesTotalWithTax()
        {
            return InsuranceLines?.Sum(insuranceLine => insuranceLine.Total + insuranceLine.TotalTax) ?? 0;
        }

        /// <summary>
        /// Tax from line items, shipping and insurance together; GetTotalTaxOnly below covers line
        /// items alone.
        /// </summary>
        public decimal GetTotalTax()
        {
            var lineItemsTotalTax = LineItems?.Sum(lineItem => lineItem.TotalTax) ?? 0;
            var shippingLinesTotalTax = ShippingLines?.Sum(shippingLine => shippingLine.TotalTax) ?? 0;
            var insuranceLinesTotalTax = InsuranceLines?.Sum(insuranceLine => insuranceLine.TotalTax) ?? 0;

            var total = lineItemsTotalTax + shippingLinesTotalTax + insuranceLinesTotalTax;
            return total;
        }

        public decimal GetTotalTaxOnly()
        {
            return LineItems?.Sum(lineItem => lineItem.TotalTax) ?? 0;
        }

        public decimal GetShippingLinesTotalTax()
        {
            return ShippingLines?.Sum(shippingLine => shippingLine.TotalTax) ?? 0;
        }

        public decimal GetInsuranceLinesTotalTax()
        {
            return InsuranceLines?.Sum(insuranceLine => insuranceLine.TotalTax) ?? 0;
        }

        /// <summary>
        /// Returns the number of line items as a decimal, counting lines rather than quantities.
        /// </summary>
        public decimal GetLineItemsCount()
        {
            return LineItems?.Count ?? 0;
        }

        /// <summary>
        /// Adds up Quantity across all line items. Example: lines of 2 and 3 give 5, while
        /// GetLineItemsCount gives 2.
        /// </summary>
        public decimal GetTotalQuantity()
        {
            return LineItems?.Sum(i => i.Quantity) ?? 0;
        }
        [JsonProperty("points_earned")]
        public decimal? PointsEarned { get; set; }

        [JsonProperty("points_redeemed")]
        public decimal? PointsRedeemed { get; set; }

       
        /// <summary>
        /// True whenever the key is present, including when its stored value is empty.
        /// </summary>
        public bool DoesCustomFieldExistWithThisKey(string key)
        {
            return CustomFields.ContainsKey(key);
        }

        /// <summary>
        /// Each custom-field property like this one converts on every access between its typed
        /// value and the string stored under its key in CustomFields. The data therefore persists
        /// through "custom_fields" in JSON and inside the LiteDB document, even though the property
        /// itself is JsonIgnore.
        /// </summary>
        [JsonIgnore]
        public string OrderSplitGroup
        {
            get => DictionaryParserUtil.GetString(CustomFields, OrderSplitGroupKey);
            set => DictionaryParserUtil.SetString(CustomFields, OrderSplitGroupKey, value);
        }

        [JsonIgnore]
        public int FromBranchId
        {
            get => DictionaryParserUtil.GetInt(CustomFields, FromBranchIdKey);
            set => DictionaryParserUtil.SetInt(CustomFields, FromBranchIdKey, value);
        }

        [JsonIgnore]
        public int ToBranchId
        {
            get => DictionaryParserUtil.GetInt(CustomFields, ToBranchIdKey);
            set => DictionaryParserUtil.SetInt(CustomFields, ToBranchIdKey, value);
        }

        [JsonIgnore]
        public string CreatedBy
        {
            get => DictionaryParserUtil.GetString(CustomFields, CreatedByKey);
            set => DictionaryParserUtil.SetString(CustomFields, CreatedByKey, value);
        }

        [JsonIgnore]
        public string InvoiceId
        {
            get => DictionaryParserUtil.GetString(CustomFields, InvoiceIdKey);
            set => DictionaryParserUtil.SetString(CustomFields, InvoiceIdKey, value);
        }

        [JsonIgnore]
        public DateTime? PaymentValueDate
        {
            get => DictionaryParserUtil.GetDate(CustomFields, PaymentValueDateKey);
            set => DictionaryParserUtil.SetDate(CustomFields, PaymentValueDateKey, value);
        }

        [JsonIgnore]
        public decimal CustomFieldOutstanding
        {
            get => DictionaryParserUtil.GetDecimal(CustomFields, OutstandingKey);
            set => DictionaryParserUtil.SetDecimal(CustomFields, OutstandingKey, value);
        }

        [JsonIgnore]
        public decimal? OutstandingFromOfflineLocal { set; get; }

        /// <summary>
        /// The local value wins whenever it is non-null, including zero. Example: a local value of
        /// 0 with a custom field of 50 gives 0; only a null local value falls back to 50.
        /// </summary>
        [JsonIgnore]
        public decimal Outstanding => OutstandingFromOfflineLocal ?? CustomFieldOutstanding;

        [JsonIgnore]
        public decimal PaymentAmount
        {
            get => DictionaryParserUtil.GetDecimal(CustomFields, PaymentAmountKey);
            set => DictionaryParserUtil.SetDecimal(CustomFields, PaymentAmountKey, value);
        }

        /// <summary>
        /// Exposes the custom-field entry as a list of strings. The getter reads it as a
        /// comma-separated string.
        /// </summary>
        [JsonIgnore]
        public IList<string> KnockedOffInvoiceIds
        {
            get => DictionaryParserUtil.GetStringListFromCommaSeparatedString(CustomFields, KnockedOffInvoiceIdsKey);
            set => DictionaryParserUtil.SetStringList(CustomFields, KnockedOffInvoiceIdsKey, value);
        }

        [JsonIgnore]
        public IList<string> KnockedOffInvoiceExternalDocumentNumber
        {
            get => DictionaryParserUtil.GetStringListFromCommaSeparatedString(CustomFields,
                KnockedOffInvoiceExternalDocumentNumbersKey);
            set => DictionaryParserUtil.SetStringList(CustomFields, KnockedOffInvoiceExternalDocumentNumbersKey, value);
        }
        [JsonIgnore]
        public IList<string> KnockedOffCreditNoteExternalDocumentNumber
        {
            get => DictionaryParserUtil.GetStringListFromCommaSeparatedString(CustomFields,
                KnockedOffCreditNoteExternalDocumentNumbersKey);
            set => DictionaryParserUtil.SetStringList(CustomFields, KnockedOffCreditNoteExternalDocumentNumbersKey, value);
        }

        /// <summary>
        /// Exposes the custom-field entry as a list of decimals. The getter reads it as a
        /// comma-separated string.
        /// </summary>
        [JsonIgnore]
        public IList<decimal> KnockedOffInvoiceAmounts
        {
            get => DictionaryParserUtil.GetDecimalListFromCommaSeparatedString(CustomFields, KnockedOffInvoiceAmountsKey);
            set => DictionaryParserUtil.SetDecimalList(CustomFields, KnockedOffInvoiceAmountsKey, value);
        }

        [JsonIgnore]
        public IList<decimal> InvoiceEarlyPaymentDiscounts
        {
            get => DictionaryParserUtil.GetDecimalListFromCommaSeparatedString(CustomFields, InvoiceEarlyPaymentDiscountsKey);
            set => DictionaryParserUtil.SetDecimalList(CustomFields, InvoiceEarlyPaymentDiscountsKey, value);
        }

        /// <summary>
        /// These two split CreatedBy at its last pair of brackets, the counterpart of
        /// GetCreatedByString's "name (email)" layout. For "X (Y)", the email is Y and the name is
        /// the text before the bracket.
        /// </summary>
        [JsonIgnore]
        public string CreatedByEmail => CreatedBy?.GetContentsInLastSetOfBrackets();

        [JsonIgnore]
        public string CreatedByName => CreatedBy?.GetContentsBeforeLastSetOfBrackets();

        [JsonIgnore]
        public string Reference
        {
            get => DictionaryParserUtil.GetString(CustomFields, ReferenceKey);
            set => DictionaryParserUtil.SetString(CustomFields, ReferenceKey, value);
        }

        /// <summary>
        /// Worked example: a hash of 5 gives -6, and a hash of 0 or int.MinValue gives -1, so zero
        /// is never produced.
        /// </summary>
        public void GenerateUniqueIdBasedOnCurrentTime()
        {
            // Hashes the 64-bit UTC tick count down to an int. The result is always negative,
            // because IsCommittedOrder and IsPendingOrder classify the order by the
            // sign of Id.
            Id = -(DateTime.UtcNow.Ticks.GetHashCode() & int.MaxValue) - 1;
        }

        /// <summary>
        /// Stores a 10-character random string in the Reference custom field. GetIndexes indexes it
        /// under ReferenceKey, whose text equals the property name.
        /// </summary>
        public void GenerateUniqueReferenceRandomly()
        {
            Reference = StringUtil.GenerateRandomString(10);
        }

        /// <summary>
        /// user must be non-null. The layout "name (email)" is what CreatedByName and
        /// CreatedByEmail parse, and a name that itself contains brackets still splits at the last
        /// pair.
        /// </summary>
        public static string GetCreatedByString(WpUser user)
        {
            return user.GetFullName() + " (" + user.Email + ")";
        }

        [JsonIgnore]
        public string PaymentMethodName
        {
            get => DictionaryParserUtil.GetString(CustomFields, PaymentMethodNameKey);
            set => DictionaryParserUtil.SetString(CustomFields, PaymentMethodNameKey, value);
        }

        [JsonIgnore]
        public string PaymentMethodSlug
        {
            get => DictionaryParserUtil.GetString(CustomFields, PaymentMethodSlugKey);
            set => DictionaryParserUtil.SetString(CustomFields, PaymentMethodSlugKey, value);
        }

        [JsonIgnore]
        public decimal RazerTransactionAmount
        {
            get => DictionaryParserUtil.GetDecimal(CustomFields, RazerTransactionAmountKey);
            set => DictionaryParserUtil.SetDecimal(CustomFields, RazerTransactionAmountKey, value);
        }

        [JsonIgnore]
        public string RazerTransactionChannel
        {
            get => DictionaryParserUtil.GetString(CustomFields, RazerTransactionChannelKey);
            set => DictionaryParserUtil.SetString(CustomFields, RazerTransactionChannelKey, value);
        }

        [JsonIgnore]
        public DateTime? RazerTransactionDateTime
        {
            get => DictionaryParserUtil.GetDateTime(CustomFields, RazerTransactionDateTimeKey);
            set => DictionaryParserUtil.SetDateTime(CustomFields, RazerTransactionDateTimeKey, value);
        }

        [JsonIgnore]
        public int RazerTransactionId
        {
            get => DictionaryParserUtil.GetInt(CustomFields, RazerTransactionIdKey);
            set => DictionaryParserUtil.SetInt(CustomFields, RazerTransactionIdKey, value);
        }

        [JsonIgnore]
        [BsonIgnore]
        public int StockCountEventId
        {
            get => DictionaryParserUtil.GetInt(CustomFields, StockCountEventIdKey);
            set => DictionaryParserUtil.SetInt(CustomFields, StockCountEventIdKey, value);
        }

        [JsonIgnore]
        public decimal MangoCreditRate
        {
            get => DictionaryParserUtil.GetDecimal(CustomFields, MangoCreditRateKey);
            set => DictionaryParserUtil.SetDecimal(CustomFields, MangoCreditRateKey, value);
        }
        
        [JsonIgnore]
        public decimal MangoCreditLimitAvailable
        {
            get => DictionaryParserUtil.GetDecimal(CustomFields, MangoCreditLimitAvailableKey);
            set => DictionaryParserUtil.SetDecimal(CustomFields, MangoCreditLimitAvailableKey, value);
        }

        [JsonIgnore]
        public string AgentCode
        {
            get => DictionaryParserUtil.GetString(CustomFields, AgentCodeKey);
            set => DictionaryParserUtil.SetString(CustomFields, AgentCodeKey, value);
        }

        [JsonIgnore]
        public string AgentName
        {
            get => DictionaryParserUtil.GetString(CustomFields, AgentNameKey);
            set => DictionaryParserUtil.SetString(CustomFields, AgentNameKey, value);
        }

        [JsonIgnore]
        public string SignatureUrl
        {
            get => DictionaryParserUtil.GetString(CustomFields, SignatureUrlKey);
            set => DictionaryParserUtil.SetString(CustomFields, SignatureUrlKey, value);
        }
        /// <summary>
        /// Read as a nullable int, so a missing entry comes back as null rather than a default
        /// number.
        /// </summary>
        [JsonIgnore]
        public int? FulfillerId
        {
            get => DictionaryParserUtil.GetNullableInt(CustomFields, FulfillerIdKey);
            set => DictionaryParserUtil.SetInt(CustomFields, FulfillerIdKey, value);
        }
        [JsonIgnore]
        public string FulfillerName
        {
            // The key here is the property name "FulfillerName" itself, not a constant, so
            // renaming the property changes which entry is read.
            get => DictionaryParserUtil.GetString(CustomFields, nameof(FulfillerName));
            set => DictionaryParserUtil.SetString(CustomFields, nameof(FulfillerName), value);
        }
        /// <summary>
        /// Id 0 is neither committed nor pending. A negative Id counts as pending only while
        /// IsDraftOrder is false; IsDraftOrder is set by callers and is not serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsCommittedOrder => Id > 0;

        [JsonIgnore]
        public bool IsPendingOrder => Id < 0 && !IsDraftOrder;

        [JsonIgnore]
        public bool IsDraftOrder { set; get; }

        /// <summary>
        /// Tests whether the entry exists and parses, which the int-typed StockCountEventId getter
        /// cannot tell apart from a missing entry. StockCountEventId is BsonIgnore, but its value
        /// still persists inside CustomFields.
        /// </summary>
        [JsonIgnore]
        public bool HasStockCountEventId =>
            DictionaryParserUtil.GetNullableInt(CustomFields, StockCountEventIdKey) != null;

        /// <summary>
        /// Copies by JSON round trip, so only serialized members carry over, custom fields among
        /// them. Every JsonIgnore member (Status, CurrencySymbol, IsDraftOrder, the local
        /// overrides, the trip fields and RedeemedCoupon) comes back at its default, and
        /// DocumentType comes back as Order.
        /// </summary>
        public WpOrder Clone()
        {
            var jsonString = JsonConvert.SerializeObject(this);
            var clonedOrder = JsonConvert.DeserializeObject<WpOrder>(jsonString);
            return clonedOrder;
        }

        [JsonProperty("action_owner")]
        public string ActionOwner { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        /// <summary>
        /// Applies discounts in list order to a running total, so percentages compound on what
        /// remains. Example: a subtotal of 200 with [10%, total 20] gives 180 and then 160, while
        /// [total 20, 10%] gives 180 and then 162. Type matching is case-sensitive, and other types
        /// are skipped.
        /// </summary>
        public decimal GetTotalAfterDiscount()
        {
            var result = GetSubtotal();
            if (Discounts != null)
            {
                foreach (var discount in Discounts)
                {
                    if (discount.Type == "percentage")
                    {
                        decimal percentage = discount.Value;
                        decimal discountAmount = result * percentage / 100;
                        result -= discountAmount;
                    }
                    else if (discount.Type == "total")
                    {
                        decimal totalDiscount = discount.Value;
                        result -= totalDiscount;
                    }
                }
            }

            return result;
        }
        [JsonProperty("document_date")]
        public DateTime? DocumentDate { get; set; }

        [JsonProperty("document_number")]
        public string DocumentNumber { get; set; }

        [JsonProperty("document_type")]
        public string DocumentTypeSlug { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public decimal PaidAmount { get; set; }

        [JsonIgnore]
        [LocalAnnotation]

        public bool IsFromPerformV2TripDeliveryTask { get; set; } = false;

        [JsonIgnore]
        [LocalAnnotation]
        public global::Alvevo.Arclight.Base.Core.Models.Tasks.DeliveryTask TripTask { get; internal set; }

        [JsonIgnore]
        [LocalAnnotation]
        public DateTime? TripStartedScheduledDate { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public bool ShouldDocumentAppearInTripDocumentViews { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public string TripDriverName { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public string TripDriverEmail { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public int TripOfDay { get; set; }

        [JsonProperty("price_approval_status")]
        public PriceApprovalStatusModel PriceApprovalStatus { get; set; }

        [JsonProperty("is_fully_transferred")]
        public bool IsFullyTransferred { get; set; }

        /// <summary>
        /// The top-level "reference" JSON field, kept separate from the Reference custom field;
        /// setting one does not change the other.
        /// </summary>
        [JsonProperty("reference")]
        public string NonCustomFieldReference { get; set; }

        [JsonIgnore]
        public string CreditNoteId
        {
            get => DictionaryParserUtil.GetString(CustomFields, CreditNoteIdKey);
            set => DictionaryParserUtil.SetString(CustomFields, CreditNoteIdKey, value);
        }

        [JsonIgnore]
        public int Terms
        {
            get => DictionaryParserUtil.GetInt(CustomFields, TermsKey);
            set => DictionaryParserUtil.SetInt(CustomFields, TermsKey, value);
        }

        [JsonIgnore]
        public decimal CustomFieldUnappliedAmount
        {
            get => DictionaryParserUtil.GetDecimal(CustomFields, UnappliedAmountKey);
            set => DictionaryParserUtil.SetDecimal(CustomFields, UnappliedAmountKey, value);
        }

        [JsonIgnore]
        public decimal? UnappliedAmountFromOfflineLocal { set; get; }

        /// <summary>
        /// Same precedence as Outstanding: a non-null local value, even 0, hides the custom field.
        /// </summary>
        [JsonIgnore]
        public decimal UnappliedAmount => UnappliedAmountFromOfflineLocal ?? CustomFieldUnappliedAmount;

        [JsonIgnore]
        public DateTime? ChequeDate
        {
            get => DictionaryParserUtil.GetDate(CustomFields, ChequeDateKey);
            set => DictionaryParserUtil.SetDate(CustomFields, ChequeDateKey, value);
        }

        [JsonIgnore]
        public string ChequeNumber
        {
            get => DictionaryParserUtil.GetString(CustomFields, ChequeNumberKey);
            set => DictionaryParserUtil.SetString(CustomFields, ChequeNumberKey, value);
        }

        [JsonIgnore]
        public IList<string> KnockedOffCreditNoteIds
        {
            get => DictionaryParserUtil.GetStringListFromCommaSeparatedString(CustomFields,
                KnockedOffCreditNoteIDsKey);
            set => DictionaryParserUtil.SetStringList(CustomFields, KnockedOffCreditNoteIDsKey, value);
        }

        [JsonIgnore]
        public IList<decimal> KnockedOffCreditNoteAmounts
        {
            get => DictionaryParserUtil.GetDecimalListFromCommaSeparatedString(CustomFields,
                KnockedOffCreditNoteAmountsKey);
            set => DictionaryParserUtil.SetDecimalList(CustomFields, KnockedOffCreditNoteAmountsKey, value);
        }

        [JsonIgnore]
        public string TemporaryReceiptNumber
        {
            get => DictionaryParserUtil.GetString(CustomFields, TemporaryReceiptNumberKey);
            set => DictionaryParserUtil.SetString(CustomFields, TemporaryReceiptNumberKey, value);
        }

        [JsonIgnore]
        public string PaymentId
        {
            get => DictionaryParserUtil.GetString(CustomFields, PaymentIdKey);
            set => DictionaryParserUtil.SetString(CustomFields, PaymentIdKey, value);
        }

        [JsonIgnore]
        public string PaymentRemark
        {
            get => DictionaryParserUtil.GetString(CustomFields, PaymentRemarkKey);
            set => DictionaryParserUtil.SetString(CustomFields, PaymentRemarkKey, value);
        }

        /// <summary>
        /// Formats with AppResource.OrderDateFormat after converting to local time; a value with
        /// Unspecified Kind is treated as UTC by ToLocalTime.
        /// </summary>
        public string GetCreatedAtDateTimeString()
        {
            return CreatedAt.ToLocalTime().ToString(AppResource.OrderDateFormat);
        }

        public string GetUpdatedAtDateTimeString()
        {
            return UpdatedAt.ToLocalTime().ToString(AppResource.OrderDateFormat);
        }

        /// <summary>
        /// Returns an empty string when the order has not been packed.
        /// </summary>
        public string GetPackedAtDateTimeString()
        {
            return PackedAt != null ? PackedAt.Value.ToLocalTime().ToString(AppResource.OrderDateFormat) : string.Empty;
        }

        [JsonIgnore]
        public string SalesOrderId
        {
            get => DictionaryParserUtil.GetString(CustomFields, SalesOrderIdKey);
            set => DictionaryParserUtil.SetString(CustomFields, SalesOrderIdKey, value);
        }

        [JsonIgnore]
        public string Description
        {
            get => DictionaryParserUtil.GetString(CustomFields, DescriptionKey);
            set => DictionaryParserUtil.SetString(CustomFields, DescriptionKey, value);
        }

        [JsonIgnore]
        public decimal DocumentTotal
        {
            get => DictionaryParserUtil.GetDecimal(CustomFields, DocumentTotalKey);
            set => DictionaryParserUtil.SetDecimal(CustomFields, DocumentTotalKey, value);
        }

        [JsonIgnore]
        public DateTime? PickupDateTime
        {
            get => DictionaryParserUtil.GetDateTime(CustomFields, PickupDateTimeKey);
            set => DictionaryParserUtil.SetDateTime(CustomFields, PickupDateTimeKey, value);
        }

        /// <summary>
        /// The setter reads value.Value, so assigning null throws InvalidOperationException instead
        /// of clearing the entry; IsPackingCompleted behaves the same way.
        /// </summary>
        [JsonIgnore]
        public bool? IsPickingCompleted
        {
            get => DictionaryParserUtil.GetBool(CustomFields, IsPickingCompletedKey);
            set => DictionaryParserUtil.SetBool(CustomFields, IsPickingCompletedKey, value.Value);
        }

        [JsonIgnore]
        public DateTime? PickedAt
        {
            get => DictionaryParserUtil.GetDateTime(CustomFields, PickedAtKey);
            set => DictionaryParserUtil.SetDateTime(CustomFields, PickedAtKey, value);
        }

        [JsonIgnore]
        public bool? IsPackingCompleted
        {
            get => DictionaryParserUtil.GetBool(CustomFields, IsPackingCompletedKey);
            set => DictionaryParserUtil.SetBool(CustomFields, IsPackingCompletedKey, value.Value);
        }

        [JsonProperty("packed_at")]
        public DateTime? PackedAt { get; set; }

        [JsonProperty("packed_by")]
        public int? PackedBy { get; set; }

        [JsonProperty("packed_by_name")]
        public string PackedByName { get; set; }

        /// <summary>
        /// A getter-only property with JsonProperty is written into outgoing JSON but ignored when
        /// reading, and is always recomputed from PackedBy.
        /// </summary>
        [JsonProperty("is_packed")]
        public bool IsPacked => PackedBy != null;

        /// <summary>
        /// Checks run in a fixed priority order: payment slugs return PaymentAmount, document slugs
        /// return DocumentTotal, then submissions, then redemption, then the discounted subtotal.
        /// For example, a payment slug returns PaymentAmount even when line items exist. Reordering
        /// the checks changes the total for any slug that matches more than one of them.
        /// </summary>
        public decimal GetTotal()
        {
            if (WpOrderStatuses.PaymentAndLoanPaymentStatusSlugs.Contains(StatusSlug))
            {
                return PaymentAmount;
            }

            if (WpOrderStatuses.DocumentStatusSlugs.Contains(StatusSlug))
            {
                return DocumentTotal;
            }

            if (IsSubmission)
            {
                // Locally created submissions (Id of 0 or less) total line-item Total without tax.
                // Committed ones total line-item points instead.
                return Id <= 0 ? GetSumOfTotalFromLineItems() : GetSumOfTotalPointsFromLineItems();
            }

            if (IsRedeemMode())
            {
                return PointsRedeemed ?? 0;
            }

            return GetTotalAfterDiscount();
        }

        /// <summary>
        /// An ordinal, case-sensitive substring test, so any slug containing "redemption" matches
        /// and "Redemption" does not.
        /// </summary>
        private bool IsRedeemMode()
        {
            return !string.IsNullOrEmpty(StatusSlug) && StatusSlug.Contains("redemption");
        }

        /// <summary>
        /// Excludes tax, unlike GetLineItemsTotalWithTax.
        /// </summary>
        private decimal GetSumOfTotalFromLineItems()
        {
            return LineItems.Sum(i => i.Total);
        }

        /// <summary>
        /// Checks DocumentTypeSlug first, then StatusSlug, each case-insensitively against the same
        /// slug list. A null slug becomes "", which matches only if the list contains an empty
        /// entry.
        /// </summary>
        [JsonIgnore]
        public bool IsSubmission
        {
            get
            {
                var documentTypeSlug = DocumentTypeSlug ?? "";
                if (WpOrderStatuses.SubmissionStatusSlugs.Any(i =>
                        documentTypeSlug.Equals(i, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
                var statusSlug = StatusSlug ?? "";
                return WpOrderStatuses.SubmissionStatusSlugs.Any(i =>
                    statusSlug.Equals(i, StringComparison.OrdinalIgnoreCase));
            }
        }

        #region Custom fields

        [JsonIgnore]
        public string DriverName
        {
            get => DictionaryParserUtil.GetString(CustomFields, DriverNameKey);
            set => DictionaryParserUtil.SetString(CustomFields, DriverNameKey, value);
        }

        [JsonIgnore]
        public string DriverPhoneNumber
        {
            get => DictionaryParserUtil.GetString(CustomFields, DriverPhoneNumberKey);
            set => DictionaryParserUtil.SetString(CustomFields, DriverPhoneNumberKey, value);
        }

        [JsonIgnore]
        public DateTime? EstimatedTimeOfArrival
        {
            get => DictionaryParserUtil.GetDateTime(CustomFields, EstimatedTimeOfArrivalKey);
            set => DictionaryParserUtil.SetDateTime(CustomFields, EstimatedTimeOfArrivalKey, value);
        }

        [JsonIgnore]
        public string TrackingUrl
        {
            get => DictionaryParserUtil.GetString(CustomFields, TrackingUrlKey);
            set => DictionaryParserUtil.SetString(CustomFields, TrackingUrlKey, value);
        }

        [JsonIgnore]
        public string VehicleNumber
        {
            get => DictionaryParserUtil.GetString(CustomFields, VehicleNumberKey);
            set => DictionaryParserUtil.SetString(CustomFields, VehicleNumberKey, value);
        }
        [JsonIgnore]
        public string BonusLinkNumber
        {
            get => DictionaryParserUtil.GetString(CustomFields, BonusLinkNumberKey);
            set => DictionaryParserUtil.SetString(CustomFields, BonusLinkNumberKey, value);
        }
        [JsonIgnore]
        public string TripID
        {
            get => DictionaryParserUtil.GetString(CustomFields, TripIDKey);
            set => DictionaryParserUtil.SetString(CustomFields, TripIDKey, value);
        }
        [JsonIgnore]
        public string TripStartDateTime
        {
            get => DictionaryParserUtil.GetString(CustomFields, TripStartDateTimeKey);
            set => DictionaryParserUtil.SetString(CustomFields, TripStartDateTimeKey, value);
        }
        [JsonIgnore]
        public int PickedUpById
        {
            get => DictionaryParserUtil.GetInt(CustomFields, PickedUpByIdKey);
            set => DictionaryParserUtil.SetInt(CustomFields, PickedUpByIdKey, value);
        }
        #endregion

        [JsonIgnore]
        public bool? IsCreating { get; set; }

        /// <summary>
        /// Exposes Id, boxed, as the key for the LiteDB helpers.
        /// </summary>
        [JsonIgnore]
        public object LiteDbId => Id;

        /// <summary>
        /// Set only by the redemption constructor and null on every other order, which the coupon
        /// flags handle through the null-conditional Status read.
        /// </summary>
        [JsonIgnore]
        public ConsumerRedeemedCouponItem RedeemedCoupon { get; }

        [JsonIgnore]
        public DocumentTypeEnum DocumentType { get; }

        [JsonIgnore]
        public bool IsCouponExpired => IsCouponStatusEquals("expired");

        [JsonIgnore]
        public bool IsCouponRedeemed => IsCouponStatusEquals("redeemed");

        [JsonIgnore]
        public bool IsCouponUsed => IsCouponStatusEquals("used");

        private bool IsCouponStatusEquals(string compared) => StringUtil.Trim(RedeemedCoupon?.Status).EqualsIgnoreCase(compared);
        
        /// <summary>
        /// Builds a new array on each call. The first three entries are named after the expression
        /// constants and index those lowercase expressions, while the rest index a single member by
        /// name. ReferenceKey's text matches the Reference property name.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return new[]
            {
                new LiteIndex(nameof(CompanyNameLowerExpression), CompanyNameLowerExpression),
                new LiteIndex(nameof(DocumentNumbersStringLowerExpression), DocumentNumbersStringLowerExpression),
                new LiteIndex(nameof(ExternalDocumentNumbersStringLowerExpression), ExternalDocumentNumbersStringLowerExpression),
                new LiteIndex(nameof(CreatedAt)),
                new LiteIndex(nameof(CreditNoteId)),
                new LiteIndex(nameof(DocumentNumbersString)),
                new LiteIndex(nameof(ExternalDocumentNumberString)),
                new LiteIndex(nameof(IdString)),
                new LiteIndex(nameof(InvoiceId)),
                new LiteIndex(ReferenceKey),
                new LiteIndex(nameof(StatusSlug)),
                new LiteIndex(nameof(UserId)),
                new LiteIndex(nameof(FulfillerId)),
                new LiteIndex(nameof(TemporaryReceiptNumber)),
            };
        }

        /// <summary>
        /// Uses GetTotalPoints on each line. GetTotal relies on this for committed submissions.
        /// </summary>
        public decimal GetSumOfTotalPointsFromLineItems()
        {
            return LineItems?.Sum(i => i.GetTotalPoints()) ?? 0;
        }

        public decimal GetPointsEarned()
        {
            return PointsEarned ?? 0;
        }

        /// <summary>
        /// A plain membership test of StatusSlug in the invoice-related slug set, which is
        /// case-sensitive if that set compares strings by default.
        /// </summary>
        public bool IsInvoice()
        {
            return WpOrderStatuses.InvoiceRelatedStatusSlugs.Contains(StatusSlug);
        }

        public bool IsQuantityBackorderValidatorBypass { get; set; }
    }
}
