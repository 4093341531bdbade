using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Utils;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Payment Settings
    /// </summary>
    public class WpCloudSettingsPayment
    {
        /// <summary>
        /// */[doc->checkbox]
        /// [title->Require Customers to Make Payment when Placing Order]
        /// [json=enable_payment]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_payment")]
        public bool EnablePromptPayment { get; set; }

        /// <summary>
        /// Maps "skip_pending_status". When the key is absent, Newtonsoft leaves the default false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("skip_pending_status")]
        public bool SkipPendingStatus { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Credit Card Payment Method]
        /// [json=enable_credit_card_payment_method]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_credit_card_payment_method")]
        public bool EnableCreditCardPaymentMethod { get; set; }

        /// <summary>
        /// Early Payment Discount Schemes
        /// </summary>
        [Newtonsoft.Json.JsonProperty("early_payment_discount_schemes")]
        public IList<WpCloudSettingsPaymentDiscountScheme> EarlyPaymentDiscountSchemes { get; set; }
        

        /// <summary>
        /// */[doc->textfield]
        /// [title->Credit Card Payment Method Rate (e.g. "2.5%", "RM5")]
        /// [json=credit_card_payment_method_rate]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("credit_card_payment_method_rate")]
        public string CreditCardPaymentMethodRate { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Credit Terms Payment Method]
        /// [json=enable_credit_terms_payment_method]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_credit_terms_payment_method")]
        public bool EnableCreditTermsPaymentMethod { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable FPX Selection for Submerchants]
        /// [json=enable_submerchant_fpx_payment_method]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_submerchant_fpx_payment_method")]
        public bool EnableSubmerchantFpxPaymentMethod { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->FPX Payment Method Rate (e.g. "2.5%", "RM5")]
        /// [json=submerchant_fpx_payment_method_rate]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("submerchant_fpx_payment_method_rate")]
        public string SubmerchantFpxPaymentMethodRate { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable FPX Corporate Selection for Submerchants]
        /// [json=enable_submerchant_corporate_fpx_payment_method]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_submerchant_corporate_fpx_payment_method")]
        public bool EnableSubmerchantCorporateFpxPaymentMethod { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Corporate FPX Payment Method Rate (e.g. "2.5%", "RM5")]
        /// [json=submerchant_corporate_fpx_payment_method_rate]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("submerchant_corporate_fpx_payment_method_rate")]
        public string SubmerchantCorporateFpxPaymentMethodRate { get; set; }
        

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Prepaid Credits Payment Method]
        /// [json=enable_prepaid_credits_payment_method]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_prepaid_credits_payment_method")]
        public bool EnablePrepaidCreditsPaymentMethod { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Personalised Payment (TR-1)]
        /// [json=enable_personalised_payment]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_personalised_payment")]
        public bool EnablePersonalisedPayment { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Delayed Payment]
        /// [json=enable_invoice_payment]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_invoice_payment")]
        public bool EnableDelayedPayment { get; set; }

        
        /// <summary>
        /// Delayed-payment method settings for cash. Each of the following properties maps a
        /// separate "*_invoice_payment" key to its own WpCloudPaymentMethod, and any of them is
        /// null when its key is absent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cash_invoice_payment")]
        public WpCloudPaymentMethod CashDelayedPayment { get; set; }

        
        [Newtonsoft.Json.JsonProperty("cheque_invoice_payment")]
        public WpCloudPaymentMethod ChequeDelayedPayment { get; set; }

        
        [Newtonsoft.Json.JsonProperty("interbank_giro_invoice_payment")]
        public WpCloudPaymentMethod InterbankGiroDelayedPayment { get; set; }

        
        [Newtonsoft.Json.JsonProperty("ewallet_invoice_payment")]
        public WpCloudPaymentMethod EWalletDelayedPayment { get; set; }

        
        [Newtonsoft.Json.JsonProperty("voucher_invoice_payment")]
        public WpCloudPaymentMethod VoucherDelayedPayment { get; set; }

        
        /// <summary>
        /// The JSON key uses the "molpay" prefix while the property uses Razer. Keep the
        /// JsonProperty name as it is, or deserialisation will stop filling this property.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("molpay_invoice_payment")]
        public WpCloudPaymentMethod RazerDelayedPayment { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Approval Request for Delayed Payments Only for Credit Notes]
        /// [json=enable_invoice_payment_credit_notes_only_approval_request]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_invoice_payment_credit_notes_only_approval_request")]
        public bool EnableInvoicePaymentCreditNotesOnlyApprovalRequest { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Receipt Number Format]
        /// [json=temporary_receipt_number_format]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("temporary_receipt_number_format")]
        public string TemporaryReceiptNumberFormat { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Invoice Number Format]
        /// [json=invoice_number_format]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("invoice_number_format")]
        public string InvoiceNumberFormat { get; set; }
         

        /// <summary>
        /// */[doc->textfield]
        ///  [title->Credit Notes Number Format]
        ///  [json=credit_note_number_format]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("credit_note_number_format")]
        public string CreditNoteNumberFormat { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Required Proof of Payment Checkout Addon Key (e.g. "invoice_payment_payment_proof")]
        /// [json=invoice_payment_proof_checkout_addon_key]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("invoice_payment_proof_checkout_addon_key")]
        public string DelayedPaymentProofCheckoutAddonKey { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Merchant ID for Payment Sites]
        /// [json=molpay_merchant_id]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("molpay_merchant_id")]
        public string RazerMerchantId { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Application Name]
        /// [json=molpay_application_name]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("molpay_application_name")]
        public string RazerApplicationName { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Username for Payment Sites]
        /// [json=molpay_username]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("molpay_username")]
        public string RazerUsername { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Password for Payment Sites]
        /// [json=molpay_password]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("molpay_password")]
        public string RazerPassword { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Verification Key For `skey` Verification]
        /// [json=molpay_verification_key]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("molpay_verification_key")]
        public string RazerVerificationKey { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Payment Method]
        /// [json=enable_molpay_pay_later_payment_method]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_molpay_pay_later_payment_method")]
        public bool EnablePayLaterPaymentMethod { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Payment Method Name]
        /// [json=molpay_pay_later_payment_method_name]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("molpay_pay_later_payment_method_name")]
        public string PayLaterPaymentMethodName { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Waive Processing Fee for Website Payments]
        /// [json=enable_waive_molpay_processing_fee]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_waive_molpay_processing_fee")]
        public bool EnableWaiveRazerProcessingFee { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Sandbox Mode]
        /// [json=enable_sandbox_mode]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_sandbox_mode")]
        public bool EnableSandboxMode { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Mango Credit Payment]
        /// [json=enable_mango_credit_payment]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_mango_credit_payment")]
        public bool EnableMangoCreditPayment { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->Merchant ID]
        /// [json=mango_credit_merchant_id]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("mango_credit_merchant_id")]
        public string MangoCreditMerchantId { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->API Password]
        /// [json=mango_credit_api_password]]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("mango_credit_api_password")]
        public string MangoCreditApiPassword { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->API URL Base]
        /// [json=mango_credit_api_url_base]]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("mango_credit_api_url_base")]
        public string MangoCreditApiUrlBase { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->API Version (Default 1.39)]
        /// [json=mango_credit_api_version]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("mango_credit_api_version")]
        public string MangoCreditApiVersion { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable Card Security Code Input]
        /// [json=enable_mango_credit_security_code_input]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_mango_credit_security_code_input")]
        public bool EnableMangoCreditSecurityCodeInput { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable GrabFinance]
        /// [json=enable_mango_credit_grabfinance]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_mango_credit_grabfinance")]
        public WpCloudAppToShow EnableMangoCreditGrabfinance { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable BoostPay]
        /// [json=enable_mango_credit_boost]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_mango_credit_boost")]
        public WpCloudAppToShow EnableMangoCreditBoost { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Enable DuitNow QR Payment Method]
        /// [json=enable_duitnow_payment_method]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_duitnow_payment_method")]
        public bool EnableDuitnowPaymentMethod { get; set; }

        /// <summary>
        /// */[doc->textfield]
        /// [title->DuitNow QR Payment Method Rate (e.g. "2.5%", "RM5")]
        /// [json=duitnow_payment_method_rate]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("duitnow_payment_method_rate")]
        public string DuitnowPaymentMethodRate { get; set; }

        /// <summary>
        ///  */ [doc->checkbox]
        /// [title->Enable application-based document number generation]
        /// [json=enable_app_document_number_generation]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_app_document_number_generation")]
        public bool EnableAppDocumentNumberGeneration { get; set; }

        /// <summary>
        /// Credit Note Statuses that Can Be Knocked off
        /// </summary>
        [Newtonsoft.Json.JsonProperty("credit_note_statuses_that_can_be_knocked_off")]
        public IList<string> CreditNoteStatusesThatCanBeKnockedOff { get; set; }

        /// <summary>
        /// Invoice Statuses that Can Be Knocked off"
        /// </summary>
        [Newtonsoft.Json.JsonProperty("invoice_statuses_that_can_be_knocked_off")]
        public IList<string> InvoiceStatusesThatCanBeKnockedOff { get; set; }


        /// <summary>
        /// SalesRep Visibility Toggle
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_sales_rep_visibility_toggle")]
        public bool EnableSalesRepVisibilityToggle { get; set; }

        /// <summary>
        /// Display invoices which are awaiting for approval of setting payment through paper checks
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_pending_approval_details")]
        public bool ShowPendingApprovalDetails { get; set; }

        /// <summary>
        /// Maps "enable_ageing_report_generate_from_api", which defaults to false when the key is
        /// absent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_ageing_report_generate_from_api")]
        public bool EnableAgeingReportGenerateFromApi { get; set; }
        /// <summary>
        /// Returns the configured credit-note statuses. When the list is null or empty, returns a
        /// new list holding only "credit-note", so callers always get at least one status.
        /// </summary>
        public IList<string> GetCreditNotesThatCanBeKnockedOffStatuses() {
            if (!CreditNoteStatusesThatCanBeKnockedOff.IsNullOrEmpty())
            {
                return CreditNoteStatusesThatCanBeKnockedOff;
            }
            // A fresh list is built on each call, so changes a caller makes to it never touch the
            // settings.
            return new List<string> { "credit-note" };
        }
        /// <summary>
        /// Returns the configured invoice statuses. When the list is null or empty, falls back to
        /// "invoice" and "proforma-invoice".
        /// </summary>
        public IList<string> GetInvoiceStatusesThatCanBeKnockedOffStatuses()
        {
            if (!InvoiceStatusesThatCanBeKnockedOff.IsNullOrEmpty())
            {
                return InvoiceStatusesThatCanBeKnockedOff;
            }
            return new List<string> { "invoice", "proforma-invoice" };
        }
    }



    /// <summary>
    /// One early-payment discount scheme. DiscountSchemeType is compared against the two constants
    /// below, and PriceTags holds the price tags the scheme is tied to.
    /// </summary>
    public class WpCloudSettingsPaymentDiscountScheme
    {
        public const string WithinNdaysSinceInvoiceDate = "within_n_days_since_invoice_date";
        /// <summary>
        /// Variant of the n-days rule whose deadline is rounded to the end of the month. The string
        /// must match the "type" value sent in the JSON exactly.
        /// </summary>
        public const string WithinNdaysSinceInvoiceDateRoundedToEndOfMonth = "within_n_days_since_invoice_date_rounded_to_end_of_month";
        
        [Newtonsoft.Json.JsonProperty("price_tags")]
        public IList<string> PriceTags { get; set; }
            
        [Newtonsoft.Json.JsonProperty("type")]
        public string DiscountSchemeType { get; set; }

        [Newtonsoft.Json.JsonProperty("discounts")]
        public IList<WpCloudSettingsPaymentDiscountSchemeItems> DiscountsItems { get; set; }
    }

    /// <summary>
    /// One tier of a scheme: pay within Days to earn DiscountString. Both fields come from JSON.
    /// IsApplied, IsValid and PayBeforeDateTime are runtime state only and are never serialised.
    /// </summary>
    public class WpCloudSettingsPaymentDiscountSchemeItems {
        [Newtonsoft.Json.JsonProperty("days")]
        public int Days { get; set; }

        [Newtonsoft.Json.JsonProperty("discount")]
        public string DiscountString { get; set; }

        /// <summary>
        /// Derived value; JsonIgnore keeps it out of the payload in both directions.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public decimal DiscountValue {
            get {
                // Strips every "%" before parsing, so "2.5%" becomes 2.5 and "5" stays 5. The
                // value is treated as a plain number, not as a fraction. Regex.Replace throws on a
                // null DiscountString, so the "discount" key must always be present.
                string discount = Regex.Replace(DiscountString, "%", string.Empty);
                decimal? decimalDiscount = DecimalUtil.Parse(discount, 0m);

                // DecimalUtil.Parse is given 0 as its fallback, and the null check adds a second
                // guard, so the result is never null.
                return decimalDiscount ?? 0;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsApplied { get; set; }
        
        [Newtonsoft.Json.JsonIgnore]
        public bool IsValid { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public DateTime PayBeforeDateTime { get; set; }

    }
    
}
