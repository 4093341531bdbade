/*
 * Switches the barcode scanner's flashlight on and off from a button click and records its state
 * in IsFlashlightOn. It resolves IFlashlight and IDeviceInfo from the MvvmCross container when
 * constructed. On iOS it turns the light on or off directly through Xamarin.Essentials; on other
 * platforms it calls ToggleTorch on the scanner view.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using MvvmCross;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using ZXing.Net.Mobile.Forms;

namespace Alvevo.Arclight.Base.UI.Services
{
    public class ZxingBarcodeScannerFlashlightService<TViewModel> : BaseContentPage<TViewModel> where TViewModel : BaseViewModel
    {
        private readonly IFlashlight _flashlight;
        private readonly IDeviceInfo _deviceInfo;
        private readonly ZXingScannerView _scannerView;
        
        public ZxingBarcodeScannerFlashlightService(ZXingScannerView scannerView)
        {
            _flashlight = Mvx.IoCProvider.Resolve<IFlashlight>();
            _deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            _scannerView = scannerView;
        }
        
        /// <summary>
        /// Starts false, so the first click always takes the turn-on path.
        /// </summary>
        private bool IsFlashlightOn { get; set; }
        
        public async Task ScannerOverlay_FlashButtonClickedAsync()
        {
            if (IsFlashlightOn)
            {
                await TurnOffFlashlightAsync();
            }
            else
            {
                await TurnOnFlashlightAsync();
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
                // ToggleTorch flips the torch rather than setting a state, so the torch is only
                // correct while IsFlashlightOn matches it.
                _scannerView.ToggleTorch();
            }
            
            // The flag is set only after the platform call finishes, so the next click takes the
            // opposite path.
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
                _scannerView.ToggleTorch();    
            }
            
            IsFlashlightOn = false;
        }
    }
}
