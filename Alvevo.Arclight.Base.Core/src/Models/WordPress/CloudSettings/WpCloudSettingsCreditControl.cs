using System;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Credit Control Settings
    /// </summary>
    public class WpCloudSettingsCreditControl
    {
        /// <summary>
        /// */[doc->checkbox]
        /// [title->Credit Limit]
        /// [json=credit_limit]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("credit_limit")]
        public bool CreditLimit { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Credit Terms]
        /// [json=credit_terms]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("credit_terms")]
        public bool CreditTerms { get; set; }

        /// <summary>
        /// */[doc->checkbox]
        /// [title->Maximum Number of Outstanding Invoices]
        /// [json=maximum_number_of_outstanding_invoices]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("maximum_number_of_outstanding_invoices")]
        public bool MaximumNumberOfOutstandingInvoices { get; set; }

        /// <summary>
        /// */[doc->Default->action_block_cannot_create_order->action_show_warning_during_checkout->check_before_placing_order]
        /// [title->Action for When User's Credit Limit is Exceeded]
        /// [json=user_credit_limit_exceeded_action]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("user_credit_limit_exceeded_action")]
        public string UserCreditLimitExceededAction { get; set; }

        /// <summary>
        /// */[doc->textfield-3&default_val=<p style="font-style: font-weight: 500">Your credit limit has been exceeded. Please contact our customer support for assistance.</p><br /><p>Please <a href="https://link_to_your_customer_service_page_here" target="_blank">contact</a> us or you can call us at 111-222-3334</p>
        /// [title->Block Message (work with setting "Action for When User's Credit Limit is Exceeded" - action_block_cannot_create_order]
        /// [json=user_credit_limit_exceeded_block_message]]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("user_credit_limit_exceeded_block_message")]
        public string UserCreditLimitExceededBlockMessage { get; set; }

        /// <summary>
        /// */[doc->textfield-3&default_val=<p style="font-weight:normal">Please make payment before <span style="font-weight: 500">{RPACE date placeholder}</span> to maintain your excellent status. If you make any payment after this date, your credit may be on-hold and delay your chance to purchase from us. We truly value every customer and hope that this doesn't affect your commitment to supporting us.</p>
        /// [title->Warning Message (work with setting "Action for When User's Credit Limit is Exceeded" - action_show_warning_during_checkout)]
        /// [json=user_credit_limit_exceeded_warn_message]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("user_credit_limit_exceeded_warn_message")]
        public string UserCreditLimitExceededWarnMessage { get; set; }

        /// <summary>
        /// */[doc->textfield-3&default_val=<p>You seem to have insufficient prepaid credits to make this purchase.</p><br><p>Please topup some credits before placing this order.</p]
        /// [title->Error Message for Insufficient Prepaid Credits]
        /// [json=user_prepaid_credits_insufficient_message]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("user_prepaid_credits_insufficient_message")]
        public object UserPrepaidCreditsInsufficientMessage { get; set; }

        /// <summary>
        /// */[doc->azioned]
        /// [title->Order Status to Apply for When Warning Message (work with setting "Order Status to Apply When User's Credit Limit is Exceeded - action_show_warning_during_checkout)]
        /// [json=user_credit_limit_exceeded_warn_order_status]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("user_credit_limit_exceeded_warn_order_status")]
        public string UserCreditLimitExceededWarnOrderStatus { get; set; }
    }
}
