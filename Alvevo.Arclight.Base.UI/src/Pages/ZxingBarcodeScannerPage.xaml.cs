/*
 * Hosts a barcode scanner view with a torch toggle and an animated popup panel. Scanning and
 * analysis run only while the page is visible. On iOS the torch goes through the resolved
 * flashlight service, which is switched off when the page disappears and switched back on when it
 * reappears. Other platforms use the scanner view's own torch toggle. A change to the view model's
 * popup property flips a local flag, which animates the panel and its two backgrounds in or out.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using FFImageLoading.Svg.Forms;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ZxingBarcodeScannerPage : BaseContentPage<ZxingBarcodeScannerViewModel>
    {
        private readonly IFlashlight _flashlight;
        private readonly IDeviceInfo _deviceInfo;
        /// <summary>
        /// Popup state as last animated; it starts false, so the constructor call hides the panel.
        /// </summary>
        bool _isPanelOn;
        /// <summary>
        /// Set when the page disappears with the iOS torch on, so OnAppearing knows to turn it back
        /// on.
        /// </summary>
        bool _restoreFlashlight;
        public ZxingBarcodeScannerPage()
        {
            _flashlight = Mvx.IoCProvider.Resolve<IFlashlight>();
            _deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            InitializeComponent();
            CouponSuccessfulPopup(_isPanelOn);
            // The panel starts 100 units below its place; showing slides it to 0, and hiding
            // slides it back to 100.
            InitialLoadingPanel.TranslationY = 100;
        }


        private bool IsFlashlightOn { get; set; }

        private readonly uint _transitionSpeed = 300;

        async void ScannerOverlay_FlashButtonClickedAsync(Button sender, EventArgs e)
        {
            // IsFlashlightOn is the page's own record; the hardware torch state is never queried.
            if (IsFlashlightOn)
                await TurnOffFlashlightAsync();
            else
                await TurnOnFlashlightAsync();
        }

        async Task TurnOnFlashlightAsync()
        {
            // ToggleTorch flips the torch instead of setting it, so on non-iOS platforms
            // IsFlashlightOn must match the real state for the toggle to land where intended.
            if (_deviceInfo.Platform == DevicePlatform.iOS)
                await _flashlight.TurnOnAsync();
            else
                scannerView.ToggleTorch();

            IsFlashlightOn = true;
        }

        async Task TurnOffFlashlightAsync()
        {
            if (_deviceInfo.Platform == DevicePlatform.iOS)
                await _flashlight.TurnOffAsync();
            else
                scannerView.ToggleTorch();

            IsFlashlightOn = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            scannerView.IsScanning = true;
            scannerView.IsAnalyzing = true;
            if (_restoreFlashlight)
            {
                _restoreFlashlight = false;
                // The task is discarded because OnAppearing is synchronous and cannot await it.
                _ = TurnOnFlashlightAsync();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            scannerView.IsScanning = false;
            scannerView.IsAnalyzing = false; 
            // Only the iOS torch is switched off on leaving; on other platforms the torch is left
            // as it is.
            if (IsFlashlightOn && _deviceInfo.Platform == DevicePlatform.iOS)
            {
                _restoreFlashlight = true;
                _ = TurnOffFlashlightAsync();
            }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Calls ShowPopup each time CouponSuccessfulPopupVisible changes.
            this.OnChanged(ViewModel, () => ViewModel.CouponSuccessfulPopupVisible, ShowPopup);

        }

        void ShowPopup()

        {
            // Flips the flag rather than reading the property, so a change to true then to false
            // shows the panel and then hides it.
            _isPanelOn = !_isPanelOn;
            CouponSuccessfulPopup(_isPanelOn);

        }
        

        void CouponSuccessfulPopup(bool isVisible)
        {
            if (isVisible)
            { 
                InitialLoadingPanel.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;
                // Opacities are reset to 0 so each show fades from invisible. Backgrounds fade to
                // 0.4 over 300 ms, and the panel fades to 1 in 100 ms while sliding up over 300
                // ms.
                InitialLoadingPanelBg.Opacity = 0;
                InitialLoadingPanelBgTopBar.Opacity = 0;
                InitialLoadingPanel.Opacity = 0;
                Task.WhenAll(
                    InitialLoadingPanelBg.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0.4, _transitionSpeed, Easing.CubicInOut),
                    InitialLoadingPanel.FadeTo(1, 100, Easing.CubicInOut),
                     InitialLoadingPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut));

            }

            else
            {
                // Slides the panel down to offset 100 and fades all three elements to 0 over
                // _transitionSpeed milliseconds.
                Task.WhenAll(
                    InitialLoadingPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    InitialLoadingPanel.FadeTo(0,_transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBgTopBar.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    InitialLoadingPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut)
                    );
                InitialLoadingPanel.IsVisible = isVisible;
                InitialLoadingPanelBg.IsVisible = isVisible;
                InitialLoadingPanelBgTopBar.IsVisible = isVisible;
            
            }

        }

    }
}
