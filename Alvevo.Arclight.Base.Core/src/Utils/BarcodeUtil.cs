namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class BarcodeUtil
    {
        /// <summary>
        /// Web platform currently fills empty barcodes by default with "0000000000000".
        /// Mobile shows the raw barcode data on product detail, so this value is replaced
        /// with null for better UX.
        /// </summary>
        private const string NoBarcode = "0000000000000";

        public static string Normalize(string barcode)
        {
            // Blank strings and the web placeholder "0000000000000" both count as no barcode.
            return string.IsNullOrWhiteSpace(barcode) || barcode == NoBarcode
                ? null
                : barcode;
        }
    }
}
