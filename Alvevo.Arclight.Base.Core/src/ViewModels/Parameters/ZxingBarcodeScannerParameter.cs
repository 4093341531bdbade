/*
 * Configures a Zxing barcode scan. The mode, coupon flag, cart name and result callback are fixed
 * at construction, and the two frame delays can be adjusted afterwards.
 */
using System;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ZxingBarcodeScannerParameter
    {
        public ZxingBarcodeScannerParameter(
            ScanningMode scanningMode,
            Action<string> resultHandler,
            bool isScanningCoupon,
            string cartName)
        {
            ScanningMode = scanningMode;
            ResultHandler = resultHandler;
            IsScanningCoupon = isScanningCoupon;
            CartName = cartName;
        }

        public ScanningMode ScanningMode { get; }

        /// <summary>
        /// A callback supplied by the caller that takes a string. It is stored as given and never
        /// checked for null.
        /// </summary>
        public Action<string> ResultHandler { get; }

        public bool IsScanningCoupon { get; }

        public string CartName { get; }

        /// <summary>
        /// Both delays are plain ints that default to 0 until assigned. Their unit is decided by
        /// whatever code reads them.
        /// </summary>
        public int InitialDelayBeforeAnalyzingFrames { get; set; }

        public int DelayBetweenAnalyzingFramesEntry { get; set; }
    }
}
