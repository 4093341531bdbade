/*
 * Declares decrypting an encrypted string into EpodQrCodeData and rendering that data as a QR
 * code, returned as a Stream or an ImageSource.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.IO;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IEpodService
    {
        EpodQrCodeData DecryptQrCodeData(string encryptedEpodData);
        Stream GetQrCodeForEpod(EpodQrCodeData epodQrCode);
        ImageSource GetQrImageSource(EpodQrCodeData epodQrCodeData);
    }
}
