/*
 * Backs a Xamarin.Forms consumer home screen with the user's name and phone, a loyalty point
 * balance, a premium or general membership badge and a list of articles. Initialize copies the
 * session user, then starts separate background jobs that fetch the user records, point
 * configuration, premium state, point balance and articles. Each job writes properties whose
 * setters raise change notifications, then calls UpdateUi to raise all bound properties again. The
 * shared state is Session: the customer-info job replaces its current user, selected customer and
 * point configuration, and the premium check and point query read the selected customer from it.
 * The commands send taps to navigation methods, several of them wrapped in
 * EnsureSingleNavigationAsync.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ConsumerHomeViewModel : BaseViewModel
    {
        private readonly IFetchService _fetchService;
        private readonly IUserIntegrityService _userIntegrity;
        private readonly ILoyaltyPointRepository _loyaltyPointRepository;
        private decimal _currentCustomerPoint;
        private List<WpArticle> _articles;
        private int _pageNumber;
        private WpUser _currentUser;
        private bool _isPremiumConsumer;

        public ConsumerHomeViewModel(
            IFetchService fetchService,
            IUserIntegrityService userIntegrity,
            ILoyaltyPointRepository loyaltyPointRepository)
        {
            _fetchService = fetchService;
            _userIntegrity = userIntegrity;
            _loyaltyPointRepository = loyaltyPointRepository;
        }

        /// <summary>
        /// Each getter builds a new Command, so the bound command object is recreated every time
        /// the view reads the property.
        /// </summary>
        public Command OpenHistoryPageCommand => new Command(OpenHistoryPage);
        public Command OpenPointHistoryPageCommand => new Command(async () => await ShowRewardsHistoryAsync());
        public Command ShowNotificationCommand => new Command(async () => await ShowNotificationAsync());
        public Command OpenStampListCommand => new Command(OpenStampPage);
        public Command OpenCouponListCommand => new Command(OpenCouponListPage);
        public Command OpenMyRewardCommand => new Command(GoToMyRewardPage);
        public Command GoToReferralCommand => new Command(async () => await GoToReferralAsync());
        public Command GoToPremiumCommand => new Command(async () => await GoToPremiumAsync());
        public Command GoToSubmissionCatalogCommand => new Command(async () => await GoToSubmissionCatalogPageAsync());

        public Command GoToSettingsCommand => new Command(async () => await GotoSettingsPageAsync());

        private decimal CurrentCustomerPoint
        {
            get => _currentCustomerPoint;
            set
            {
                // Returns early on an unchanged value, so a refetch that yields the same balance
                // raises no notifications.
                if (decimal.Equals(_currentCustomerPoint, value))
                    return;
                _currentCustomerPoint = value;
                // The text is derived from the point value, so it is notified as well.
                RaisePropertyChanged(() => CurrentCustomerPointText);
                RaisePropertyChanged(() => CurrentCustomerPoint);
            }
        }
        /// <summary>
        /// Formats the balance with a localized format string, so a balance of 150 is passed into
        /// AppResource.CurrentCustomerPointsFormat as the value 150.
        /// </summary>
        public string CurrentCustomerPointText => string.Format(Resources.AppResource.CurrentCustomerPointsFormat, CurrentCustomerPoint);

        public override string Title => Resources.AppResource.Home;

        public List<WpArticle> Articles
        {
            get => _articles;
            private set
            {
                // Lists are compared by reference here, so any newly fetched list raises a change
                // even when its contents are identical.
                if (Equals(Articles, value))
                    return;
                _articles = value;
                RaisePropertyChanged(() => Articles);
            }
        }

        public int PageNumber
        {
            get => _pageNumber;
            private set
            {
                if (_pageNumber == value)
                    return;
                _pageNumber = value;
                RaisePropertyChanged(() => PageNumber);
            }
        }
        /// <summary>
        /// These fall back to an empty string while no user is set, so bindings never receive null.
        /// </summary>
        public string CurrentUserFullName => CurrentUser?.GetFullName() ?? string.Empty;
        public string CurrentUserPhone => CurrentUser?.Phone ?? string.Empty;
        protected WpUser CurrentUser
        {
            get => _currentUser;
            set
            {
                if (Equals(_currentUser, value))
                    return;
                _currentUser = value;
                RaisePropertyChanged(() => CurrentUserFullName);
                RaisePropertyChanged(() => CurrentUserPhone);
                RaisePropertyChanged(() => CurrentUser);
            }
        }

        public bool IsPremiumConsumer
        {
            get => _isPremiumConsumer;
            private set
            {
                if (_isPremiumConsumer == value)
                    return;
                _isPremiumConsumer = value;
                // IsGeneralConsumer and PriceTagText are computed from this flag, so they are
                // notified together with it.
                RaisePropertyChanged(() => IsGeneralConsumer);
                RaisePropertyChanged(() => PriceTagText);
                RaisePropertyChanged(() => IsPremiumConsumer);
            }
        }

        public bool IsGeneralConsumer => !IsPremiumConsumer;
        public string PriceTagText => IsPremiumConsumer ? Resources.AppResource.PremiumMember : Resources.AppResource.GeneralMember;

        /// <summary>
        /// Starts the loads without awaiting them and returns a completed task at once, so the page
        /// appears before any data arrives. Any exception thrown while starting them goes to
        /// HandleException.
        /// </summary>
        public override Task Initialize()
        {
            try
            {
                SubscribeToEvents();
                // The cached session user fills the name and phone right away, before the API
                // refresh replaces it.
                CurrentUser = Session.CurrentUser;
                LoadCustomerInfoSection();
                LoadPointSectionInBackground();
                // The article loader reads PageNumber, so it is set before that job starts.
                PageNumber = 1;
                LoadArticleListInBackground();
                UpdateUi();
            }
            catch (Exception ex)
            {
                HandleException(ex, false);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The order matters: IsPremiumConsumerAsync reads Session.SelectedCustomer, so the premium
        /// check runs only after the selected customer has been refreshed and stored.
        /// </summary>
        private void LoadCustomerInfoSection()
        {
            RunInBackground(async () =>
            {
                var currentUser = GetUserFromApi(Session.CurrentUser);
                Session.SetCurrentUser(currentUser);
                var selectedUser = GetUserFromApi(Session.SelectedCustomer);
                Session.SetSelectedCustomer(selectedUser);
                var pointConfiguration = GetPointCongurationFromApi();
                Session.CurrentPointConfiguration = pointConfiguration;
                IsPremiumConsumer = await IsPremiumConsumerAsync();
                UpdateUi();
            });
        }

        /// <summary>
        /// Refetches a user by the id of the given record. A null input returns null without a
        /// request. If the fetch throws, the original record is returned, so the session keeps its
        /// earlier value.
        /// </summary>
        private WpUser GetUserFromApi(WpUser updated)
        {
            try
            {
                if (updated == null)
                    return null;
                var userId = updated.Id;
                updated = _fetchService.GetUserByIdViaHttpClient(CurrentSupplier, userId);
                return updated;
            }
            catch (Exception e)
            {
                HandleException(e, true);
                return updated;
            }
        }

        private void LoadPointSectionInBackground()
        {
            RunInBackground(() =>
            {
                CurrentCustomerPoint = GetConsumerPointFromApi();
                UpdateUi();
            }, false);
        }

        /// <summary>
        /// Queries the point history of the selected customer and returns its Points value. With no
        /// selected customer the id is 0. A null history or any exception gives zero.
        /// </summary>
        private decimal GetConsumerPointFromApi()
        {
            try
            {
                var currentCustomerId = Session.SelectedCustomer?.Id ?? 0;
                // The literal arguments 1000000 and 1 are passed through to the repository as
                // given.
                var customerPointHistory = _loyaltyPointRepository.GetConsumerPointHistoryFromApi(CurrentSupplier, currentCustomerId, 1000000, 1);
                return customerPointHistory?.Points ?? decimal.Zero;
            }
            catch (Exception e)
            {
                HandleException(e, false);
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Fetches the page given by PageNumber with a page size of 10000, and the result replaces
        /// the whole Articles list.
        /// </summary>
        private void LoadArticleListInBackground()
        {
            RunInBackground(async () =>
            {
                Articles = await UiUtils.GetArticleListFromApiAsync(_fetchService, CurrentSupplier, Navigation, PageNumber, pageSize: 10000);
                UpdateUi();
            }, false);
        }

        /// <summary>
        /// Raises change notifications for every bound property, including
        /// UnreadNotificationsCount, which no setter here notifies.
        /// </summary>
        private void UpdateUi()
        {
            RaisePropertyChanged(() => Articles);
            RaisePropertyChanged(() => CurrentCustomerPointText);
            RaisePropertyChanged(() => CurrentUserFullName);
            RaisePropertyChanged(() => CurrentUserPhone);
            RaisePropertyChanged(() => CurrentUserPhone);
            RaisePropertyChanged(() => IsGeneralConsumer);
            RaisePropertyChanged(() => IsPremiumConsumer);
            RaisePropertyChanged(() => PriceTagText);
            RaisePropertyChanged(() => UnreadNotificationsCount);
        }

        private async Task GoToReferralAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<ReferralViewModel>();
            });
        }

        /// <summary>
        /// A reload runs the whole initialization again, which also calls SubscribeToEvents again.
        /// </summary>
        public override Task ReloadAsync()
        {
            return Initialize();
        }

        /// <summary>
        /// A consumer counts as premium only when IsDirectB2C is true. Example: when IsDirectB2C is
        /// true and the selected customer's IsPremium is false, the result comes from the last tier
        /// change, and a null tier gives false. Exceptions also give false.
        /// </summary>
        private async Task<bool> IsPremiumConsumerAsync()
        {
            try
            {
                if (!IsDirectB2C)
                    return false;
                var isCurrentCustomerPremium = Session.SelectedCustomer?.IsPremium ?? false;
                if (isCurrentCustomerPremium)
                    return true;
                var tier = await GetLastTierChangingFromApiAsync();
                return tier?.IsPremiumApproved ?? false;
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e, true);
            }

            return false;
        }

        /// <summary>
        /// Returns null when the user integrity service throws, so callers cannot tell "no tier
        /// change" apart from a failed request.
        /// </summary>
        private async Task<WpConsumerChangeTier> GetLastTierChangingFromApiAsync()
        {
            try
            {
                var changeTier = await _userIntegrity.GetLastTierChanging(CurrentSupplier, Session.SelectedCustomer);
                return changeTier;
            }
            catch (Exception e)
            {
                HandleException(e, false);
            }

            return null;
        }

        private async Task GotoSettingsPageAsync()
        {
            await Navigation.GoToSettingsPageAsync(this);
        }

        /// <summary>
        /// A null tier, whether none exists or the lookup failed, opens premium registration. A
        /// pending tier opens the membership page with the pending-approval view. Any other tier
        /// leaves navigation unchanged.
        /// </summary>
        private async Task GoToPremiumAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var tier = await GetLastTierChangingFromApiAsync();

                if (tier == null)
                {
                    await Navigation.GoToPremiumRegistrationPageAsync();
                    return;
                }

                if (tier.IsPendingStatus)
                {
                    var parameter = new TierBenefitPageParameter(isShowingPendingApproval: true);
                    await Navigation.GoToMembershipPage(parameter);
                }
            });
        }

        private async Task GoToSubmissionCatalogPageAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                // The catalog receives the cart name "SubmissionCart" through its parameter.
                var parameter = new CatalogParameter { CartName = "SubmissionCart", };
                await Navigation.Navigate<SubmissionCatalogViewModel, CatalogParameter>(parameter);
            });
        }

        /// <summary>
        /// These handlers start navigation through RunInBackground and return at once instead of
        /// awaiting it.
        /// </summary>
        private void GoToMyRewardPage()
        {
            RunInBackground(async () =>
            {
                await Navigation.GoToMyRewardPageAsync(false, false);
            });
        }

        private void OpenStampPage()
        {
            RunInBackground(async () =>
            {
                await Navigation.GoToStampListPageAsync();
            });
        }

        /// <summary>
        /// The result from the navigation service is returned to the caller, but the command that
        /// runs this ignores it.
        /// </summary>
        private async Task<bool> ShowNotificationAsync()
        {
            return await Navigation.NavigateToPushNotificationPageAsync();
        }

        protected override void SubscribeToEvents()
        {
            // Each "PushNotificationUpdated" message, from any sender, refreshes the notification
            // badge. The view model itself is registered as the subscriber.
            MessagingCenter.Subscribe<object>(this, "PushNotificationUpdated", (sender) => UpdateNotificationBadge());
        }

        private void OpenHistoryPage()
        {
            RunInBackground(async () =>
            {
                await Navigation.GoToHistoryPageWithParameterAsync(null);
            });
        }
    }
}
