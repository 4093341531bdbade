/*
 * Declares rendering text content as a QR code image Stream, either plain or with a logo.
 */
using System.IO;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IQrCodeService
    {
        Stream GetQrCode(string qrCodeContent);
        Stream GetQrCodeWithAlvevoLogo(string qrCodeContent);
    }
}
