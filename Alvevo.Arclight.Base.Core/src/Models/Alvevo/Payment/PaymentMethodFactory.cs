/*
 * Discovers every IPaymentMethod implementation and builds one instance of each through the
 * MvvmCross IoC container on first use. Lookups and filtered lists are then answered from that
 * cached set. Because the instances are shared, each lookup calls InitializeParameters with the
 * given user before returning a method. That overwrites per-user state, such as a configured name,
 * for every holder of the instance. Lists put MangoCredit providers first and then sort by Name.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit;
using Alvevo.SharedLibrary.Utils;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class PaymentMethodFactory : IPaymentMethodFactory
    {
        private IList<IPaymentMethod> _allPaymentMethods;

        /// <summary>
        /// Built lazily once; later calls reuse the same instances for the factory's lifetime.
        /// </summary>
        private IList<IPaymentMethod> AllPaymentMethods => _allPaymentMethods ?? (_allPaymentMethods = GetAllPaymentMethods());

        private IList<IPaymentMethod> GetAllPaymentMethods()
        {
            return TypeUtil
                .GetImplementationTypes<IPaymentMethod>()
                .Select(t => (IPaymentMethod)Mvx.IoCProvider.IoCConstruct(t))
                .ToList();
        }

        public IPaymentMethod GetPaymentMethodFromSlug(string paymentMethodSlug, WpUser user = null)
        {
            // The slug comparison is exact; no match returns null and skips initialisation.
            var paymentMethod = AllPaymentMethods.FirstOrDefault(paymentMethod => paymentMethod.Slug == paymentMethodSlug);
            paymentMethod?.InitializeParameters(user);
            return paymentMethod;
        }

        public IList<IPaymentMethod> GetPaymentMethods(PaymentMode mode, WpUser user)
        {
            // OrderByDescending on a bool puts true first, so IMangoCreditProvider methods lead
            // and ties fall back to name order.
            var paymentMethods = AllPaymentMethods
                                 .OrderByDescending(paymentMethod => paymentMethod is IMangoCreditProvider)
                                 .ThenBy(paymentMethod => paymentMethod.Name)
                                 .ToList();

            var result = new List<IPaymentMethod>();
            foreach (var paymentMethod in paymentMethods)
            {
                if (!paymentMethod.IsAvailableFor(mode, user))
                {
                    continue;
                }

                paymentMethod.InitializeParameters(user);
                result.Add(paymentMethod);
            }

            return result;
        }

        public IList<IPaymentMethod> GetNoApprovalRequiredPaymentMethods(PaymentMode mode, WpUser user)
        {
            var paymentMethods = AllPaymentMethods
                                 .OrderByDescending(paymentMethod => paymentMethod is IMangoCreditProvider)
                                 .ThenBy(paymentMethod => paymentMethod.Name)
                                 .ToList();

            var result = new List<IPaymentMethod>();
            foreach (var paymentMethod in paymentMethods)
            {
                // Drops methods that need approval and those with their own payment flow, such as
                // DuitNow QR, leaving only ones that can be recorded directly.
                if (!paymentMethod.IsAvailableFor(mode, user) || paymentMethod.IsApprovalRequired() || paymentMethod.HasPaymentFlow)
                {
                    continue;
                }

                paymentMethod.InitializeParameters(user);
                result.Add(paymentMethod);
            }

            return result;
        }

        public IPaymentMethod GetPreferredPaymentMethod(PaymentMode mode, WpUser user)
        {
            // Takes the first available method in the same order, or null when nothing is
            // available for the mode and user.
            var result = GetPaymentMethods(mode, user)
                         .OrderByDescending(paymentMethod => paymentMethod is IMangoCreditProvider)
                         .ThenBy(paymentMethod => paymentMethod.Name)
                         .FirstOrDefault();

            return result;
        }

        public IPaymentMethod GetPaymentMethodFromName(string paymentMethodName, WpUser user = null)
        {
            // Matches the text against either Name or Slug through EqualsIgnoreCase, taking the
            // first hit in discovery order rather than sorted order.
            var paymentMethod = AllPaymentMethods.FirstOrDefault(paymentMethod => paymentMethod.Name.EqualsIgnoreCase(paymentMethodName) || paymentMethod.Slug.EqualsIgnoreCase(paymentMethodName));
            paymentMethod?.InitializeParameters(user);
            return paymentMethod;
        }
    }
}
