/*
 * Cheque payment, usable at checkout through ExecutePaymentFlowAsync and as a rep delayed payment
 * through the create and update flows. Every path opens the new-payment screen with the cheque
 * number, payment date and proof of payment all marked required. If the screen returns null, the
 * path stops with a failed result carrying an OperationCanceledException. At checkout the captured
 * date and number are written onto the order, and the proof image is attached through a checkout
 * addon service resolved from the IoC container. In the delayed flows the same values are copied
 * onto a DocumentItemViewModel. Availability and approval come from the ChequeDelayedPayment cloud
 * settings.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class ChequePaymentMethod : BaseRepDelayedPaymentMethod
    {
        public ChequePaymentMethod(IAppConfigurationService appConfiguration, Xamarin.Essentials.Interfaces.IMainThread mainThread, IMvxNavigationService navigation, ISettingsService settings) : base(appConfiguration, mainThread, navigation, settings)
        {
        }

        /// <summary>
        /// Taken from the resource string when the instance is constructed, so Description and
        /// HasDescription depend on that resource text.
        /// </summary>
        private string _description = AppResource.CaptureYourCheque;

        #region - IPaymentMethod implementation

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.Cheque.svg";

        public override string Name => AppResource.Cheque;

        public override string Slug => "cheque";

        public override bool HasPaymentFlow => false;

        public override string Description => _description;

        #endregion
        #region - Override(s)

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            // Same gate as cash: rep configuration and Delayed mode, with a missing
            // ChequeDelayedPayment setting treated as disabled.
            if (AppConfiguration.IsRep && mode == PaymentMode.Delayed)
                return PaymentSettings.ChequeDelayedPayment?.Enabled ?? false;

            return false;
        }

        /// <summary>
        /// A missing ChequeDelayedPayment setting means no approval is required.
        /// </summary>
        public override bool IsApprovalRequired()
            => PaymentSettings.ChequeDelayedPayment?.RequiresApproval ?? false;

        public override async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder order)
        {
            var result = await GetPaymentDetailsAsync(GetNewPaymentParameter(order));

            // On cancellation the order is returned untouched inside neither result; the failed
            // result carries null.
            if (result == null)
                return TransactionResult<WpOrder>.GetFailedTransactionResult(new OperationCanceledException(string.Empty), null);

            order.ChequeDate = result.PaymentDate;
            order.ChequeNumber = result.ChequeNumber;

            // Relies on the screen returning a proof image, which the parameter marks as required;
            // the path is read without a null check.
            var attachmentPath = result.ProofOfPaymentImageFile.Path;
            // The service is resolved inside a main-thread call, and the addon is then attached
            // after returning from it.
            var checkoutAddonService = await MainThread.InvokeOnMainThreadAsync(() => MvvmCross.Mvx.IoCProvider.Resolve<ICheckoutAddonService>());
            checkoutAddonService.SetPaymentProofImageAddon(order, attachmentPath);

            return TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order);
        }

        /// <summary>
        /// Virtual so subclasses can change what the screen asks for; the amount starts at the
        /// order total after discount and the date at today, and both can be edited.
        /// </summary>
        protected virtual NewPaymentParameter GetNewPaymentParameter(WpOrder order)
            => new NewPaymentParameter
            {
                Amount = order.GetTotalAfterDiscount(),
                CanModifyAmount = true,
                PaymentDate = DateTime.Today,
                IsPaymentDateRequired = true,
                IsChequePaymentMethod = true,
                IsChequeNumberRequired = true,
                IsProofOfPaymentRequired = true,
                Mode = Mode.Create
            };

        /// <summary>
        /// Opens the new-payment screen on the main thread and yields its result, which is null
        /// when the screen closes without one.
        /// </summary>
        private async Task<NewPaymentResult> GetPaymentDetailsAsync(NewPaymentParameter parameter)
            => await MainThread.InvokeOnMainThreadAsync(async () => await Navigation.Navigate<NewPaymentViewModel, NewPaymentParameter, NewPaymentResult>(parameter));

        public async override Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowAsync(decimal amount, string currencySymbol, DateTime? valueDate)
        {
            var result = await CreateOrUpdateNewPaymentMethodAsync(new NewPaymentParameter
            {
                Amount = amount,
                CanModifyAmount = true,
                PaymentDate = DateTime.Today,
                IsPaymentDateRequired = true,
                IsChequePaymentMethod = true,
                IsChequeNumberRequired = true,
                IsProofOfPaymentRequired = true,
                Mode = Mode.Create
            });

            if (result == null)
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new OperationCanceledException(string.Empty), null);

            // The item amount comes from the screen rather than the argument, because
            // CanModifyAmount lets the user change it; the cheque number is also used as the
            // item's display text.
            var item = ToHaveDocumentItemViewModel(result.Amount, currencySymbol, valueDate);
            item.PaymentDate = result.PaymentDate;
            item.ChequeNumber = result.ChequeNumber;
            item.DisplayDocumentDetails = result.ChequeNumber;
            item.ProofOfPaymentImageFile = result.ProofOfPaymentImageFile;

            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(item);
        }

        public async override Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowAsync(DocumentItemViewModel documentItem)
        {
            // Pre-fills the screen with the item's current values so the user edits them instead
            // of re-entering them; a missing payment date falls back to today.
            var parameter = new NewPaymentParameter
            {
                Amount = documentItem.OutstandingAmount,
                CanModifyAmount = true,

                PaymentDate = documentItem.PaymentDate ?? DateTime.Today,

                ChequeNumber = documentItem.ChequeNumber,

                IsChequePaymentMethod= true,

                IsPaymentDateRequired= true,
                IsChequeNumberRequired= true,
                IsProofOfPaymentRequired= true,

                ProofOfPaymentImageFile= documentItem.ProofOfPaymentImageFile,

                Mode = Mode.Update
            };

            var result = await CreateOrUpdateNewPaymentMethodAsync(parameter);

            if (result == null)
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new OperationCanceledException(string.Empty), null);

            // The captured values overwrite the item's fields on the same instance, which is then
            // returned.
            documentItem.OutstandingAmount = result.Amount;
            documentItem.PaymentDate = result.PaymentDate;
            documentItem.ChequeNumber = result.ChequeNumber;

            documentItem.ProofOfPaymentImageFile= result.ProofOfPaymentImageFile;

            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(documentItem);
        }

        #endregion
    }
}
