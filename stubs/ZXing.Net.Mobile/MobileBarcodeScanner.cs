// Stand-in for ZXing.Mobile.MobileBarcodeScanner (ZXing.Net.Mobile, not served here): the camera scanner is a
// device. Without a host a scan is cancelled (null result); a host may hand results in through Host, and
// Decode hands image pixels on to ZXing.Net.
using System;
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>
        /// The device's part: given the options of a scan, answers with the scanned result or null for a
        /// cancelled scan. Null (the default) means there is no camera, so every scan is cancelled.
        /// </summary>
        public static Func<MobileBarcodeScanningOptions, Task<Result>> Host { get; set; }

        private bool _isCancelled;

        public async Task<Result> Scan(MobileBarcodeScanningOptions options = null)
        {
            _isCancelled = false;
            var host = Host;
            if (host is null)
            {
                return null;
            }
            var result = await host(options ?? MobileBarcodeScanningOptions.Default).ConfigureAwait(false);
            return _isCancelled ? null : result;
        }

        public void Cancel()
        {
            _isCancelled = true;
        }

        /// <summary>Decodes one image (raw pixels in the given layout) with ZXing.Net, null when no barcode is found.</summary>
        public static Result Decode(MobileBarcodeScanningOptions options, byte[] pixels, int width, int height,
            RGBLuminanceSource.BitmapFormat format)
        {
            var reader = (options ?? MobileBarcodeScanningOptions.Default).BuildBarcodeReader();
            return reader.Decode(pixels, width, height, format);
        }
    }
}
