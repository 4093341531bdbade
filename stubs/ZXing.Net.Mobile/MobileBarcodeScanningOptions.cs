// Stand-in for ZXing.Mobile.MobileBarcodeScanningOptions (ZXing.Net.Mobile, not served here): the options the
// scanner pages set, and the ZXing.Net reader they configure for decoding a frame or an image.
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public MobileBarcodeScanningOptions()
        {
            PossibleFormats = new List<BarcodeFormat>();
        }

        /// <summary>Empty means every format ZXing.Net reads.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; }

        public bool? TryHarder { get; set; }

        public bool? TryInverted { get; set; }

        public bool? PureBarcode { get; set; }

        public bool? AutoRotate { get; set; }

        public bool? UseFrontCameraIfAvailable { get; set; }

        /// <summary>Native (platform) decoding is a camera feature; the stand-in always decodes with ZXing.Net.</summary>
        public bool UseNativeScanning { get; set; }

        /// <summary>Milliseconds between two results of a continuous scan.</summary>
        public int DelayBetweenContinuousScans { get; set; }

        /// <summary>Milliseconds between two analysed camera frames.</summary>
        public int DelayBetweenAnalyzingFrames { get; set; }

        /// <summary>Milliseconds before the first camera frame is analysed.</summary>
        public int InitialDelayBeforeAnalyzingFrames { get; set; }

        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();

        /// <summary>A ZXing.Net reader set up from these options.</summary>
        public BarcodeReaderGeneric BuildBarcodeReader()
        {
            var reader = new BarcodeReaderGeneric();
            if (TryHarder.HasValue)
            {
                reader.Options.TryHarder = TryHarder.Value;
            }
            if (PureBarcode.HasValue)
            {
                reader.Options.PureBarcode = PureBarcode.Value;
            }
            if (AutoRotate.HasValue)
            {
                reader.AutoRotate = AutoRotate.Value;
            }
            if (TryInverted.HasValue)
            {
                reader.TryInverted = TryInverted.Value;
            }
            if (PossibleFormats != null && PossibleFormats.Count > 0)
            {
                reader.Options.PossibleFormats = new List<BarcodeFormat>(PossibleFormats);
            }
            return reader;
        }
    }
}
