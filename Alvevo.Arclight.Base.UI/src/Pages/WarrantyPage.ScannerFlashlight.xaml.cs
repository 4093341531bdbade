/*
 * Ties the warranty page's barcode scanner view to a flashlight service: the constructor loads the
 * XAML, then hands the scanner view to the service, and the overlay's flash-button handler passes
 * each click to it.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WarrantyPage : BaseContentPage<WarrantyTaskViewModel>
	{
        private readonly ZxingBarcodeScannerFlashlightService<WarrantyTaskViewModel> _zxingBarcodeScannerFlashlightService;
        public WarrantyPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, since scannerView is only assigned once the XAML has
            // loaded.
            _zxingBarcodeScannerFlashlightService = new ZxingBarcodeScannerFlashlightService<WarrantyTaskViewModel>(scannerView);
        }

        /// <summary>
        /// An event handler, so it returns void and awaits the service call.
        /// </summary>
        public async void ScannerOverlay_FlashButtonClickedAsync(Button sender, EventArgs e)
        {
            await _zxingBarcodeScannerFlashlightService.ScannerOverlay_FlashButtonClickedAsync();
        }

    }
}
