/*
 * Drives a coupon detail page from the coupon item passed in as InitialParameter, on top of
 * BaseCouponViewModel. Initialize works in the background: it subscribes to push-notification
 * messages, fetches the customer's redeemed entries for this coupon, builds the barcode, and sets
 * which tabs and buttons show from the view mode and IsCouponUsable. Each later push notification
 * refetches that list and shows the used-coupon popup once the entry is gone or marked used.
 * Redeeming and using go through base-class overrides, and the popup flags combine into
 * IsCouponPopupVisible. The navigation commands close the page and refresh either the coupon list
 * or the reward page.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class CouponDetailsViewModel : BaseCouponViewModel
    {
        public CouponDetailsViewModel(IFetchService fetchService)
            : base(fetchService)
        {
        }

        /// <summary>
        /// Each read of this property builds a new Command, which refreshes the last opened coupon
        /// list and then closes this page.
        /// </summary>
        public Command CloseSuccessfulRedeemingPopupCommand => new(async () =>
        {
             await CloseAndGoToCouponListPageAsync();
        });


        #region Properties
        /// <summary>
        /// Returns the coupon's Code, not its Title, or an empty string when no parameter was
        /// given.
        /// </summary>
        public string CouponName => InitialParameter?.Code ?? "";

        string _fulfillerName;
        public string FulfillerName
        {
            get => _fulfillerName;
            private set
            {
                // An ordinal comparison means the change event is raised only when the text really
                // differs.
                if (string.Equals(_fulfillerName, value, StringComparison.Ordinal)) return;
                _fulfillerName = value;
                RaisePropertyChanged(() => FulfillerName);
            }
        }

        bool _isUsingCouponPopupVisible;
        public bool IsUsingCouponPopupVisible
        {
            get => _isUsingCouponPopupVisible;
            private set
            {
                if (_isUsingCouponPopupVisible == value) return;

                _isUsingCouponPopupVisible = value;
                // IsCouponPopupVisible is computed partly from this flag, so its change is raised
                // too.
                RaisePropertyChanged(() => IsCouponPopupVisible);
                RaisePropertyChanged(() => IsUsingCouponPopupVisible);
            }
        }

        /// <summary>
        /// Adds this class's using-coupon popup to the popup flags checked, so the result is true
        /// when any one of the four is set.
        /// </summary>
        public override bool IsCouponPopupVisible =>
            IsRedeemCouponFailPopupVisible ||
            IsRedeemCouponPopupVisible ||
            IsUsingCouponPopupVisible ||
            IsRedeemCouponSuccessMessageVisible;

        bool _isQrTabVisible;
        public bool IsQrTabVisible
        {
            get => _isQrTabVisible;
            private set
            {
                if (_isQrTabVisible == value) return;
                _isQrTabVisible = value;
                // VisibleHeaderCount is derived from this flag, so it is raised alongside it.
                RaisePropertyChanged(() => VisibleHeaderCount);
                RaisePropertyChanged(() => IsQrTabVisible);
            }
        }

        bool _isDescriptionVisible;
        public bool IsDescriptionVisible
        {
            get => _isDescriptionVisible;
            private set
            {
                if (_isDescriptionVisible == value) return;
                _isDescriptionVisible = value;
                RaisePropertyChanged(() => VisibleHeaderCount);
                RaisePropertyChanged(() => IsDescriptionVisible);
            }
        }

        public int BarcodeWidth
        {
            get => 200;
        }

        /// <summary>
        /// ConfirmRedeemCouponCommand passes this value to the redeem prompt.
        /// </summary>
        protected override ConsumerCouponItem SelectedCoupon => InitialParameter;

        /// <summary>
        /// Falls back to 0 points when no coupon parameter is present.
        /// </summary>
        protected override decimal RedeemedPoint => InitialParameter?.Points ?? 0;

        bool _isRedeemButtonVisible;
        public bool IsRedeemButtonVisible
        {
            get => _isRedeemButtonVisible;
            private set
            {
                if (_isRedeemButtonVisible == value) return;
                _isRedeemButtonVisible = value;
                RaisePropertyChanged(() => IsRedeemButtonVisible);
            }
        }
        /// <summary>
        /// In RedeemingCoupon mode the redeem button is shown; Initialize reads this once.
        /// </summary>
        bool IsComingFromRedeemableCouponPage => InitialParameter?.ViewMode == NorroVoEnum.RedeemingCoupon;

        bool _isUseButtonVisible;
        public bool IsUseButtonVisible
        {
            get => _isUseButtonVisible;
            private set
            {
                if (_isUseButtonVisible == value) return;
                _isUseButtonVisible = value;
                RaisePropertyChanged(() => IsUseButtonVisible);
            }
        }
        /// <summary>
        /// In UsingCoupon mode the use button and QR tab are shown, but only when IsCouponUsable
        /// also passes.
        /// </summary>
        bool IsComingFromRewardHistoryPage => InitialParameter?.ViewMode == NorroVoEnum.UsingCoupon;

        /// <summary>
        /// Holds the API result; it is null after a failed fetch, and GetRedeemed swaps a null list
        /// for an empty one.
        /// </summary>
        private List<ConsumerRedeemedCouponItem> _redeemedList;
        private List<ConsumerRedeemedCouponItem> RedeemedList
        {
            get => _redeemedList;
            set
            {
                if (Equals(RedeemedList, value)) return;
                _redeemedList = value;
                RaisePropertyChanged(() => RedeemedList);
            }
        }

        /// <summary>
        /// The entry in RedeemedList whose CouponLogId matches this coupon's; IsCouponUsable and
        /// CheckLastScanningStatusAfterUsedAsync set it through GetRedeemed.
        /// </summary>
        private ConsumerRedeemedCouponItem _redeemed;
        private ConsumerRedeemedCouponItem Redeemed
        {
            get => _redeemed;
            set
            {
                if (Equals(_redeemed, value)) return;
                _redeemed = value;
                RaisePropertyChanged(() => Redeemed);
            }
        }

        /// <summary>
        /// Set once in Initialize from CreateBarcode.
        /// </summary>
        string _barcodeValue;
        public string BarcodeValue
        {
            get => _barcodeValue;
            set
            {
                if (string.Equals(_barcodeValue, value, StringComparison.Ordinal)) return;
                _barcodeValue = value;
                RaisePropertyChanged(() => BarcodeValue);
            }
        }

        /// <summary>
        /// Falls back to the literal "Coupon Name" when there is no parameter.
        /// </summary>
        public override string Title => InitialParameter?.Title ?? "Coupon Name";

        public string PointsText => InitialParameter?.PointsText ?? string.Empty;

        public string MinimumSpendingText => InitialParameter?.MinimumSpendingText ?? string.Empty;

        public string CappedAtText => InitialParameter?.CappedAtText ?? string.Empty;

        public bool IsCappedAtVisible => false;

        public string Description => InitialParameter?.Description ?? string.Empty;

        public string BannerImageUrl => InitialParameter?.BannerImageUrl ?? string.Empty;

        public string Code => InitialParameter?.Code ?? string.Empty;

        public string DateRangeText => InitialParameter?.DateRangeText ?? string.Empty;

        /// <summary>
        /// Starts as an empty collection; the setter swaps in a new one only when it is a different
        /// object.
        /// </summary>
        ObservableCollection<Models.WordPress.WpImage> _images = new ObservableCollection<Models.WordPress.WpImage>();
        public ObservableCollection<Models.WordPress.WpImage> Images
        {
            get => _images;
            set
            {
                if (Equals(Images, value)) return;
                _images = value;
                RaisePropertyChanged(() => Images);
            }
        }

        /// <summary>
        /// The getter always returns false and the setter stores nothing, so setting true raises a
        /// change event while the value read back stays false.
        /// </summary>
        public bool IsBusy
        {
            get => false;
            set
            {
                if (IsBusy == value) return;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public ICommand DisplayCouponQrCodeCommand => new Command(async () =>
        {
            await GenerateQrCodeAsync();
        });

        /// <summary>
        /// IsGenerateQrButtonVisible is the inverse of this flag, so both changes are raised.
        /// </summary>
        bool _isQrCodeVisible;
        public bool IsQrCodeVisible
        {
            get => _isQrCodeVisible;
            private set
            {
                if (_isQrCodeVisible == value) return;
                _isQrCodeVisible = value;

                RaisePropertyChanged(() => IsGenerateQrButtonVisible);
                RaisePropertyChanged(() => IsQrCodeVisible);
            }
        }

        /// <summary>
        /// Separate from the inherited IsRedeemCouponFailPopupVisible that OnFinishRedeeming sets;
        /// OnClosingAllPopup clears both.
        /// </summary>
        bool _redeemCouponFailPopupVisible;
        public bool RedeemCouponFailPopupVisible
        {
            get => _redeemCouponFailPopupVisible;
            private set
            {
                if (_redeemCouponFailPopupVisible == value) return;

                _redeemCouponFailPopupVisible = value;
                RaisePropertyChanged(() => RedeemCouponFailPopupVisible);
            }
        }

        public string GenerateQrText => Resources.AppResource.GenerateQrText;
        public bool IsGenerateQrButtonVisible => !IsQrCodeVisible;

        /// <summary>
        /// Confirm passes the coupon with true; cancel passes null with false, closing the prompt.
        /// </summary>
        public ICommand ConfirmRedeemCouponCommand => new Command(() =>
        {
            ShowRedeemPromptPopup(SelectedCoupon, true);
        });

        public ICommand CancelRedeemCouponCommand => new Command(() =>
        {
            ShowRedeemPromptPopup(null, false);
        });

        public Command GoToMyRewardPageCommand => 
            new (() => 
            {
                CloseCurrentPageAndShowMyRewardPage();
            });

        /// <summary>
        /// Ranges from 0 to 2: with both the QR tab and the description visible it returns 2, with
        /// only the description 1.
        /// </summary>
        public int VisibleHeaderCount
        {
            get
            {
                var count = 0;
                if (IsQrTabVisible) count++;
                if (IsDescriptionVisible) count++;
                return count;
            }
        }
        #endregion


        #region Methods
        /// <summary>
        /// 0 when there is no parameter or log id; IsCouponUsable then falls back to a lookup in
        /// RedeemedList.
        /// </summary>
        int CouponLogId => InitialParameter?.CouponLogId ?? 0;
        /// <summary>
        /// Shows the QR code and raises its notifications; returns true, or false after handing any
        /// exception to HandleExceptionAsync.
        /// </summary>
        private async Task<bool> GenerateQrCodeAsync()
        {
            try
            {
                IsQrCodeVisible = true;
                return UpdateUiQrCode();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the barcode text from the coupon and the session's selected customer through
        /// CouponService.
        /// </summary>
        private string CreateBarcode()
        {
            var customer = Session.SelectedCustomer;
            var coupon = InitialParameter;

            return CouponService.GetBarcodeForUsingCoupon(coupon, customer);
        }

        /// <summary>
        /// Only raises change events for the QR-related properties without changing state, and
        /// always returns true.
        /// </summary>
        private bool UpdateUiQrCode()
        {
            RaisePropertyChanged(() => IsQrTabVisible);
            RaisePropertyChanged(() => BarcodeValue);
            RaisePropertyChanged(() => IsQrCodeVisible);
            RaisePropertyChanged(() => IsGenerateQrButtonVisible);
            return true;
        }

        /// <summary>
        /// Returns a completed task at once while the work goes on in the background. UpdateUi,
        /// UpdateUiQrCode and HideLoading run after the try block, so the loading indicator is
        /// dismissed even when a step throws.
        /// </summary>
        public override Task Initialize()
        {
            Func<Task> bgUiOperation = async () =>
            {
                try
                {
                    SubscribeToEvents();
                    // The redeemed list must be loaded before the flags below are computed,
                    // because IsCouponUsable looks up Redeemed in it when CouponLogId is 0. A
                    // failed fetch yields no list, which is read as empty, so the coupon then
                    // counts as not usable.
                    RedeemedList = await GetRedeemedCouponListFromApiAsync();

                    // Example: in UsingCoupon mode with CouponLogId 5 and a coupon neither
                    // upcoming nor past, this sets both the QR tab and the use button to true; in
                    // RedeemingCoupon mode both are false and only the redeem button shows.
                    BarcodeValue = CreateBarcode();
                    IsQrTabVisible = IsUseButtonVisible = (IsComingFromRewardHistoryPage && IsCouponUsable());
                    IsDescriptionVisible = true;
                    IsRedeemButtonVisible = IsComingFromRedeemableCouponPage;
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }

                UpdateUi();
                UpdateUiQrCode();
                Dialog.HideLoading();
            };

            RunInBackground(bgUiOperation);
            return Task.CompletedTask;
        }



        /// <summary>
        /// Returns false without changing state when the fetch fails. Otherwise it replaces the
        /// list and finds this coupon's entry. It shows the used-coupon popup when the entry is
        /// missing or IsUsed is true, and returns false when an unused entry is still listed.
        /// </summary>
        private async Task<bool> CheckLastScanningStatusAfterUsedAsync()
        {
            // check qr code only after scan qr coupon
            var fetchedList = await GetRedeemedCouponListFromApiAsync();
            if (fetchedList == null)
                return false;
            RedeemedList = fetchedList;
            Redeemed = GetRedeemed();

            // A missing entry is taken to mean the coupon has been consumed.
            if (Redeemed == null) // if not found, show popup
                return ShowCouponIsUsedPopup();

            if (!(Redeemed?.IsUsed ?? false))
                return false;

            PrintingService.PrintDebugInfo("todo: AFTER COUPON IS USED, show my rewards page");
            return ShowCouponIsUsedPopup();
        }

        /// <summary>
        /// The flag's setter also raises IsCouponPopupVisible; the result of UpdateUi is returned.
        /// </summary>
        private bool ShowCouponIsUsedPopup()
        {
            IsUsingCouponPopupVisible = true;
            return UpdateUi();
        }

        /// <summary>
        /// Exceptions are logged and turned into null. Initialize stores that null, which is later
        /// read as an empty list, while CheckLastScanningStatusAfterUsedAsync returns false on it.
        /// </summary>
        private async Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponListFromApiAsync()
        {
            try
            {
                var coupon = InitialParameter;
                var customer = Session.SelectedCustomer;
                return await FetchService.GetRedeemedCouponListByCustomerAndCouponAsync(CurrentSupplier, customer, coupon, ConstantValues.PageSizeForRedeeemedCoupons);
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                return null;
            }
        }

        /// <summary>
        /// Upcoming or past coupons fail first. A positive CouponLogId passes without a list
        /// lookup. Otherwise the coupon passes only if GetRedeemed finds an entry, which also sets
        /// Redeemed as a side effect.
        /// </summary>
        private bool IsCouponUsable()
        {
            if (InitialParameter?.IsUpcoming ?? false) return false;

            if (InitialParameter?.IsPast ?? false) return false;

            if (CouponLogId > 0) return true;

            Redeemed = GetRedeemed();
            return (Redeemed != null);
        }

        /// <summary>
        /// The image URL is used both as the attachment and as the title, and sharing is enabled;
        /// EnsureSingleNavigationAsync wraps the navigation call.
        /// </summary>
        public async void NavigateToImageViewIOSAsync(Models.WordPress.WpImage image)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var imageUrlAttachment = image.Url;
                await Navigation
                    .Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter>(
                        new ViewImageAttachmentParameter
                        {
                            ImageUrlAttachment = imageUrlAttachment,
                            ImageTitle = imageUrlAttachment,
                            EnableImageSharing = true
                        });
            });
        }
        #endregion

        #region Overrides

        /// <summary>
        /// On success it hides loading and clears the fail popup. On failure, including a null
        /// result, it shows the fail popup and copies InsufficientPoint into LackingPoint only when
        /// a result exists. The base handler runs last in both cases.
        /// </summary>
        protected override void OnFinishRedeeming(RedeemCouponResponse result)
        {
            if (result?.IsSuccessful ?? false)
            {
                Dialog.HideLoading();
                IsRedeemCouponFailPopupVisible = false;
            }

            else
            {
                IsRedeemCouponFailPopupVisible = true;
                if (result != null)
                    LackingPoint = result.InsufficientPoint;
            }

            base.OnFinishRedeeming(result);
        }

        /// <summary>
        /// Raises this class's bound properties, then returns whatever the base UpdateUi returns.
        /// </summary>
        protected override bool UpdateUi()
        {
            RaisePropertyChanged(() => CouponName);
            RaisePropertyChanged(() => FulfillerName);
            RaisePropertyChanged(() => IsUsingCouponPopupVisible);
            RaisePropertyChanged(() => IsRedeemCouponFailPopupVisible);
            RaisePropertyChanged(() => IsRedeemButtonVisible);
            RaisePropertyChanged(() => IsUseButtonVisible);
            RaisePropertyChanged(() => IsQrTabVisible);
            RaisePropertyChanged(() => LackingPointText);
            return base.UpdateUi();
        }

        /// <summary>
        /// Using a coupon here only reveals its QR code, done in the background.
        /// </summary>
        protected override void UseCoupon()
        {
            Func<Task> bgUiOperation = async () =>
            {
                await GenerateQrCodeAsync();
            };
            RunInBackground(bgUiOperation);
        }

        /// <summary>
        /// Clears every popup flag, including both fail-popup flags; there is no await, so the body
        /// runs synchronously.
        /// </summary>
        protected override async Task OnClosingAllPopup()
        {
            IsRedeemCouponFailPopupVisible = false;
            IsRedeemCouponPopupVisible = false;
            RedeemCouponFailPopupVisible = false;
            IsRedeemCouponSuccessMessageVisible = false;
            IsUsingCouponPopupVisible = false;
            UpdateUi();
        }

        /// <summary>
        /// Registers this instance for the "PushNotificationUpdated" message; each message updates
        /// the badge, which also starts the used-status check.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object>(this,
                "PushNotificationUpdated", (sender) =>
                {
                    UpdateNotificationBadge();
                });
        }

        /// <summary>
        /// After the base badge update, starts the background used-coupon check. The catch covers
        /// only starting that work, not failures inside the background task.
        /// </summary>
        protected override void UpdateNotificationBadge()
        {
            try
            {
                base.UpdateNotificationBadge();
                ClosePageAndShowMyRewardPageAfterUsed();
            }
            catch(Exception ex)
            {
                HandleException(ex);
            }
        }

        private void ClosePageAndShowMyRewardPageAfterUsed()
        {
            Func<Task> bgUiWork = async () =>
            {
                await CheckLastScanningStatusAfterUsedAsync();
            };
            RunInBackground(bgUiWork);
        }

        /// <summary>
        /// The reward page's past tab is selected before this page closes, so the change is in
        /// place when the user returns.
        /// </summary>
        private void CloseCurrentPageAndShowMyRewardPage()
        {
            Func<Task> bgUiWork = async () =>
            {
                ShowPastTabInMyRewardPage();
                await Navigation.Close(this);
            };
            RunInBackground(bgUiWork);
        }

        private void ShowPastTabInMyRewardPage()
        {
            // Does nothing unless the parameter is a redeemed coupon item with a non-null Sender.
            if (InitialParameter is not ConsumerRedeemedCouponItem redeemed) return;
            UserRewardViewModel sender = redeemed.Sender;
            if (sender == null) return;
            sender.ShowPastTab();
        }
        /// <summary>
        /// Replaces a null list with an empty one, then returns the first entry whose CouponLogId
        /// matches this coupon's, or null if none does.
        /// </summary>
        private ConsumerRedeemedCouponItem GetRedeemed() => (RedeemedList ??= new List<ConsumerRedeemedCouponItem>()).FirstOrDefault(i => i.CouponLogId == CouponLogId);

        private async Task CloseAndGoToCouponListPageAsync()
        {
            
            try
            {
                // The last opened coupon list, when there is one, is refreshed with false before
                // this page closes; any exception goes to HandleExceptionAsync.
                CouponListViewModel.LastOpenedPage?.InitializeCouponList(false);
                await Navigation.Close(this);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
        }
        #endregion
    }
}
