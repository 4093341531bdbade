/*
 * Base view model for redeeming a coupon and showing the outcome. ShowRedeemPromptPopup stores the
 * chosen coupon and its points and opens the prompt. RedeemCouponCommand then calls
 * FetchService.RedeemCouponAsync in the background for that coupon and the session's customer.
 * OnFinishRedeeming turns the response into a success message that hides itself after five
 * seconds, or into a fail popup flagged as fully redeemed or lacking points. Derived classes
 * supply IsCouponPopupVisible and OnClosingAllPopup, and UpdateUi re-raises every flag so bindings
 * stay in step.
 */
using System;
using System.Windows.Input;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace Alvevo.Arclight.Base.Core
{
    public abstract class BaseCouponViewModel : BaseViewModel<ConsumerCouponItem>
    {
        protected BaseCouponViewModel(IFetchService fetchService)
        {
            FetchService = fetchService;
        }
        protected IFetchService FetchService { get; }
        #region Free Points
        /// <summary>
        /// Every property setter in this class returns early on an equal value, so a change
        /// notification is raised only on a real change.
        /// </summary>
        bool _IsFullyRedeemed;
        public bool IsFullyRedeemed
        {
            get => _IsFullyRedeemed;
            private set
            {
                if (_IsFullyRedeemed == value) return;
                _IsFullyRedeemed = value;
                RaisePropertyChanged(() => IsFullyRedeemed);
            }

        }
        #endregion Free Points
        #region Redeemed Coupon
        private bool _IsRedeemCouponSuccessMessageVisible;
        public virtual bool IsRedeemCouponSuccessMessageVisible
        {
            get => _IsRedeemCouponSuccessMessageVisible;
            protected set
            {
                if (_IsRedeemCouponSuccessMessageVisible == value) return;
                _IsRedeemCouponSuccessMessageVisible = value;
                RaisePropertyChanged(() => IsRedeemCouponSuccessMessageVisible);
            }
        }
        public virtual bool IsRedeemCouponPopupVisible
        {
            get => _IsRedeemCouponPopupVisible;
            protected set
            {
                if (_IsRedeemCouponPopupVisible == value) return;
                _IsRedeemCouponPopupVisible = value;
                RaisePropertyChanged(() => IsRedeemCouponPopupVisible);
            }
        }
        bool _IsRedeemCouponPopupVisible;
        /// <summary>
        /// Formatted with the number format for the configured app type; it is refreshed whenever
        /// RedeemedPoint changes.
        /// </summary>
        public string RedeemedPointText => RedeemedPoint.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));
        /// <summary>
        /// A new Command is built on each read of this property, as with each other command
        /// property here.
        /// </summary>
        public Command UseCouponCommand => new Command(() => UseCoupon());
        public Command CloseFailPopupCommand => new Command(() => CloseFailPopupInBackground());
        /// <summary>
        /// Navigation is started in the background, so the success message is hidden without
        /// waiting for it.
        /// </summary>
        protected virtual void UseCoupon()
        {
            GoToMyRewardPage(true);
            ShowRedeemCouponSuccessMessagePopup(false);
        }

        public ICommand RedeemCouponCommand => new Command(() => RedeemSelectedCouponInBackground());
        protected virtual ConsumerCouponItem SelectedCoupon
        {
            get => _SelectedCoupon;
            set
            {
                if (Equals(_SelectedCoupon, value)) return;
                _SelectedCoupon = value;
                RaisePropertyChanged(() => SelectedCoupon);
            }
        }
        ConsumerCouponItem _SelectedCoupon;
        protected virtual decimal RedeemedPoint
        {
            get => _RedeemedPoint;
            set
            {
                if (decimal.Equals(_RedeemedPoint, value)) return;
                _RedeemedPoint = value;
                // RedeemedPointText is derived from this value, so its change is raised too.
                RaisePropertyChanged(() => RedeemedPointText);
                RaisePropertyChanged(() => RedeemedPoint);
            }
        }

        decimal _RedeemedPoint;
        public bool IsRedeemCouponFailPopupVisible
        {
            get => _IsRedeemCouponFailPopupVisible;
            protected set
            {
                if (_IsRedeemCouponFailPopupVisible == value) return;
                _IsRedeemCouponFailPopupVisible = value;
                RaisePropertyChanged(() => IsRedeemCouponFailPopupVisible);
            }
        }
        bool _IsRedeemCouponFailPopupVisible;
        #region Close Popup
     

        public abstract bool IsCouponPopupVisible { get; }
        public Command ClosePopupCommand => new Command(async () => await CloseAllPopupAsync());
        protected abstract Task OnClosingAllPopup();    
       
        /// <summary>
        /// Awaits the derived class's closing hook, then refreshes bindings so that flags the hook
        /// changed and the abstract IsCouponPopupVisible reach the view.
        /// </summary>
        async Task CloseAllPopupAsync()
        {
           await OnClosingAllPopup();
            UpdateUi();
        }
        #endregion
        #region Failure: Lacking Points
        protected decimal LackingPoint
        {
            get => _LackingPoint;
            set
            {
                if (decimal.Equals(_LackingPoint, value)) return;
                _LackingPoint = value;
                RaisePropertyChanged(() => LackingPointText);
                RaisePropertyChanged(() => LackingPoint);
            }
        }
        decimal _LackingPoint;
        public string LackingPointText => LackingPoint.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));
        public bool IsLackingPoints
        {
            get => _IsLackingPoints;
            private set
            {
                if (_IsLackingPoints == value) return;
                _IsLackingPoints = value;
                RaisePropertyChanged(() => IsLackingPoints);
            }
        }
        bool _IsLackingPoints;
        #endregion 
        protected virtual ICommand CreateConfirmRedeemCouponCommand(ConsumerCouponItem updated)
           => new Command(() => ShowRedeemPromptPopup(updated, true));
        /// <summary>
        /// The command redeems whichever coupon SelectedCoupon holds when it runs, as stored by
        /// ShowRedeemPromptPopup.
        /// </summary>
        protected ICommand GetRedeemCouponCommand(ConsumerCouponItem i) => new Command(() => RedeemSelectedCouponInBackground());
        
        /// <summary>
        /// Shows a loading dialog, then in the background closes this view model, opens the point
        /// history page and, if asked, re-runs Initialize; it returns true at once, before
        /// navigation finishes.
        /// </summary>
        protected bool GoToPointHistoryPage(bool isRefreshingAfterwards = false)
        {
            Dialog.ShowLoading(string.Empty);
            RunInBackground(async () =>
            {
                try
                {
                    await Navigation.Close(this);
                    await Navigation.GoToPointHistoryPageAsync(false);
                    Dialog.HideLoading();
                    if (isRefreshingAfterwards) await Initialize();
                }
                catch (Exception e)
                {
                    // Errors go to HandleException; the loading dialog is still hidden right
                    // after.
                    HandleException(e, true);
                }
                Dialog.HideLoading();
            });
            return true;
        }
      
        protected virtual bool ShowRedeemPromptPopup(ConsumerCouponItem updated, bool isVisible)
        {
            try
            {
                // Only a visible request with a coupon updates the selection; hiding leaves
                // SelectedCoupon and RedeemedPoint in place, so a later redemption still uses the
                // last chosen coupon.
                if (isVisible && updated != null)
                {
                    SelectedCoupon = updated;
                    RedeemedPoint = updated.Points;
                }
                IsRedeemCouponPopupVisible = isVisible;
            
                return UpdateUi();
            }
            catch (Exception e)
            {
                // Not awaited; the caller gets false right away while the error is handled.
                HandleExceptionAsync(e, false);
                return false;
            }
        }
        /// <summary>
        /// Raises every flag plus RedeemedPointText and IsCouponPopupVisible; the latter has no
        /// setter here, so this is how its change reaches the view. Always returns true.
        /// </summary>
        protected virtual bool UpdateUi()
        {
            RaisePropertyChanged(() => IsFullyRedeemed);
            RaisePropertyChanged(() => IsLackingPoints);
            RaisePropertyChanged(() => IsRedeemCouponPopupVisible);
            RaisePropertyChanged(() => IsRedeemCouponSuccessMessageVisible);
            RaisePropertyChanged(() => IsRedeemCouponFailPopupVisible);

            RaisePropertyChanged(() => RedeemedPointText);
            RaisePropertyChanged(() => IsCouponPopupVisible);
            return true;
        }
        void RedeemSelectedCouponInBackground()
        {
            RunInBackground(async () =>
            {
                try
                {
                    Dialog.ShowLoading(string.Empty);
                    // A missing coupon or customer is sent as id 0 rather than stopping the call.
                    var couponId = SelectedCoupon?.Id ?? 0;
                    var consumerId = Session.SelectedCustomer?.Id ?? 0;
                    var result = await FetchService.RedeemCouponAsync(CurrentSupplier, couponId, consumerId);
                    Dialog.HideLoading();

                    OnFinishRedeeming(result);
                }
                catch (Exception e)
                {
                    // Hidden before the error is handled; the call after the try hides it again on
                    // every path.
                    Dialog.HideLoading();

                    await HandleExceptionAsync(e, true);
                }

                Dialog.HideLoading();
            });
        }
        protected virtual void OnFinishRedeeming(RedeemCouponResponse result)
        {
            // Flags from an earlier attempt are cleared first, so only the current response
            // decides which state shows.
            IsLackingPoints = false;
            IsFullyRedeemed = false;
            IsRedeemCouponPopupVisible = false;
            // A null response counts as a failure. For example, IsSuccessful false,
            // IsFullyRedeemed false and InsufficientPoint 50 give the fail popup with
            // IsLackingPoints true and LackingPoint 50; a null result gives lacking points with
            // LackingPoint 0.
            if (result?.IsSuccessful ?? false)
            {
                OnSuccessfulRedeeming();
            }
            else
            {
                IsRedeemCouponFailPopupVisible = true;

                if (result?.IsFullyRedeemed ?? false)
                {
                    IsFullyRedeemed = true;
                }
                else
                {
                    IsLackingPoints = true;
                    LackingPoint = result?.InsufficientPoint ?? 0;
                }

            }
            UpdateUi();
        }
        protected virtual void OnSuccessfulRedeeming()
        {
            ShowRedeemCouponSuccessMessagePopup(true);
        }
        bool ShowRedeemCouponSuccessMessagePopup(bool isVisible)
        {
            IsRedeemCouponSuccessMessageVisible = isVisible;
            // Every call, even one hiding the message, starts a new five-second timer that hides
            // it again.
            CloseSuccessMessageAfterCoupleOfSeconds();
            return UpdateUi();
        }

         void CloseSuccessMessageAfterCoupleOfSeconds()
        {
            RunInBackground(async () =>
            {
                // Waits 5000 ms, then hides the message and refreshes bindings.
                await Task.Delay(5000);
                IsRedeemCouponSuccessMessageVisible = false;
                UpdateUi();
            });
        }
        protected void GoToMyRewardPage(bool isRefreshing = false)
        {
            // Navigation runs in the background, so callers such as UseCoupon continue without
            // waiting; Initialize runs after navigation only when isRefreshing is set.
            RunInBackground(async () =>
            {
                await Navigation.GoToMyRewardPageAsync(false, false);
                if (isRefreshing) await Initialize();
            });
        }
    

        void CloseFailPopupInBackground()
        {
            RunInBackground(async () =>
            {
                // Hides the fail popup and refreshes bindings from a background task.
                IsRedeemCouponFailPopupVisible = false;
                UpdateUi();
            });
        }

        #endregion Redeemed Coupon
    }
}
