/*
 * Hosts a MOLPay payment view for the Razer payment flow. When the view model is set, the page
 * turns the view model's initial payment details into MOLPay's parameter dictionary and builds the
 * MOLPay view with a platform asset path and a result callback. It then shows that view as the
 * page content. The JSON result MOLPay reports is deserialized and passed to the view model's
 * Complete.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Models.Razer;
using Alvevo.Arclight.Base.Core.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayPage : BaseContentPage<PayViewModel>
    {
        public PayPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // The asset path comes from the platform-specific MOLPayExtension registered with
            // DependencyService.
            var assetPath = DependencyService.Get<MOLPayExtension>().GetAssetPath();
            Dictionary<string, object> paymentDetailsDictionary = ToPaymentDetailsDictionary(ViewModel.InitialParameter);
            MOLPay molpay = new MOLPay(assetPath, paymentDetailsDictionary, MolpayCallback);

            // This replaces whatever content InitializeComponent loaded.
            this.Content = molpay;
        }

        private Dictionary<string, object> ToPaymentDetailsDictionary(RazerPaymentDetails paymentDetails)
        {
            // Currency and country are fixed; every other value is copied from the details. The
            // bill name loses its brackets, so "Ann (MY)" becomes "Ann MY", and a null name stays
            // null through the ?. operator.
            return new Dictionary<string, object>
            {
                ["mp_amount"] = paymentDetails.Amount,
                ["mp_username"] = paymentDetails.Username,
                ["mp_password"] = paymentDetails.Password,
                ["mp_merchant_ID"] = paymentDetails.MerchantId,
                ["mp_app_name"] = paymentDetails.AppName,
                ["mp_verification_key"] = paymentDetails.VerificationKey,
                ["mp_order_ID"] = paymentDetails.OrderId,
                ["mp_currency"] = "MYR",
                ["mp_country"] = "MY",
                ["mp_channel"] = paymentDetails.Channel,
                ["mp_bill_description"] = paymentDetails.BillDescription,

                // Remove brackets from username as billing name. Something like
                // "Name (MY)", making the real name can't be detected by Razer.
                ["mp_bill_name"] = paymentDetails.BillName?.Replace("(", string.Empty).Replace(")", string.Empty),

                ["mp_bill_email"] = paymentDetails.BillEmail,
                ["mp_bill_mobile"] = paymentDetails.BillMobile,
                ["mp_sandbox_mode"] = paymentDetails.IsSandboxMode
            };
        }

        /// <summary>
        /// MOLPay calls this with its result JSON, which is forwarded to the view model.
        /// </summary>
        private void MolpayCallback(string json)
        {
            RazerPaymentResult razerPaymentResult = ToRazerPaymentResult(json);
            ViewModel.Complete(razerPaymentResult);
        }

        private RazerPaymentResult ToRazerPaymentResult(string json)
        {
            // Malformed JSON makes this throw, and the exception leaves the callback.
            return JsonConvert.DeserializeObject<RazerPaymentResult>(json);
        }
    }
}
