/*
 * Wraps IMvxNavigationService in extension methods that navigate to specific view models, building
 * each page's parameter object and deciding whether to pass the ClearNavigationStack presentation
 * value. Most return the bool from MvvmCross's Navigate. A few await a result the opened page
 * hands back (a location, a user or an int) and return it or reduce it to a bool. Order-detail
 * navigation chooses between two order view models, or none, from the order's document type and
 * submission flag. The home-page overloads choose a consumer or root home from the app type, and
 * several methods delegate to others in the class.
 */
using System;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ViewModels.Presenters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;

 /// <summary>
 /// Holds no state, so calls can come from any view model in any order; each method depends only on
 /// its arguments.
 /// </summary>
 public static class NavigationExtensions
    {
        public static async Task<bool> OpenStockItemAssemblyPageAsync(this IMvxNavigationService navigationService)
        {
            // Builds the cart parameter with a null first argument and the StockItemAssembly
            // inventory mode, so the manufacture page always opens in assembly mode.
            var param = new StockOperationCartParameter(null, InventoryMode.StockItemAssembly);
            return await navigationService.Navigate<ManufactureViewModel, StockOperationCartParameter>(param);
        }

        public static async Task<bool> OpenStockOperationSuccessPageAsync(this IMvxNavigationService navigationService, StockOperationCartParameter param)
        {
            return await navigationService.Navigate<SuccessfulStockOperationViewModel, StockOperationCartParameter>(param);
        }

        public static async Task<bool> GoToNewHomePageAsync(this IMvxNavigationService navigationService)
        {
            // The false flag passed here is the same one used by the AppType overloads when they
            // open the root page.
            var param = new RootViewModelParameter(false);
            return await navigationService.Navigate<RootViewModel, RootViewModelParameter>(param);
        }

        /// <summary>
        /// Awaits the navigation but discards its bool, unlike the AppType overload further down,
        /// which returns it.
        /// </summary>
        public static async Task GoToNewHomePageAndClearNavigationStackAsync(this IMvxNavigationService navigationService)
        {
            var param = new RootViewModelParameter(false);
            await navigationService.Navigate<RootViewModel, RootViewModelParameter>(param, Presentation.ClearNavigationStack);
        }


        public static async Task<bool> GoToSignInPageAsync(this IMvxNavigationService navigationService)
        {
            return await navigationService.Navigate<SignInViewModel>(Presentation.ClearNavigationStack);
        }

        public static async Task<bool> GoToOldSupplierPageAsync(this IMvxNavigationService navigationService)
        {
            return await navigationService.Navigate<SuppliersViewModel>(Presentation.ClearNavigationStack);
        }

        public static async Task GoToPaymentDetailPageAsync(this IMvxNavigationService navigationService, PaymentDetailsParameter param)
        {
            await navigationService.Navigate<PaymentDetailsViewModel, PaymentDetailsParameter>(param);
        }

        public static async Task<DestinationResult> OpenSelectLocationPageAsync(this IMvxNavigationService navigationService, LocationsParameter param)
        {
            // Uses the three-type-argument Navigate, so the task completes only when the
            // destinations page closes, yielding the DestinationResult it returned (or the type's
            // default if it closed without one).
            return await navigationService.Navigate<DestinationsViewModel, LocationsParameter, DestinationResult>(param);
        }

        internal static async Task<bool> OpenProductSelectionPageAsync(this IMvxNavigationService navigationService, CatalogParameter param)
        {
            // Waits for the catalog page to close and receive its nullable int result.
            var result = await navigationService.Navigate<ProductSelectionCatalogViewModel, CatalogParameter, int?>(param);
            // Reduces the result to a flag: a page closed with a value such as 3 gives true, while
            // a page closed without a result gives null and therefore false.
            return result != null;
        }

        internal static async Task<bool> GoToUserDetailPageAsync(this IMvxNavigationService navigationService, UserDetailsParameter parameter)
        {
            // Waits for the user details page to close before returning.
            var viewModelResult = await navigationService.Navigate<UserDetailsViewModel, UserDetailsParameter, WpUser >(parameter);
            // Returns true whatever WpUser the page produced; PopupUserDetailPageAsync below is
            // the variant that returns the user itself.
            return true;
        }
        internal static async Task<bool> GoToCouponListPageAsync(this IMvxNavigationService navigationService)
        {
            return await navigationService.Navigate<CouponListViewModel>();
        }

        internal static async Task<bool> GoToStampListPageAsync(this IMvxNavigationService navigationService)
        {
            return await navigationService.Navigate<StampProgramListViewModel>();
        }

        /// <summary>
        /// Same navigation as GoToUserDetailPageAsync, but the caller receives the WpUser the
        /// details page closed with.
        /// </summary>
        internal static async Task<WpUser> PopupUserDetailPageAsync(this IMvxNavigationService navigationService, UserDetailsParameter parameter)
        {
            return await navigationService.Navigate<UserDetailsViewModel, UserDetailsParameter, WpUser>(parameter);
        }

        internal static async Task<bool> GoToMyRewardPageAsync(this IMvxNavigationService navigationService, bool isClearingNavigation, bool mustShowPastTab)
        {
            var param = new MyRewardPageParameter(mustShowPastTab);
            // The same MyRewardPageParameter is sent on both branches; only the stack-clearing
            // presentation value differs.
            return isClearingNavigation 
                ? await navigationService.Navigate<UserRewardViewModel, MyRewardPageParameter>(param, Presentation.ClearNavigationStack) 
                : await navigationService.Navigate<UserRewardViewModel,MyRewardPageParameter>(param);
        }

        /// <summary>
        /// In every branch, shouldWait selects the three-type-argument Navigate, whose bool is the
        /// result the order page closes with. Otherwise the two-type-argument form is used, whose
        /// bool reports only the navigation itself.
        /// </summary>
        internal static async Task<bool> GoToOrderDetailPageAsync(this IMvxNavigationService navigationService, OrderParameter param, bool isForOrderOnly = true, bool shouldWait = false)
        {
            // With isForOrderOnly false, the order is never inspected and OrderViewModel always
            // opens, even for redemption documents.
            if (!isForOrderOnly)
            {
                return shouldWait
                    ? await navigationService.Navigate<OrderViewModel, OrderParameter, bool>(param) 
                    : await navigationService.Navigate<OrderViewModel, OrderParameter>(param);
            }

            // The null-conditional covers both a null parameter and a null order; either way
            // OrderViewModel opens with the parameter as given, possibly null.
            if (param?.Order is null)
            {
                return shouldWait
                    ? await navigationService.Navigate<OrderViewModel, OrderParameter, bool>(param) 
                    : await navigationService.Navigate<OrderViewModel, OrderParameter>(param);
            }

            // Example: isForOrderOnly true and an order whose DocumentType is Redemption gives
            // false with no page opened.
            if (param.Order.DocumentType == DocumentTypeEnum.Redemption)
            {
                return false;
            }
          
                // Submission orders go to OrderViewModelDirect instead of OrderViewModel, with the
                // same shouldWait rule.
                if (param.Order.IsSubmission)
                {
                    return shouldWait
                        ? await navigationService.Navigate<OrderViewModelDirect, OrderParameter, bool>(param) 
                        : await navigationService.Navigate<OrderViewModelDirect, OrderParameter>(param);
                }

                 // Any remaining order, neither a redemption nor a submission, opens the standard
                 // OrderViewModel.
                 return shouldWait
                    ? await navigationService.Navigate<OrderViewModel, OrderParameter, bool>(param) 
                    : await navigationService.Navigate<OrderViewModel, OrderParameter>(param);
            


        }

        internal static async Task<bool> GoToArticleListPageAsync(this IMvxNavigationService navigationService)
        {
            // Only this navigation is wrapped: an exception thrown while opening the article list
            // is printed through PrintingService and turned into false instead of reaching the
            // caller.
            try
            {
                return await navigationService.Navigate<ArticleListViewModel>();
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
                return false;
            }
        }

        internal static async Task<bool> GoToArticleDetailPageAsync(this IMvxNavigationService navigationService, WpPost selected)
        {
            return await navigationService.Navigate<ArticleDetailsViewModel, WpPost>(selected);
        }

        /// <summary>
        /// Defaults mean a plain call opens the customers page with NorroVoEnum.None,
        /// mustShowAllUsers false and an empty title.
        /// </summary>
        internal static async Task<WpUser> GoToCustomersPageAsync(this IMvxNavigationService navigationService, NorroVoEnum viewMode = NorroVoEnum.None, bool mustShowAllUsers = false, string title = "")
        {
            // Always uses Mode.Select, and the task completes with the WpUser the customers page
            // closes with.
            var parameter = new CustomersParameter(Mode.Select, viewMode, mustShowAllUsers, title);
            return await navigationService.Navigate<CustomersViewModel, CustomersParameter, WpUser>(parameter);
        }

        /// <summary>
        /// Not async: the Navigate task is returned directly, so exceptions surface when the caller
        /// awaits it.
        /// </summary>
        internal static Task<bool> GoToMembershipPage(this IMvxNavigationService navigationService, TierBenefitPageParameter parameter)
        {
            return navigationService.Navigate<TierBenefitViewModel, TierBenefitPageParameter>(parameter);
        }

        /// <summary>
        /// The generic parameter only constrains the argument; navigation is declared with
        /// ConsumerCouponItem as the parameter type, so CouponDetailsViewModel receives it as the
        /// base type.
        /// </summary>
        internal static async Task<bool> GoToCouponDetailPageAsync<TParameter>(this IMvxNavigationService navigationService, TParameter selected) where TParameter : ConsumerCouponItem
        {
            return await navigationService.Navigate<CouponDetailsViewModel, ConsumerCouponItem>(selected);
        }

        /// <summary>
        /// Delegates to the main overload with its defaults (isForOrderOnly true, shouldWait
        /// false), so a committed order that is a redemption returns false and a submission opens
        /// OrderViewModelDirect.
        /// </summary>
        internal static async Task<bool> GoToOrderDetailPageAsync(this IMvxNavigationService navigationService, WpOrder committedOrder, IList<DocumentItemViewModel> multiPaymentMethodItems)
        {
            // The multi-payment item list rides along on the parameter; the order itself goes
            // through the constructor.
            var param = new OrderParameter(committedOrder) { PaymentMethodItems = multiPaymentMethodItems};
            return await navigationService.GoToOrderDetailPageAsync(param);
        }

        public static async Task<bool> GoToPointHistoryPageAsync(this IMvxNavigationService navigationService, bool isClearingNavigation = false)
        {
            return isClearingNavigation
                ? await navigationService.Navigate<RewardPointsHistoryViewModel>(Presentation.ClearNavigationStack) : await navigationService.Navigate<RewardPointsHistoryViewModel>();
        }

        public static async Task<bool> GoToNewHomePageAsync(this IMvxNavigationService navigationService, AppType appType)
        {
            // Only AppType.DirectB2C is redirected to the consumer home; every other app type
            // falls through to the root page.
            if (appType == AppType.DirectB2C)
                return await GoToConsumerHomePageAsync(navigationService, false);

            var param = new RootViewModelParameter(false);
            return await navigationService.Navigate<RootViewModel, RootViewModelParameter>(param);
        }

        public static async Task<bool> GoToNewHomePageAndClearNavigationStackAsync(this IMvxNavigationService navigationService, AppType appType)
        {
            // Passing true makes the consumer home also clear the stack, matching the root-page
            // branch below.
            if (appType == AppType.DirectB2C)
                return await GoToConsumerHomePageAsync(navigationService, true);

            var param = new RootViewModelParameter(false);
            return await navigationService.Navigate<RootViewModel, RootViewModelParameter>(param, Presentation.ClearNavigationStack);
        }

        private static async Task<bool> GoToConsumerHomePageAsync(this IMvxNavigationService navigationService, bool isClearingNavigationStack)
        {
            // Opens ConsumerHomeViewModel with no parameter; the flag only decides whether
            // ClearNavigationStack is passed.
            return isClearingNavigationStack
                ? await navigationService.Navigate<ConsumerHomeViewModel>(Presentation.ClearNavigationStack) : await navigationService.Navigate<ConsumerHomeViewModel>();
        }

        public static async Task GoToCongratulatePageAsync(this IMvxNavigationService navigationService, ICongratulationPageConsumer source)
        {
            // The source object is wrapped in the parameter so the congratulation page can refer
            // back to it, and the stack is always cleared.
            var parameter = new CongratulationPageParameter(source);
            await navigationService.Navigate<CongratulationViewModel, CongratulationPageParameter>(parameter, Presentation.ClearNavigationStack);
        }

        public static async Task<bool> GoToSurveyPageAsync(this IMvxNavigationService navigationService)
        {
            // The navigation's bool is discarded, so this method returns true even if Navigate
            // reports false.
            await navigationService.Navigate<SurveyViewModel>(Presentation.ClearNavigationStack);
            return true;
        }

        /// <summary>
        /// A null parameter is allowed and is passed through to SignInWithPhoneViewModel unchanged.
        /// </summary>
        public static async Task<bool> GoToSignInWithPhonePageAsync(this IMvxNavigationService navigationService, PhonePageParameter parameter = null, bool isClearingNavigation = false)
        {
            return isClearingNavigation
                ? await navigationService.Navigate<SignInWithPhoneViewModel, PhonePageParameter>(parameter, Presentation.ClearNavigationStack) : await navigationService.Navigate<SignInWithPhoneViewModel, PhonePageParameter>(parameter);
        }

        public static async Task GoToPremiumRegistrationPageAsync(this IMvxNavigationService navigationService)
        {
            await navigationService.Navigate<PremiumRegisterViewModel>();
        }
      
        public static async Task<bool> GoToHistoryPageAsync(this IMvxNavigationService navigationService, bool isClearingNavigation, string defaultDocumentViewCode)
        {
            // The code reaches the parameter twice, through the constructor and the
            // DefaultDocumentCode initializer, and both receive the same string.
            var parameter = new HistoryParameter(defaultDocumentViewCode)
            {
                DefaultDocumentCode = defaultDocumentViewCode
            };

            // The non-clearing branch delegates to GoToHistoryPageWithParameterAsync, which
            // performs the same Navigate without a presentation value.
            return isClearingNavigation
                ? await navigationService.Navigate<HistoryViewModel, HistoryParameter>(parameter, Presentation.ClearNavigationStack)
                : await navigationService.GoToHistoryPageWithParameterAsync(parameter);
        }

        internal static async Task<bool> GoToHistoryPageWithParameterAsync(this IMvxNavigationService navigationService, HistoryParameter parameter)
        {
            return await navigationService.Navigate<HistoryViewModel, HistoryParameter>(parameter);
        }

        public static async Task<bool> NavigateToPushNotificationPageAsync(this IMvxNavigationService navigationService)
        {
            return await navigationService.Navigate<PushNotificationsViewModel>();
        }

        public static async Task<bool> GoToSettingsPageAsync(this IMvxNavigationService navigationService, BaseViewModel source)
        {
            // The navigation runs as a delegate inside the source view model's
            // EnsureSingleNavigationAsync, and that call's bool is what the caller receives.
            return await source.EnsureSingleNavigationAsync(async () => await navigationService.Navigate<MoreViewModel>());
        }

        public static async Task<bool> OpenThankYouPageAsync(this IMvxNavigationService navigationService)
        {
            // The thank-you page always opens with ClearNavigationStack.
            return await navigationService.Navigate<ThankYouViewModel>(Presentation.ClearNavigationStack);
        }

        internal static async Task<bool> OpenInventoryOrderDetailPageAsync(this IMvxNavigationService navigation, OrderParameter parameter)
        {
            return await navigation.Navigate<InventoryOrderDetailsViewModel, OrderParameter>(parameter);
        }
    }
