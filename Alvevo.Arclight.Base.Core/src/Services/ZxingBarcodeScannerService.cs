using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;
using ZXing;
using ZXing.Mobile;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Opens the scanner view model through navigation and builds the ZXing options it uses.
    /// </summary>
    public class ZxingBarcodeScannerService : IBarcodeScannerService
    {
        private readonly IMvxNavigationService _navigation;
        private readonly IPreferences _preferences;

        /// <summary>
        /// The frame delays are read from device preferences on each access. Both default to 10 ms
        /// when no value is stored.
        /// </summary>
        public int DelayBetweenAnalyzingFramesValue => _preferences.Get(delayBetweenAnalyzingFramesKey, 10);
        public int InitialDelayBeforeAnalyzingFramesValue => _preferences.Get(initialDelayBeforeAnalyzingFrames, 10);
        /// <summary>
        /// These keys also name the stored preferences. Renaming one makes previously saved values
        /// unreachable, so the 10 ms default comes back.
        /// </summary>
        public static string delayBetweenAnalyzingFramesKey = "DelayBetweenFrames";
        public static string initialDelayBeforeAnalyzingFrames = "InitialDelayBeforeFrames";

        public ZxingBarcodeScannerService(IMvxNavigationService navigation, IPreferences preferences)
        {
            _navigation = navigation;
            _preferences = preferences;
        }

        /// <summary>
        /// Scanned codes arrive through resultHandler instead of a return value. The task ends when
        /// the navigation call completes.
        /// </summary>
        public async Task ScanContinuouslyAsync(Action<string> resultHandler)
        {
            ZxingBarcodeScannerParameter parameters = new ZxingBarcodeScannerParameter(ScanningMode.ScanContinuously, resultHandler, isScanningCoupon: false, cartName: null);
            await _navigation.Navigate<ZxingBarcodeScannerViewModel, ZxingBarcodeScannerParameter>(parameters);
        }

        /// <summary>
        /// Returns the result the scanner view model closes with. isForCoupon is passed through to
        /// that view model.
        /// </summary>
        public async Task<ScannedBarcodeResult> ScanOnceAsync(bool isForCoupon = false)
        {
            ZxingBarcodeScannerParameter parameters = new ZxingBarcodeScannerParameter(ScanningMode.ScanOnce, resultHandler: null, isScanningCoupon: isForCoupon, cartName: null);
            return await _navigation.Navigate<ZxingBarcodeScannerViewModel, ZxingBarcodeScannerParameter, ScannedBarcodeResult>(parameters);
        }

        /// <summary>
        /// Same single scan as the overload above, but tagged with a cart name instead of the
        /// coupon flag.
        /// </summary>
        public async Task<ScannedBarcodeResult> ScanOnceAsync(string cartName)
        {
            ZxingBarcodeScannerParameter parameters = new ZxingBarcodeScannerParameter(ScanningMode.ScanOnce, cartName: cartName, resultHandler: null, isScanningCoupon: false);
            return await _navigation.Navigate<ZxingBarcodeScannerViewModel, ZxingBarcodeScannerParameter, ScannedBarcodeResult>(parameters);
        }

        /// <summary>
        /// Passes per-call frame delays on the parameter, so they replace the stored preferences
        /// for this one scan.
        /// </summary>
        public async Task<ScannedBarcodeResult> ScanOnceAsync(bool isForCoupon, int delayBetweenAnalyzingFramesValue, int initialDelayBeforeAnalyzingFramesValue)
        {
            ZxingBarcodeScannerParameter parameters = new ZxingBarcodeScannerParameter(ScanningMode.ScanOnce, resultHandler: null, isScanningCoupon: isForCoupon, cartName: null)
            {
                DelayBetweenAnalyzingFramesEntry = delayBetweenAnalyzingFramesValue,
                InitialDelayBeforeAnalyzingFrames = initialDelayBeforeAnalyzingFramesValue
            };

            return await _navigation.Navigate<ZxingBarcodeScannerViewModel, ZxingBarcodeScannerParameter, ScannedBarcodeResult>(parameters);
        }

        /// <summary>
        /// Fixed options: 10 ms between frames and 15 ms before the first frame. Nothing here reads
        /// preferences.
        /// </summary>
        public static MobileBarcodeScanningOptions GetScanningOptions()
            => new MobileBarcodeScanningOptions()
            {
                // Remove Auto Rotate for the scan Function. This already does this by default.
                AutoRotate = false,

                // Only scan these barcode formats. This saves time by not trying to decode for other barcodes
                PossibleFormats = new List<BarcodeFormat>
                {
                    BarcodeFormat.AZTEC,
                    BarcodeFormat.CODE_128,
                    BarcodeFormat.CODE_39,
                    BarcodeFormat.CODE_93,
                    BarcodeFormat.EAN_13,
                    BarcodeFormat.EAN_8,
                    BarcodeFormat.UPC_E,
                    BarcodeFormat.QR_CODE,
                    BarcodeFormat.PDF_417,
                },

                // Delay between continuous scans (2s) to remove reading doubles
                // Note that it's only valid for ScanContinuous
                DelayBetweenContinuousScans = 2000,

                // Time between analyzing (scanning) frames in milliseconds, default 0.
                // Set this to a higher value (like 300) to save cpu power
                DelayBetweenAnalyzingFrames = 10,

                // The delayed amount of time in milliseconds before beginning to scan the frames, default 0.
                // This allows someone to focus the camera/frame on the barcode before it starts scanning. 
                // This can only be set to MobileBarcodeScanningOptions and not the MobileBarcodeScanner itself
                InitialDelayBeforeAnalyzingFrames = 15,

                // Set the options for pure barcodes.
                // https://developers.google.com/zxing/v2.0/wrappers/apidocs/com/google/zxing/DecodeHintType.html#PURE_BARCODE
                PureBarcode = false,

                UseNativeScanning = true,

                // Tries to decode the image in multiple ways.
                // NOTE: This can slow down scan speed
                // Use this if you're having trouble with scanning particular barcodes. 
                TryHarder = true,

                // Tries to scan in both normal and inverted mode, this may slow down the scanning.
                TryInverted = false,
            };

        /// <summary>
        /// Same options as GetScanningOptions, except that both frame delays come from preferences,
        /// 10 ms each when unset.
        /// </summary>
        public MobileBarcodeScanningOptions GetAdjustableScanningOptions()
            => new MobileBarcodeScanningOptions()
            {
                // Remove Auto Rotate for the scan Function. This already does this by default.
                AutoRotate = false,

                // Only scan these barcode formats. This saves time by not trying to decode for other barcodes
                PossibleFormats = new List<BarcodeFormat>
                {
                    BarcodeFormat.AZTEC,
                    BarcodeFormat.CODE_128,
                    BarcodeFormat.CODE_39,
                    BarcodeFormat.CODE_93,
                    BarcodeFormat.EAN_13,
                    BarcodeFormat.EAN_8,
                    BarcodeFormat.UPC_E,
                    BarcodeFormat.QR_CODE,
                    BarcodeFormat.PDF_417,
                },

                // Delay between continuous scans (2s) to remove reading doubles
                // Note that it's only valid for ScanContinuous
                DelayBetweenContinuousScans = 2000,

                // Time between analyzing (scanning) frames in milliseconds, default 0.
                // Set this to a higher value (like 300) to save cpu power
                DelayBetweenAnalyzingFrames = DelayBetweenAnalyzingFramesValue,

                // The delayed amount of time in milliseconds before beginning to scan the frames, default 0.
                // This allows someone to focus the camera/frame on the barcode before it starts scanning. 
                // This can only be set to MobileBarcodeScanningOptions and not the MobileBarcodeScanner itself
                InitialDelayBeforeAnalyzingFrames = InitialDelayBeforeAnalyzingFramesValue,

                // Set the options for pure barcodes.
                // https://developers.google.com/zxing/v2.0/wrappers/apidocs/com/google/zxing/DecodeHintType.html#PURE_BARCODE
                PureBarcode = false,

                UseNativeScanning = true,

                // Tries to decode the image in multiple ways.
                // NOTE: This can slow down scan speed
                // Use this if you're having trouble with scanning particular barcodes. 
                TryHarder = true,

                // Tries to scan in both normal and inverted mode, this may slow down the scanning.
                TryInverted = false,
            };
        
        /// <summary>
        /// Same options as above, with both frame delays taken from the caller instead.
        /// </summary>
        public MobileBarcodeScanningOptions GetAdjustableScanningOptions(
            int delayBetweenAnalyzingFramesValue, int initialDelayBeforeAnalyzingFramesValue)
            => new MobileBarcodeScanningOptions()
            {
                // Remove Auto Rotate for the scan Function. This already does this by default.
                AutoRotate = false,

                // Only scan these barcode formats. This saves time by not trying to decode for other barcodes
                PossibleFormats = new List<BarcodeFormat>
                {
                    BarcodeFormat.AZTEC,
                    BarcodeFormat.CODE_128,
                    BarcodeFormat.CODE_39,
                    BarcodeFormat.CODE_93,
                    BarcodeFormat.EAN_13,
                    BarcodeFormat.EAN_8,
                    BarcodeFormat.UPC_E,
                    BarcodeFormat.QR_CODE,
                    BarcodeFormat.PDF_417,
                },

                // Delay between continuous scans (2s) to remove reading doubles
                // Note that it's only valid for ScanContinuous
                DelayBetweenContinuousScans = 2000,

                // Time between analyzing (scanning) frames in milliseconds, default 0.
                // Set this to a higher value (like 300) to save cpu power
                DelayBetweenAnalyzingFrames = delayBetweenAnalyzingFramesValue,

                // The delayed amount of time in milliseconds before beginning to scan the frames, default 0.
                // This allows someone to focus the camera/frame on the barcode before it starts scanning. 
                // This can only be set to MobileBarcodeScanningOptions and not the MobileBarcodeScanner itself
                InitialDelayBeforeAnalyzingFrames = initialDelayBeforeAnalyzingFramesValue,

                // Set the options for pure barcodes.
                // https://developers.google.com/zxing/v2.0/wrappers/apidocs/com/google/zxing/DecodeHintType.html#PURE_BARCODE
                PureBarcode = false,

                UseNativeScanning = true,

                // Tries to decode the image in multiple ways.
                // NOTE: This can slow down scan speed
                // Use this if you're having trouble with scanning particular barcodes. 
                TryHarder = true,

                // Tries to scan in both normal and inverted mode, this may slow down the scanning.
                TryInverted = false,
            };
    }
}
