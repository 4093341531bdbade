/*
 * Binds the barcode scanner page to its view model so that the title, the scanner options and the
 * handling of scan results all come from the view model.
 */
using System.Reactive.Subjects;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.UI.Behaviors;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ZxingBarcodeScannerPage : BaseContentPage<ZxingBarcodeScannerViewModel>
    {
        /// <summary>
        /// Binding paths resolve against the BindingContext, so they only take effect while it
        /// holds a ZxingBarcodeScannerViewModel.
        /// </summary>
        private void ApplyBindings()
        {
            this.SetBinding(TitleProperty, nameof(ZxingBarcodeScannerViewModel.Title));

            // Two-way, so options the scanner view sets are written back to
            // AdjustableScanningOptions.
            scannerView.SetBinding(ZXingScannerView.OptionsProperty, nameof(ZxingBarcodeScannerViewModel.AdjustableScanningOptions), BindingMode.TwoWay);
            // The scanner view runs this command when it reports a scan result.
            scannerView.SetBinding(ZXingScannerView.ScanResultCommandProperty, nameof(ZxingBarcodeScannerViewModel.OnBarcodeScannedCommand));
        }
    }
}
