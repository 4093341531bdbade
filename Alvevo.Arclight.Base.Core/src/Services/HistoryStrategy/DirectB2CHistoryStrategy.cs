/*
 * A history strategy that adds nothing to DirectHistoryStrategy: it declares no members of its
 * own, so all of its behavior comes from the base class.
 */
using MvvmCross.Navigation;
using Alvevo.Arclight.Base.Core.Repositories;

namespace Alvevo.Arclight.Base.Core.Services.HistoryStrategy
{
    public class DirectB2CHistoryStrategy : DirectHistoryStrategy
    {
        /// <summary>
        /// Passes all ten services to the base constructor unchanged and in the same order, and the
        /// body is empty.
        /// </summary>
        public DirectB2CHistoryStrategy(
            ICheckoutAddonService checkoutAddonService,
            IMvxNavigationService navigation,
            IOrderRepository orderRepository,
            IOrderIntegrityService orderIntegrity,
            ISettingsService settings,
            ISessionService session,
            IUserRepository userRepository,
            IFilterService filterService,
            ITripService tripService,
            ITripAnnotationService tripAnnotationService
        ) : base(
            checkoutAddonService,
            navigation,
            orderRepository,
            orderIntegrity,
            settings,
            session,
            userRepository,
            filterService,
            tripService,
            tripAnnotationService
        ) { }
    }
}
