/*
 * Declares continuous scanning that hands each result string to a callback, and one-shot scans
 * that return a ScannedBarcodeResult. It also builds ZXing MobileBarcodeScanningOptions.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using System;
using System.Threading.Tasks;
using ZXing.Mobile;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IBarcodeScannerService
    {
        Task ScanContinuouslyAsync(Action<string> resultHandler);
        Task<ScannedBarcodeResult> ScanOnceAsync(bool isForCoupon = false);
        Task<ScannedBarcodeResult> ScanOnceAsync(string cartName);
        /// <summary>
        /// This overload and the matching GetAdjustableScanningOptions overload take explicit
        /// delays between frames and before the first frame. The other overloads take none.
        /// </summary>
        Task<ScannedBarcodeResult> ScanOnceAsync(bool isForCoupon, int delayBetweenAnalyzingFramesValue, int initialDelayBeforeAnalyzingFramesValue);
        MobileBarcodeScanningOptions GetAdjustableScanningOptions();
        MobileBarcodeScanningOptions GetAdjustableScanningOptions(int delayBetweenAnalyzingFramesValue, int initialDelayBeforeAnalyzingFramesValue);
    }
}
