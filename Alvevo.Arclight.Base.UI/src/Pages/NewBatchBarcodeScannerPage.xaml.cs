/*
 * Runs the page for a batch barcode scanner, lets the user switch the torch, and stops scanning
 * when the page is left. A private flag records the torch state. Only the two turn-on and turn-off
 * helpers set it, and the click handler and OnDisappearing read it to pick one. On iOS the torch
 * goes through the Essentials flashlight service. Elsewhere the scanner view's ToggleTorch flips
 * it, so the flag must stay in step with the real torch.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using MvvmCross;
using Xamarin.Essentials.Interfaces;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NewBatchBarcodeScannerPage : BaseContentPage<NewBatchBarcodeScannerViewModel>
    {
        private readonly IFlashlight _flashlight;
        private readonly IDeviceInfo _deviceInfo;
        private bool IsFlashlightOn { get; set; }

        public NewBatchBarcodeScannerPage()
        {
            _flashlight = Mvx.IoCProvider.Resolve<IFlashlight>();
            _deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            // Experimental flags have to be set before InitializeComponent builds any control that
            // needs them.
            Device.SetFlags(new string[] { "SwipeView_Experimental" });
            InitializeComponent();
            listView.ItemTemplate = new DataTemplate(LoadDataTemplate);
        }

        private async void ScannerOverlay_FlashButtonClickedAsync(Button sender, EventArgs e)
        {
            if(IsFlashlightOn)
            {
                await TurnOffFlashlightAsync();
                flashButton.Text = "\ue86d";
            }
            else
            {
                await TurnOnFlashlightAsync();
                flashButton.Text = "\ue86c";
            }
        }

        private async Task TurnOnFlashlightAsync()
        {
            if (_deviceInfo.Platform == DevicePlatform.iOS)
                await _flashlight.TurnOnAsync();
            else
                scannerView.ToggleTorch();
            IsFlashlightOn = true;
        }

        private async Task TurnOffFlashlightAsync()
        {
            if(_deviceInfo.Platform == DevicePlatform.iOS)
                await _flashlight.TurnOffAsync();
            else
                scannerView.ToggleTorch();
            IsFlashlightOn = false;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (IsFlashlightOn)
            {
                // OnDisappearing cannot await, so the turn-off runs unawaited.
                _ = TurnOffFlashlightAsync();
                flashButton.Text = "\ue86d";
            }
            // Turning off both scanning and analysis stops the scanner view once the page is no
            // longer visible.
            scannerView.IsScanning = false;
            scannerView.IsAnalyzing = false;
        }
    }
}
