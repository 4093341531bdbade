/*
 * Holds two fixed lists of transaction validators and hands out the one that matches a cart name.
 * The lists are built once, through the MvvmCross IoC container, when the class is first used, so
 * the container must be able to resolve every validator's dependencies by then. Because the lists
 * are static, every caller shares the same validator instances.
 */
using System.Collections.Generic;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public static class ValidatorFactory
    {
        private static IList<ITransactionValidator> Validators { get; }
        private static IList<ITransactionValidator> SalesReturnValidators { get; }

        static ValidatorFactory()
        {
            // Callers receive the validators in the order written here.
            Validators = new List<ITransactionValidator>
                {
                    Mvx.IoCProvider.IoCConstruct<TotalAfterDiscountValidator>(),
                    Mvx.IoCProvider.IoCConstruct<CustomerSelectedValidator>(),
                    Mvx.IoCProvider.IoCConstruct<CustomerBlockValidator>(),
                    Mvx.IoCProvider.IoCConstruct<PaymentMethodValidator>(),
                    Mvx.IoCProvider.IoCConstruct<DeliveryAddressValidator>(),
                    Mvx.IoCProvider.IoCConstruct<PrepaidCreditsValidator>(),
                    Mvx.IoCProvider.IoCConstruct<ShippingMethodMinimumOrderValidator>(),
                    Mvx.IoCProvider.IoCConstruct<PickupDetailsValidator>(),
                    Mvx.IoCProvider.IoCConstruct<LineItemBatchNumberValidator>(),
                    Mvx.IoCProvider.IoCConstruct<RedeemPointsSuffiencyValidator>(),
                    Mvx.IoCProvider.IoCConstruct<CheckoutAddonValidator>(),
                    Mvx.IoCProvider.IoCConstruct<QuantityBackorderValidator>(),
                    Mvx.IoCProvider.IoCConstruct<Credit.CreditLimitValidator>(),
                    Mvx.IoCProvider.IoCConstruct<Credit.CreditTermValidator>(),
                    Mvx.IoCProvider.IoCConstruct<Credit.OutstandingInvoicesBlockValidator>(),
                    Mvx.IoCProvider.IoCConstruct<DocumentTransferValidator>(),
                    Mvx.IoCProvider.IoCConstruct<LineItemShippingAddressValidator>(),
                    Mvx.IoCProvider.IoCConstruct<ProductLicenseValidator>(),
                    Mvx.IoCProvider.IoCConstruct<ProductSplitGroupValidator>(),
                    Mvx.IoCProvider.IoCConstruct<CouponValidator>(),
                    Mvx.IoCProvider.IoCConstruct<ProductVisibilityValidator>(),
                    Mvx.IoCProvider.IoCConstruct<LineItemQuantityValidator>(),
                };

            // The SalesReturn cart gets only these three validators; SalesReturnValidator's own
            // ShouldRun also checks the cart name and the validation mode.
            SalesReturnValidators = new List<ITransactionValidator>
                {
                    Mvx.IoCProvider.IoCConstruct<CustomerSelectedValidator>(),
                    Mvx.IoCProvider.IoCConstruct<CheckoutAddonValidator>(),
                    Mvx.IoCProvider.IoCConstruct<SalesReturnValidator>(),
                };
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so any other name, including null, gets the
        /// general list. The same list instances are returned every time, so any change a caller
        /// makes to a list is seen by later callers.
        /// </summary>
        public static IList<ITransactionValidator> GetValidators(string cartName)
        {
            if (cartName == "SalesReturn")
            {
                return SalesReturnValidators;
            }
            return Validators;
        }
    }
}
