/*
 * Extends the base payment method with the create and update flows that reps use for delayed
 * payments, adding main-thread and navigation services. Subclasses build a NewPaymentParameter and
 * call CreateOrUpdateNewPaymentMethodAsync, which opens the new-payment screen on the main thread
 * and awaits its result. They then wrap the entered amount in a DocumentItemViewModel through
 * ToHaveDocumentItemViewModel.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public abstract class BaseRepDelayedPaymentMethod : BasePaymentMethod, IRepDelayedPaymentMethod
    {
        protected IMainThread MainThread { get; }
        protected IMvxNavigationService Navigation { get; }

        public BaseRepDelayedPaymentMethod(IAppConfigurationService appConfiguration, IMainThread mainThread, IMvxNavigationService navigation, ISettingsService settings) : base(appConfiguration, settings)
        {
            MainThread = mainThread;
            Navigation = navigation;
        }

        public abstract Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowAsync(decimal amount, string currencySymbol, DateTime? valueDate);

        public abstract Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowAsync(DocumentItemViewModel documentItem);

        /// <summary>
        /// Navigation is dispatched onto the main thread because it drives the UI; the result is
        /// whatever the screen closes with, and every subclass here treats null as the user
        /// cancelling.
        /// </summary>
        protected async Task<NewPaymentResult> CreateOrUpdateNewPaymentMethodAsync(NewPaymentParameter parameter)
            => await MainThread.InvokeOnMainThreadAsync(async () => await Navigation.Navigate<NewPaymentViewModel, NewPaymentParameter, NewPaymentResult>(parameter));

        /// <summary>
        /// Builds a new-payment item that is already selected and selectable and is owned by this
        /// method; Date is stamped with the current UTC time, while ValueDate keeps the caller's
        /// value, which may be null.
        /// </summary>
        protected DocumentItemViewModel ToHaveDocumentItemViewModel(decimal amount, string currencySymbol, DateTime? valueDate)
            => new DocumentItemViewModel
            {
                CanSelect = true,
                CurrencySymbol = currencySymbol,
                Date = DateTime.UtcNow,
                IsNewPayment = true,
                IsSelected = true,
                OutstandingAmount = amount,
                PaymentMethod = this,
                ValueDate = valueDate
            };
    }
}
