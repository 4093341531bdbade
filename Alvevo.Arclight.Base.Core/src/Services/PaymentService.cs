/*
 * Assembles the payment methods offered for a mode and user, and resolves the method an existing
 * order was paid with. GetPaymentMethods joins the factory's methods with ones built from the
 * cloud settings. GetPaymentMethod reuses that list for payment slips, while other orders go to
 * the factory by slug and then by name. Payment link creation is passed straight to the fetch
 * service.
 */
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class PaymentService : IPaymentService
    {
        #region Fields

        /// <summary>
        /// _appConfiguration, _mainThread and _navigation are used only to construct the
        /// DelayedPaymentMethod instances for cloud entries; _settings also supplies the cloud list
        /// itself.
        /// </summary>
        private readonly IAppConfigurationService _appConfiguration;
        private readonly IFetchService _fetch;
        private readonly IMainThread _mainThread;
        private readonly IMvxNavigationService _navigation;
        private readonly IPaymentMethodFactory _paymentMethodFactory;
        private readonly ISettingsService _settings;

        #endregion

        #region Constructors

        public PaymentService(IAppConfigurationService appConfiguration,
                              IFetchService fetch,
                              IMainThread mainThread,
                              IMvxNavigationService navigation,
                              IPaymentMethodFactory paymentMethodFactory,
                              ISettingsService settings)
        {
            _appConfiguration = appConfiguration;
            _fetch = fetch;
            _mainThread = mainThread;
            _navigation = navigation;
            _paymentMethodFactory = paymentMethodFactory;
            _settings = settings;
        }

        #endregion

        #region Methods

        public async Task<string> GeneratePaymentLinkAsync(Supplier supplier, int selectedUser, WpGeneratePaymentLinkContainer payment)
        {
            return await _fetch.PostGeneratePaymentLinkAsync(supplier, selectedUser, payment);
        }

        public IList<IPaymentMethod> GetPaymentMethods(PaymentMode mode, WpUser user)
        {
            List<IPaymentMethod> allPaymentMethods = new List<IPaymentMethod>();

            IList<IPaymentMethod> offlinePaymentMethod = _paymentMethodFactory.GetPaymentMethods(mode, user);
            allPaymentMethods.AddRange(offlinePaymentMethod);

            // Any missing link in the settings chain yields no cloud methods, so the result then
            // holds only the factory's methods, which always come first in the list.
            IList<WpCloudPaymentMethod> cloudPaymentMethods = _settings?.CloudSettings?.Payment?.PaymentMethods ?? new List<WpCloudPaymentMethod>();
            IList<IPaymentMethod> cloudPaymentMethod = ToPaymentMethods(mode, user, cloudPaymentMethods);
            allPaymentMethods.AddRange(cloudPaymentMethod);

            return allPaymentMethods;
        }

        public IPaymentMethod GetPaymentMethod(WpOrder paymentOrder)
        {
            // orderPaymentSlug holds the order's PaymentMethodName and orderPaymentLabel its
            // PaymentMethodSlug; the slip check below tests the slug, and the match uses the name.
            var orderPaymentSlug = paymentOrder.PaymentMethodName;
            var orderPaymentLabel = paymentOrder?.PaymentMethodSlug ?? string.Empty;
            var user = paymentOrder.User;

            // for payment_slip cause payment slip has multi names (mode) and can't be read by slug and name
            if (orderPaymentLabel.Contains("payment_slip"))
            {
                var availablePaymentSlips = GetPaymentMethods(PaymentMode.Delayed, user);
                // Returns the first Delayed-mode method, in list order, whose Name is a substring
                // of the order's name, or null when none matches. For example, with methods named
                // Slip and Slip Express, an order named Slip Express matches whichever of the two
                // comes first.
                return availablePaymentSlips.FirstOrDefault(i => orderPaymentSlug.Contains(i.Name));
            }
            else
            {
                var paymentMethodBySlug = _paymentMethodFactory.GetPaymentMethodFromSlug(paymentOrder.PaymentMethodSlug, paymentOrder.User);
                // The name lookup is tried only when the slug lookup returns null.
                return paymentMethodBySlug ??
                       _paymentMethodFactory.GetPaymentMethodFromName(paymentOrder.PaymentMethodName, paymentOrder.User);
            }
        }

        private IList<IPaymentMethod> ToPaymentMethods(PaymentMode mode, WpUser user, IList<WpCloudPaymentMethod> cloudPaymentMethods)
        {
            var paymentMethods = new List<IPaymentMethod>();

            foreach (var cloudPaymentMethod in cloudPaymentMethods)
            {
                // A separate instance is built for every cloud entry and configured through
                // InitializeParameters with the user and that entry; an empty cloud list gives an
                // empty result.
                var paymentMethod = new DelayedPaymentMethod(_appConfiguration, _mainThread, _navigation, _settings);
                paymentMethod.InitializeParameters(user, cloudPaymentMethod);

                paymentMethods.Add(paymentMethod);
            }

            return paymentMethods;
        }

        #endregion
    }
}
