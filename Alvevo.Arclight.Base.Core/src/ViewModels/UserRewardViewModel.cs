/*
 * Loads the selected customer's redeemed coupons and shows them split into two tabs: items not yet
 * past at index 0 and past items at index 1. Initialize and ReloadAsync pick the tab and then
 * start a background refresh, so they return before any data arrives. The refresh fills CouponList
 * and rebuilds FilteredCouponList from it. A change of SelectedDocumentViewGroupIndex rebuilds the
 * filtered list from the same CouponList without fetching again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class UserRewardViewModel : BaseViewModel<MyRewardPageParameter>
    {
        private readonly IFetchService _fetchService;
        private int _selectedDocumentViewGroupIndex;
        /// <summary>
        /// Fetches the list, lets CouponListViewModel adjust it with the current Settings, and then
        /// gives each item its own detail command.
        /// </summary>
        private async Task<List<ConsumerRedeemedCouponItem>>
            GetRedeemedCouponListFromApiAsync()
        {
            var customer = Session.SelectedCustomer;
            var couponList = await _fetchService
                .GetRedeemedCouponListByCustomer(CurrentSupplier, customer, 5000);

            CouponListViewModel.AdjustCouponListWithSettings(couponList, Settings);

            foreach (var item in couponList)
            {
                var couponLogId = item.CouponLogId;
                // The lambda captures this item, so each row's command opens its own coupon rather
                // than the last one in the loop.
                item.ShowCouponDetailCommand = new Command(
                    async () => await ShowCouponDetailAsync(item));
            }

            return couponList;
        }

        /// <summary>
        /// Marks this view model as the item's Sender before navigating. On any exception it
        /// reports the error and returns false instead of throwing.
        /// </summary>
        private async Task<bool> ShowCouponDetailAsync(ConsumerRedeemedCouponItem updated)
        {
            try
            {
                updated.Sender = this;
                return await Navigation.GoToCouponDetailPageAsync(updated);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }

            return false;
        }

        public UserRewardViewModel(IFetchService fetchService)
        {
            _fetchService = fetchService;
            // ItemCollection is replaced here by the coupon segment list, so its initializer's
            // empty collection is never what the view binds to.
            ItemCollection = ConstantValues.GetDocumentGroupList(PopupType.Coupons);
            BindEvents();
        }

        private void BindEvents()
        {
            // Passes the filter rebuild to OnChanged, keyed on SelectedDocumentViewGroupIndex, so
            // that switching tabs refilters the loaded coupons.
            this.OnChanged(
                this,
                () => SelectedDocumentViewGroupIndex,
                () => OnChangingSelectedDocumentViewGroupIndex());
        }

        private void OnChangingSelectedDocumentViewGroupIndex()
        {
            if (CouponList == null)
            {
                return;
            }

            // The filtered list is always a new collection rather than edited in place, so the
            // setter's reference check sees a change and notifies the view.
            FilteredCouponList = new ObservableCollection<ConsumerRedeemedCouponItem>(
                GetFilteredCouponList());
        }

        private List<ConsumerRedeemedCouponItem> GetFilteredCouponList()
        {
            // CouponList is null until the first load finishes; the change handler skips filtering
            // until data arrives, and the load rebuilds the filtered list when it completes.
            return SelectedDocumentViewGroupIndex switch
            {
                0 => CouponList.Where(i => !i.IsPast).ToList(),
                1 => CouponList.Where(i => i.IsPast).ToList(),
                _ => new List<ConsumerRedeemedCouponItem>()
            };
        }

        public override Task Initialize()
        {
            return InitializePage(true);
        }

        /// <summary>
        /// MustShowPast wins over everything else. Otherwise, a first load resets to tab 0, and a
        /// reload (false) keeps whatever tab is currently selected.
        /// </summary>
        private Task InitializePage(bool isFirstTimeLoadingPage)
        {
            if (MustShowPast)
            {
                SelectedDocumentViewGroupIndex = 1;
            }
            else if (isFirstTimeLoadingPage)
            {
                SelectedDocumentViewGroupIndex = 0;
            }

            // The refresh is not awaited, so the returned Task is already complete while the fetch
            // is still running.
            RefreshCouponHistoryListInBackground();

            return Task.CompletedTask;
        }

        private bool RefreshCouponHistoryListInBackground()
        {
            async Task AsyncAction() => await RefreshCouponHistoryListAsync();
            RunInBackground(AsyncAction);
            return true;
        }
        /// <summary>
        /// Every path clears the loading dialog before the method continues. On failure CouponList
        /// keeps its previous value, and FilteredCouponList is still re-announced below.
        /// </summary>
        private async Task<bool> RefreshCouponHistoryListAsync()
        {
            Dialog.ShowLoading();
            try
            {
                CouponList = await GetRedeemedCouponListFromApiAsync();
                // Setting CouponList does not refilter by itself, and the tab index may not have
                // changed, so the filter is rebuilt explicitly after each fetch.
                OnChangingSelectedDocumentViewGroupIndex();
                Dialog.HideLoading();

            }
            catch (Exception ex)
            {
                Dialog.HideLoading();
                await HandleExceptionAsync(ex, false);
            }

            // Always returns true, including after a failed fetch.
            return UpdateUiForCouponList();
        }

        private bool UpdateUiForCouponList()
        {
            RaisePropertyChanged(() => FilteredCouponList);
            return true;
        }

        public override Task ReloadAsync()
        {
            return InitializePage(false);
        }

        /// <summary>
        /// Treated as false when no initial parameter was supplied.
        /// </summary>
        private bool MustShowPast => InitialParameter?.MustShowPast ?? false;

        public bool IsCappedAtVisible => false;

        public override string Title => AppResource.MyRewards;

        IList<string> _documentViewGroupNames = new List<string>();
        public IList<string> DocumentViewGroupNames
        {
            get => _documentViewGroupNames;
            set
            {
                if (Equals(DocumentViewGroupNames, value))
                {
                    return;
                }

                _documentViewGroupNames = value;
                RaisePropertyChanged(() => DocumentViewGroupNames);
            }
        }

        /// <summary>
        /// Assigning the current value is ignored. In that case no notification is raised, so the
        /// filter is not rebuilt.
        /// </summary>
        public int SelectedDocumentViewGroupIndex
        {
            get => _selectedDocumentViewGroupIndex;
            set
            {
                if (_selectedDocumentViewGroupIndex == value)
                {
                    return;
                }

                _selectedDocumentViewGroupIndex = value;
                RaisePropertyChanged(() => SelectedDocumentViewGroupIndex);
            }
        }

        ObservableCollection<ConsumerRedeemedCouponItem>
            _filteredCouponList = new ObservableCollection<ConsumerRedeemedCouponItem>();
        public ObservableCollection<ConsumerRedeemedCouponItem> FilteredCouponList
        {
            get => _filteredCouponList;
            private set
            {
                if (Equals(FilteredCouponList, value))
                {
                    return;
                }

                _filteredCouponList = value;
                RaisePropertyChanged(() => FilteredCouponList);
            }
        }
        public ObservableCollection<SfSegmentItem> ItemCollection { get; } = new ObservableCollection<SfSegmentItem>();

        IList<ConsumerRedeemedCouponItem> _couponList;
        private IList<ConsumerRedeemedCouponItem> CouponList
        {
            get => _couponList;
            set
            {
                // The equality check compares references, so any newly fetched list counts as a
                // change.
                if (Equals(CouponList, value))
                {
                    return;
                }

                _couponList = value;
                RaisePropertyChanged(() => CouponList);
            }
        }

        /// <summary>
        /// Sets tab 1 before calling InitializePage(false). Without MustShowPast, that call keeps
        /// the current index, so the past tab stays selected while a fresh fetch starts.
        /// </summary>
        internal void ShowPastTab()
        {
            SelectedDocumentViewGroupIndex = 1;
            InitializePage(false);
        }
    }
}
