/*
 * Offers DuitNow QR as a payment method with its own interactive flow. ExecutePaymentFlowAsync
 * adds the configured surcharge to the order total, rounds the sum to two decimals, navigates to
 * the DuitNow payment view model and maps the status it returns to a transaction result.
 * GetCharges reads the rate string from cloud payment settings on every call, so a changed setting
 * applies without re-initialising. GetDuitNowQrCodeUrl builds the portal address for a given
 * order, amount and token.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.Utils;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class DuitNowPaymentMethod : BasePaymentMethod
    {
        private IMvxNavigationService Navigation { get; }

        public DuitNowPaymentMethod(
            IAppConfigurationService appConfiguration,
            ISettingsService settings,
            IMvxNavigationService navigation
            ) : base(appConfiguration, settings)
        {
            Navigation = navigation;
        }

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.DuitNowQRLogo.svg";

        public override string Name => "DuitNow QR";

        public override string Slug => "duitnowqr";

        public override bool HasPaymentFlow => true;

        public override void InitializeParameters(WpUser user)
        {
        }

        public override async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder order)
        {
            var total = order.GetTotal();
            // Math.Round uses banker's rounding by default, so a total of 100.125 becomes 100.12
            // while 100.135 becomes 100.14.
            var parameter = new DuitNowPaymentParameter
            {
                Order = order,
                Amount = System.Math.Round(GetOutstandingTotalIncludingCharges(total), 2)
            };

            var result = await Navigation.Navigate<DuitNowPaymentViewModel, DuitNowPaymentParameter, TransactionStatus>(parameter);
            // Only Successful and Failed map directly; any other returned status is reported as a
            // cancellation.
            return result switch
            {
                TransactionStatus.Successful => TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order),
                TransactionStatus.Failed => TransactionResult<WpOrder>.GetFailedTransactionResult(),
                _ => TransactionResult<WpOrder>.GetCancelledTransactionResult()
            };
        }

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            // Mode and user are ignored, so availability depends solely on this cloud setting.
            return Settings.CloudSettings.SettingsPayment.EnableDuitnowPaymentMethod;
        }

        public override decimal GetCharges(decimal amount)
        {
            // A rate ending in % is a percentage of the amount, otherwise it is a flat fee: for
            // 200.00 outstanding, "1.5%" gives 3.00 and "0.50" gives 0.50.
            var charges = (Settings.CloudSettings.SettingsPayment.DuitnowPaymentMethodRate ?? string.Empty).Trim();
            if (charges.EndsWith("%"))
            {
                var rate = DecimalUtil.Parse(charges.Replace("%", string.Empty));
                return amount * rate / 100;
            }
            else
            {
                return DecimalUtil.Parse(charges);
            }
        }

        private decimal GetOutstandingTotalIncludingCharges(decimal totalOutstanding)
        {
            var charges = GetCharges(totalOutstanding);
            return totalOutstanding + charges;
        }

        /// <summary>
        /// The amount is formatted into the query string with the invariant culture, and the token is
        /// appended URL-encoded.
        /// </summary>
        internal static string GetDuitNowQrCodeUrl(Supplier supplier, WpOrder order, decimal amount, string token)
        {
            // A null token is sent as an empty value, since Uri.EscapeDataString rejects null.
            return $"{supplier.PortalSiteDomainUrl}/payment/duitnow_qr?paymentId={order.Id}&amount={amount.ToString(System.Globalization.CultureInfo.InvariantCulture)}&_client_token={System.Uri.EscapeDataString(token ?? string.Empty)}";
        }
    }
}
