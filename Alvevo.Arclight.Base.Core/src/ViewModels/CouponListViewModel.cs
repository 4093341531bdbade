/*
 * Backs the coupon redemption list page. It loads the selected customer's loyalty points and the
 * redeemable coupons, keeps an unfiltered master list, and exposes a filtered observable copy that
 * the search box narrows. Initialize records the instance as LastOpenedPage, resets the popup
 * flags and the page number, then starts background work that refreshes points before coupons.
 * Each fetched coupon gets the settings currency symbol and its own commands before it replaces
 * the master list. Editing SearchTextForUi fires OnSearching, which rebuilds FilteredCoupons from
 * the master list by matching code, title or date-range text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross.ViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// ANCHOR Coupon List Page
    /// </summary>
    /// 
    public class CouponListViewModel : BaseCouponViewModel
    {
        /// <summary>
        /// Supplies the point balance and expiry data read by InvokeApiToGetConsumerPointDataAsync.
        /// </summary>
        private readonly ILoyaltyPointRepository _loyaltyPointRepository;

        /// <summary>
        /// Initialize points this at the instance it runs on, so other code in the assembly can
        /// reach the most recently opened coupon page.
        /// </summary>
        internal static CouponListViewModel LastOpenedPage { get; private set; }

        public CouponListViewModel(IFetchService fetchService, ILoyaltyPointRepository loyaltyPointRepository)
            : base(fetchService)
        {
            // The search subscription is made only here, once per instance, so repeated Initialize
            // or ReloadAsync calls do not stack up more handlers.
            BindEvents();
            _loyaltyPointRepository = loyaltyPointRepository;
        }

        /// <summary>
        /// Sent as the page index of the point history request; Initialize resets it to 1 and
        /// nothing else here changes it.
        /// </summary>
        private int _pageNumber;

        public int PageNumber
        {
            get => _pageNumber;
            private set
            {
                if (_pageNumber == value) return;
                _pageNumber = value;
                RaisePropertyChanged(() => PageNumber);
            }
        }

        #region Searching

        private void BindEvents()
        {
            // Runs OnSearching whenever SearchTextForUi changes; changes to SearchText alone do
            // not filter anything.
            this.OnChanged(() => SearchTextForUi, () => OnSearching(), false);
        }

        /// <summary>
        /// Master list that RefreshCouponListAsync replaces as a whole; searching reads from it and
        /// never changes it.
        /// </summary>
        private List<ConsumerCouponItem> Coupons { get; } = new List<ConsumerCouponItem>();

        /// <summary>
        /// NOTE event delegate of <see cref="SearchTextForUi"/>
        /// </summary>
        private bool OnSearching()
        {
            try
            {
                // Null counts as empty, and trimming makes whitespace-only text count as empty
                // too, so typing "  " restores the full list.
                var searchText = (SearchTextForUi ?? "").Trim();

                // Clearing in place keeps the same collection instance that the view is bound to;
                // the branches below refill it.
                FilteredCoupons.Clear();

                if (string.IsNullOrEmpty(searchText))
                {
                    FilteredCoupons.AddRange(Coupons);

                    return UpdateUiForSearching();
                }

                FilteredCoupons.AddRange(GetFilteredCoupons());

                return UpdateUiForSearching();
            }
            catch (Exception e)
            {
                // A failure here can leave the filtered list empty or half-filled, but the UI is
                // still told to refresh.
                HandleException(e);

                return UpdateUiForSearching();
            }
        }

        /// <summary>
        /// Create new list for all coupons matched with the searchText
        /// </summary>
        private List<ConsumerCouponItem> GetFilteredCoupons()
        {
            // With no coupons the master list object itself is returned, not a copy; the caller
            // only reads from it.
            var coupons = Coupons;

            if (coupons.Count <= 0)
                return coupons;

            var searchTextForUi = (SearchTextForUi ?? "").Trim();

            coupons = Coupons
                .Where(i =>
                {
                    var number = (i.Code ?? "").Trim();
                    var title = (i.Title ?? "").Trim();
                    var expirationDate = (i.DateRangeText ?? "").Trim();

                    // A coupon matches when its code, title or date-range text contains the search
                    // text as a case-insensitive substring, checked in that order. For example,
                    // "sum" matches the title "Summer Sale".
                    if (number.Contains(searchTextForUi, StringComparison.OrdinalIgnoreCase))
                        return true;

                    if (title.Contains(searchTextForUi, StringComparison.OrdinalIgnoreCase))
                        return true;

                    if (expirationDate.Contains(searchTextForUi, StringComparison.OrdinalIgnoreCase))
                        return true;

                    return false;
                })
                .ToList();

            return coupons;
        }

        private bool UpdateUiForSearching()
        {
            RaisePropertyChanged(() => FilteredCoupons);

            RaisePropertyChanged(() => IsClearSearchVisible);

            // Always true, so callers can return this result directly.
            return true;
        }

        #endregion

        /// <summary>
        /// The number format depends on the configured app type.
        /// </summary>
        public string ConsumerPointText => ConsumerPoints.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));

        private async Task<bool> InvokeApiToGetConsumerPointDataAsync()
        {
            try
            {
                // With no selected customer, the request is made for consumer id 0.
                var consumerId = Session.SelectedCustomer?.Id ?? 0;

                WpLoyaltyPoint result = _loyaltyPointRepository.GetConsumerPointHistoryFromApi(CurrentSupplier, consumerId,
                    1000000,
                    PageNumber); // packageSize is set to a long value the define as infinity so that we can get all coupon list without having to wait in loading while scrolling

                // A missing expiring amount becomes 0, which hides the expiry info. A missing
                // expiry date becomes the NullDate constant.
                ConsumerPoints = result.Points;
                ExpiringPoint = result.TotalPointExpiringSoon ?? 0;
                ExpiringDate = result.ExpiredAt ?? ConstantValues.NullDate;
            }
            catch (Exception e)
            {
                // On failure the earlier point values stay, and the method still returns true.
                await HandleExceptionAsync(e);
            }

            return true;
        }

        #region Properties

        // Qr Tab Page

        private bool isQrTabVisible;

        /// <summary>
        /// NOTE Used to show QR tab page if needed
        /// </summary>
        public bool IsQrTabVisible
        {
            get => isQrTabVisible;
            private set
            {
                if (isQrTabVisible == value)
                    return;

                isQrTabVisible = value;
                RaisePropertyChanged(() => IsQrTabVisible);
            }
        }

        public override string Title => AppResource.RedeemCoupon;

        /// <summary>
        /// Shown only for a positive amount; 0 or any negative value hides it.
        /// </summary>
        public bool IsExpiringInfoVisible => ExpiringPoint > 0;

        public string ExpiringPointText => string.Format(AppResource.PointsFormat, ExpiringPoint);

        private decimal expiringPoint;

        private decimal ExpiringPoint
        {
            get => expiringPoint;
            // The visibility and text properties are computed from this value, so they are raised
            // together with it.
            set
            {
                if (decimal.Equals(expiringPoint, value))
                    return;

                expiringPoint = value;
                RaisePropertyChanged(() => IsExpiringInfoVisible);
                RaisePropertyChanged(() => ExpiringPointText);
                RaisePropertyChanged(() => ExpiringPoint);
            }
        }

        private DateTime expiringDate;

        private DateTime ExpiringDate
        {
            get => expiringDate;
            // ExpiringDateText is computed from this date, so it is re-raised on every change.
            set
            {
                if (DateTime.Equals(expiringDate, value))
                    return;

                expiringDate = value;
                RaisePropertyChanged(() => ExpiringDateText);
                RaisePropertyChanged(() => ExpiringDate);
            }
        }

        public string ExpiringDateText => string.Format(AppResource.ExpiringFormat, ExpiringDate);

        private ObservableCollection<ConsumerCouponItem> filteredCoupons = new ObservableCollection<ConsumerCouponItem>();

        /// <summary>
        /// OnSearching changes this collection in place, while RefreshCouponListAsync swaps in a
        /// new instance through this setter.
        /// </summary>
        public ObservableCollection<ConsumerCouponItem> FilteredCoupons
        {
            get => filteredCoupons;
            private set
            {
                if (Equals(filteredCoupons, value))
                    return;

                filteredCoupons = value;
                RaisePropertyChanged(() => FilteredCoupons);
            }
        }

        /// <summary>
        /// Each read builds a new command object.
        /// </summary>
        public ICommand ClearSearchCommand => new Command(() => ClearSearch());
        
        public ICommand ShowCouponRewardCommand => new Command(() => GoToMyRewardPage());

        public ICommand ShowRewardHistoryCommand => new Command(async () => GoToPointHistoryPage());

        /// <summary>
        /// Kept apart from SearchTextForUi: setting this field triggers no filtering, and
        /// ClearSearch resets both.
        /// </summary>
        private string searchText;

        /// <summary>
        /// NOTE Instead of reacting an on pre-determined <see cref="searchText"/>, this will react with
        /// e.g. also search the text. So, we need to do another property for binding to ui.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                    return;

                searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }

        private string searchTextForUi;

        /// <summary>
        /// NOTE Change to this will run the event delegate in <see cref="OnSearching"/>
        /// </summary>
        public string SearchTextForUi
        {
            get => searchTextForUi;
            set
            {
                if (string.Equals(searchTextForUi, value, StringComparison.Ordinal))
                    return;

                searchTextForUi = value;
                // The clear button depends on this text, so its visibility is re-raised before the
                // text itself.
                RaisePropertyChanged(() => IsClearSearchVisible);
                RaisePropertyChanged(() => SearchTextForUi);
            }
        }

        /// <summary>
        /// Trimmed, so whitespace-only text hides the clear button, in step with OnSearching
        /// treating it as empty.
        /// </summary>
        public bool IsClearSearchVisible => !String.IsNullOrEmpty((SearchTextForUi ?? "").Trim());

        private bool isBusy;

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                    return;

                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
        
        public string MyRewardsText => AppResource.MyRewards;

        private decimal consumerPoints;
        
        private decimal ConsumerPoints
        {
            get => consumerPoints;
            set
            {
                if (decimal.Equals(consumerPoints, value))
                    return;

                consumerPoints = value;

                RaisePropertyChanged(() => ConsumerPointText);
                RaisePropertyChanged(() => ConsumerPoints);

            }
        }

        /// <summary>
        /// True while either the failure popup or the redeem popup is shown.
        /// </summary>
        public override bool IsCouponPopupVisible => IsRedeemCouponFailPopupVisible || IsRedeemCouponPopupVisible;

        #endregion

        #region Helpers

        /// <summary>
        /// Points load before coupons, one after the other. Both refresh methods catch their own
        /// exceptions, so HideLoading is reached even when a request fails. It is also called when
        /// no loading dialog was shown.
        /// </summary>
        internal void InitializeCouponList(bool isShowingLoading)
        {
            RunInBackground(async () =>
            {
                if (isShowingLoading)
                {
                    Dialog.ShowLoading(string.Empty);
                }

                await RefreshPointsAsync();

                await RefreshCouponListAsync();

                Dialog.HideLoading();
            });
        }

        #endregion

        #region InvokeApi

        /// <summary>
        /// NOTE Loyalty Points invokes API to get <see cref="WpLoyaltyPoint"/>. 
        /// </summary>
        private async Task RefreshPointsAsync()
        {
            try
            {
                await InvokeApiToGetConsumerPointDataAsync();

                // Runs even after a failed point request, because
                // InvokeApiToGetConsumerPointDataAsync handles its own errors.
                UpdateUi();
            }
            catch (Exception e)
            {
                HandleException(e, true);
            }
        }

        /// <summary>
        /// Raises the three point-related texts, then lets the base class do its own update.
        /// </summary>
        protected override bool UpdateUi()
        {
            RaisePropertyChanged(() => ConsumerPointText);
            RaisePropertyChanged(() => ExpiringDateText);
            RaisePropertyChanged(() => ExpiringPointText);

            return base.UpdateUi();
        }

        private async Task RefreshCouponListAsync()
        {
            try
            {
                // When not direct B2C, this returns before touching either list, so both keep
                // their earlier contents, which are empty on first load.
                if (!IsDirectB2C) return;

                var supplier = CurrentSupplier;

                IList<ConsumerCouponItem> coupons =
                    await FetchService.GetRedeemableCouponList(supplier, Session.SelectedCustomer);

                // A null result becomes an empty list, so the lines below still clear out old
                // coupons.
                coupons ??= new List<ConsumerCouponItem>();

                AdjustCouponListWithSettings(coupons, Settings);

                foreach (var item in coupons)
                {
                    // Each command captures its own item, so every row acts on its own coupon.
                    item.ConfirmRedeemCouponCommand = CreateConfirmRedeemCouponCommand(item);
                    
                    item.RedeemCouponCommand = GetRedeemCouponCommand(item);

                    item.ShowCouponDetailCommand = GetShowCouponDetailCommand(item);
                }

                // Clear then add keeps the same List instance that GetFilteredCoupons reads from.
                Coupons.Clear();
                Coupons.AddRange(coupons);

                // The filtered view is reset to every coupon; search text already typed is not
                // applied again here.
                FilteredCoupons = new ObservableCollection<ConsumerCouponItem>(Coupons);
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e);
            }
        }

        /// <summary>
        /// Generic so derived coupon item types can be passed. Null settings give an empty currency
        /// symbol, and an empty list is left unchanged.
        /// </summary>
        internal static void AdjustCouponListWithSettings<T>(IList<T> inserted, ISettingsService settings) where T : ConsumerCouponItem
        {
            var settingsCurrencySymbol = settings?.CurrencySymbol ?? string.Empty;

            foreach (T item in inserted)
            {
                item.Currency = settingsCurrencySymbol;
            }
        }

        #endregion

        #region MvxViewModel

        public override Task Initialize()
        {
            try
            {
                LastOpenedPage = this;

                IsRedeemCouponFailPopupVisible = false;
                IsRedeemCouponPopupVisible = false;
                IsRedeemCouponSuccessMessageVisible = false;
                // The point request always starts from page 1 after initialization.
                PageNumber = 1;

                // Returns at once while the loading work continues in the background. The UpdateUi
                // below shows the old values, and RefreshPointsAsync raises the texts again once
                // data arrives.
                InitializeCouponList(isShowingLoading: true);
                UpdateUi();
            }
            catch (Exception exception)
            {
                HandleException(exception, true);
                UpdateUi();
            }

            return Task.CompletedTask;
        }
  
        public override Task ReloadAsync()
        {
            // A reload repeats the full initialization, including the loading dialog.
            return Initialize();
        }

        #endregion

        #region Command Methods

        private bool ClearSearch()
        {
            SearchText = string.Empty;
            // When the box held text, emptying it fires OnSearching through the subscription,
            // which restores the full coupon list.
            SearchTextForUi = string.Empty;

            return UpdateUiForSearching();
        }

        private void GoToCouponDetail(ConsumerCouponItem selected)
        {
            // Navigation runs in the background, so the tap handler returns at once.
            RunInBackground(async () => await Navigation.GoToCouponDetailPageAsync(selected));
        }

        #endregion

        #region Commands

        private ICommand GetShowCouponDetailCommand(ConsumerCouponItem selected)
        {
            return new Command(() => GoToCouponDetail(selected));
        }

        #endregion

        #region HELPERS

        protected override void OnSuccessfulRedeeming()
        {
            // UpdateUi below runs before the new points arrive; RefreshPointsAsync raises the
            // point texts again when it finishes.
            RefreshPointsAsync();

            base.OnSuccessfulRedeeming();

            UpdateUi();
        }

        protected override async Task OnClosingAllPopup()
        {
            // Hiding both popups makes IsCouponPopupVisible false.
            IsRedeemCouponFailPopupVisible = false;
            IsRedeemCouponPopupVisible = false;
        }

        #endregion
    }
}
