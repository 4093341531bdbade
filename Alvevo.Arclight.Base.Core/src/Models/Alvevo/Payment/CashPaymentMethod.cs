/*
 * Cash payment for rep delayed payments, with no checkout payment flow. It is offered only to reps
 * in Delayed mode when the cash cloud setting enables it, and the same setting decides whether
 * approval is needed. Creating an entry opens no screen and returns a selected item straight away.
 * Updating opens the new-payment screen in Update mode, so only the amount can change.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class CashPaymentMethod : BaseRepDelayedPaymentMethod
    {
        public CashPaymentMethod(IAppConfigurationService appConfiguration, Xamarin.Essentials.Interfaces.IMainThread mainThread, IMvxNavigationService navigation, ISettingsService settings) : base(appConfiguration, mainThread, navigation, settings)
        {
        }

        #region - IPaymentMethod implementation

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.Cash.svg";

        public override string Name => AppResource.Cash;

        public override string Slug => "cash";

        public override bool HasPaymentFlow => false;

        #endregion
        #region - Override(s)

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            // Both conditions must hold; a missing CashDelayedPayment setting counts as disabled,
            // and any other mode or a non-rep configuration gives false.
            if (AppConfiguration.IsRep && mode == PaymentMode.Delayed)
                return PaymentSettings.CashDelayedPayment?.Enabled ?? false;

            return false;
        }

        /// <summary>
        /// A missing CashDelayedPayment setting means no approval is required.
        /// </summary>
        public override bool IsApprovalRequired()
            => PaymentSettings.CashDelayedPayment?.RequiresApproval ?? false;

        /// <summary>
        /// No input is collected, so the caller's amount is used as it is.
        /// </summary>
        public override Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowAsync(decimal amount, string currencySymbol, DateTime? valueDate)
            => Task.FromResult(TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(ToHaveDocumentItemViewModel(amount, currencySymbol, valueDate)));

        public async override Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowAsync(DocumentItemViewModel documentItem)
        {
            var result = await CreateOrUpdateNewPaymentMethodAsync(new NewPaymentParameter { Amount = documentItem.OutstandingAmount, CanModifyAmount = true, Mode = Mode.Update });

            // A null result means the screen closed without a result; it is reported as a failed
            // result carrying an OperationCanceledException, and documentItem is left unchanged.
            if (result == null)
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new OperationCanceledException(string.Empty), null);

            // Only the amount is written back, and the same instance is returned, so callers
            // already holding the item see the change.
            documentItem.OutstandingAmount = result.Amount;

            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(documentItem);
        }

        #endregion
    }
}
