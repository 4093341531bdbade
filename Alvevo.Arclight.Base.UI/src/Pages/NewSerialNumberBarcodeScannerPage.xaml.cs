/*
 * Barcode scanner page that lets the user switch the torch on and off from an overlay button and
 * shuts the torch and scanning down when the page disappears. The flashlight and device-info
 * services come from the MvvmCross IoC container. On iOS the torch goes through the Essentials
 * flashlight, and elsewhere through the scanner view. IsFlashlightOn holds the torch state shared
 * by all of these paths.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NewSerialNumberBarcodeScannerPage : BaseContentPage<NewSerialNumberBarcodeScannerViewModel>
    {
        private readonly IFlashlight _flashlight;
        private readonly IDeviceInfo _deviceInfo;
        
        /// <summary>
        /// The scanner view's torch call only toggles, so this flag must match the real torch
        /// state, or the button would act in reverse.
        /// </summary>
        private bool IsFlashlightOn { get; set; }

        public NewSerialNumberBarcodeScannerPage()
        {
            _flashlight = Mvx.IoCProvider.Resolve<IFlashlight>();
            _deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            
            // Set before InitializeComponent so the flag is in place when the XAML builds its
            // controls.
            Device.SetFlags(new[] { "SwipeView_Experimental" });
            InitializeComponent();
        }

        /// <summary>
        /// Switches the torch to the opposite state, then sets the button glyph for the new state.
        /// </summary>
        private async void ScannerOverlay_FlashButtonClickedAsync(Button sender, System.EventArgs e)
        {
            if (IsFlashlightOn)
            {
                await TurnOffFlashlightAsync();
                this.flashButton.Text = "\uE86D";
            }
            else
            {
                await TurnOnFlashlightAsync();
                this.flashButton.Text = "\uE86C";
            }
        }
        
        private async Task TurnOnFlashlightAsync()
        {
            if (_deviceInfo.Platform == DevicePlatform.iOS)
            {
                await _flashlight.TurnOnAsync();
            }
            else
            {
                // Toggles rather than sets, so this relies on IsFlashlightOn being false here.
                this.scannerView.ToggleTorch();
            }
        
            IsFlashlightOn = true;
        }
        
        private async Task TurnOffFlashlightAsync()
        {
            if (_deviceInfo.Platform == DevicePlatform.iOS)
            {
                await _flashlight.TurnOffAsync();
            }
            else
            {
                this.scannerView.ToggleTorch();
            }

            IsFlashlightOn = false;
        }

        /// <summary>
        /// Turns the torch off and stops camera capture and frame analysis when the page closes,
        /// so neither continues in the background.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (IsFlashlightOn)
            {
                // Not awaited because OnDisappearing is synchronous, so IsFlashlightOn becomes
                // false only once the switch-off call finishes.
                _ = TurnOffFlashlightAsync();
                this.flashButton.Text = "\uE86D";
            }
            this.scannerView.IsScanning = false;
            this.scannerView.IsAnalyzing = false;
        }
    }
}
