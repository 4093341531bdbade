/*
 * Renders text as a QR code PNG stream, with an optional variant that stamps an embedded logo on
 * the middle of the code over a white backing box.
 */
using System.IO;
using System.Reflection;
using QRCoder;
using SkiaSharp;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class QrCodeService : IQrCodeService
    {
        public Stream GetQrCode(string qrCodeContent)
        {
            var qrGenerator = new QRCodeGenerator();
            // Error correction level Q, drawn at 10 pixels per QR module. The PNG bytes are
            // returned in a memory stream.
            var qrCodeData = qrGenerator.CreateQrCode(qrCodeContent, QRCodeGenerator.ECCLevel.Q);
            var qrCode = new PngByteQRCode(qrCodeData);
            var qrGraphic = qrCode.GetGraphic(10);
            return new MemoryStream(qrGraphic);
        }

        public Stream GetQrCodeWithAlvevoLogo(string qrCodeContent)
        {
            var logoStream = GetQrCode(qrCodeContent);
            var resourceToCreateBitmap = "Alvevo.Arclight.Base.Core.Resources.Images.AlvevoLogo.png";
            var assembly = GetType().GetTypeInfo().Assembly;
            var imageStream = assembly.GetManifestResourceStream(resourceToCreateBitmap);
            // logo is the decoded QR code and logoWatermark is the embedded image drawn on top of
            // it.
            var logo = SKBitmap.Decode(logoStream);
            var logoWatermark = SKBitmap.Decode(imageStream);

            var bitmap = new SKBitmap(logo.Width, logo.Height, false);
            var canvas = new SKCanvas(bitmap);

            // Integer centering. For example, a 330-pixel code and an 80-pixel image give an
            // offset of 165 - 40 = 125.
            var xLogoPos = logo.Width / 2 - logoWatermark.Width / 2;
            var yLogoPos = logo.Height / 2 - logoWatermark.Height / 2;
            var startLogoPos = new SKPoint(xLogoPos, yLogoPos);
            
            canvas.DrawBitmap(logo, new SKPoint());
            // The white box, as large as the image, hides the QR modules under it so the image's
            // transparent areas show white.
            canvas.DrawRect(xLogoPos, yLogoPos, logoWatermark.Width, logoWatermark.Height, new SKPaint
            {
                Color = new SKColor(255, 255, 255)
            });
            canvas.DrawBitmap(logoWatermark, startLogoPos);
            
            return SKImage.FromBitmap(bitmap).Encode().AsStream();
        }
    }
}
