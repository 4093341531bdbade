/*
 * Base class for scanner screens: the view sends each ZXing Result to OnBarcodeScannedCommand, and
 * a flag lets only one scan at a time reach the subclass's TryScanningBarcodeAsync. The flag is
 * set before the background run and cleared in a finally after the subclass's task ends, so a
 * handler that throws still allows scanning again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public abstract class ZxingBarcodeScannerBaseViewModel<TParameter, TResult> : BaseViewModel<TParameter, TResult>
    {
        public override string Title => AppResource.Scan;
        /// <summary>
        /// Fixed options from the static service, rebuilt on every read; AdjustableScanningOptions
        /// is a separate, settable set that subclasses assign.
        /// </summary>
        public MobileBarcodeScanningOptions ScanningOptions => ZxingBarcodeScannerService.GetScanningOptions();
        private MobileBarcodeScanningOptions _adjustableScanningOptions;
        public MobileBarcodeScanningOptions AdjustableScanningOptions
        {
            get { return _adjustableScanningOptions; }
            set
            {
                if(Equals(_adjustableScanningOptions, value))
                    return;

                _adjustableScanningOptions = value;
                RaisePropertyChanged(() => AdjustableScanningOptions);
            }
        }

        private bool _isScanningBarcode;

        /// <summary>
        /// Builds a new Command on every read; each execution passes the scanned Result through the
        /// busy check.
        /// </summary>
        public ICommand OnBarcodeScannedCommand => new Command<Result>(result =>
        {
            OnBarcodeScanned(result);
        });

        protected bool IsScanningBarcode
        {
            get { return _isScanningBarcode; }

            set
            {
                if (_isScanningBarcode == value)
                    return;

                _isScanningBarcode = value;
                RaisePropertyChanged(() => IsScanningBarcode);
            }
        }

        private void OnBarcodeScanned(Result result)
        {
            // Scans that arrive while one is being handled are dropped, not queued.
            if (IsScanningBarcode)
                return;

            IsScanningBarcode = true;
            ScanBarcodeInBackground(result);
        }

        private void ScanBarcodeInBackground(Result result)
        {
            RunInBackground(async () => 
            {
                try
                {
                    await TryScanningBarcodeAsync(result);
                }
                finally
                {
                    IsScanningBarcode = false;
                }
            });
        }

        /// <summary>
        /// The guard stays set only until the returned task finishes, so an implementation that
        /// returns early releases it early.
        /// </summary>
        protected abstract Task TryScanningBarcodeAsync(Result result);
    }
}
