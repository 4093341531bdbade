/*
 * Drives the camera torch on a product scanning page: a button switches it on or off, and leaving
 * the page turns it off and stops the scanner. On iOS the torch goes through the
 * Xamarin.Essentials flashlight service. On other platforms it goes through the scanner view's own
 * toggle. IsFlashlightOn is shared by both paths and decides which way the button switches.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewProductScanningPage : BaseContentPage<NewProductScanningViewModel>
    {
        private readonly IFlashlight _flashlight;
        private readonly IDeviceInfo _deviceInfo;

        public NewProductScanningPage()
        {
            _flashlight = Mvx.IoCProvider.Resolve<IFlashlight>();
            _deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();

            InitializeComponent();
        }

        /// <summary>
        /// This flag is the only record the page keeps of the torch state, and the button icon is
        /// set to match it.
        /// </summary>
        private bool IsFlashlightOn { get; set; }

        private async void ScannerOverlay_FlashButtonClickedAsync(object sender, System.EventArgs e)
        {
            if (IsFlashlightOn)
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
            {
                await _flashlight.TurnOnAsync();
            }
            else
            {
                // ToggleTorch flips the torch rather than setting it, so this turns it on only
                // because the flag said it was off.
                scannerView.ToggleTorch();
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
                scannerView.ToggleTorch();
            }        

            IsFlashlightOn = false;
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            if (IsFlashlightOn)
            {
                // The icon is reset along with the flag so the button matches the off state if the
                // page is shown again.
                await TurnOffFlashlightAsync();
                flashButton.Text = "\ue86d";
            }

            scannerView.IsScanning = false;
            scannerView.IsAnalyzing = false;
        }
    }
}
