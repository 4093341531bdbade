#nullable enable
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Services;
using ZXing.Net.Mobile.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripDocumentScanningPage : BaseContentPage<TripDocumentScanningViewModel>
    {
        private readonly ZxingBarcodeScannerFlashlightService<WarrantyTaskViewModel> _zxingBarcodeScannerFlashlightService;

        public TripDocumentScanningPage()
        {
            InitializeComponent();
            // Built only after InitializeComponent, because scannerView is created there and would
            // still be null before it.
            _zxingBarcodeScannerFlashlightService = new ZxingBarcodeScannerFlashlightService<WarrantyTaskViewModel>(scannerView);
        }

        /// <summary>
        /// async void is required by the event handler signature, so an exception from the awaited
        /// call has no caller to catch it.
        /// </summary>
        public async void ScannerOverlay_FlashButtonClickedAsync(Button sender, EventArgs e)
        {
            await _zxingBarcodeScannerFlashlightService.ScannerOverlay_FlashButtonClickedAsync();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Both flags are cleared when the page is left so the camera stops capturing and
            // decoding frames while hidden.
            scannerView.IsScanning = false;
            scannerView.IsAnalyzing = false;
            scannerAnimationVersion++;
            ViewExtensions.CancelAnimations(scannerLine);
        }

        int scannerAnimationVersion;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the animation starts again after returning to the page.
            StartScannerLineAnimation();
        }

        /// <summary>
        /// Moves the scanner line from the top to the bottom of the scanner view and snaps it back, pass after pass (as LoadScannerAnimation of TripDocumentScanningPage.ScannerAnimation).
        /// </summary>
        async void StartScannerLineAnimation()
        {
            // The loop runs until the page disappears or another appearance starts a newer loop.
            var version = ++scannerAnimationVersion;
            while (version == scannerAnimationVersion)
            {
                await scannerLine.TranslateTo(0, scannerView.Height - scannerLine.Height, 1500, Easing.Linear);
                await scannerLine.TranslateTo(0, 0, 0);
            }
        }
    }
}
