/*
 * Turns EPOD data into a QR code image and back again. The data is serialized to JSON, encoded as
 * UTF-8 bytes and then as Base64 text, and that text is handed to the QR code service.
 * DecryptQrCodeData reverses the same steps.
 */
using System;
using System.IO;
using System.Text;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class EpodService : IEpodService
    {
        private readonly IQrCodeService _qrCode;
        
        public EpodService(IQrCodeService qrCode) 
        {
            _qrCode = qrCode;
        }

        public Stream GetQrCodeForEpod(EpodQrCodeData epodQrCode)
        {
            string encryptedEpodInformationString = GetEncryptedEpodInformationString(epodQrCode);
            return GetQrCodeImage(encryptedEpodInformationString);
        }

        private string GetEncryptedEpodInformationString(EpodQrCodeData epodQrCode)
        {
            string epodQrCodeJson = JsonConvert.SerializeObject(epodQrCode);
               
            byte[] epodQrCodeJsonByteArray = Encoding.UTF8.GetBytes(epodQrCodeJson);

            return Convert.ToBase64String(epodQrCodeJsonByteArray);
        }

        private Stream GetQrCodeImage(string text)
        {
            return _qrCode.GetQrCodeWithAlvevoLogo(text);
        }

        /// <summary>
        /// Copies the QR stream into a byte array and disposes the stream. Each call of the
        /// FromStream factory then gets a new MemoryStream over the same bytes, instead of sharing
        /// one stream that has already been read.
        /// </summary>
        public ImageSource GetQrImageSource(EpodQrCodeData epodQrCodeData)
        {
            var qrCodeStream = GetQrCodeForEpod(epodQrCodeData);
            byte[] qrCodeBytes;
            using (var memoryStream = new MemoryStream())
            {
                qrCodeStream.CopyTo(memoryStream);
                qrCodeBytes = memoryStream.ToArray();
            }
            qrCodeStream.Dispose();
            ImageSource imageSource = ImageSource.FromStream(() => new MemoryStream(qrCodeBytes));
            return imageSource;
        }

        /// <summary>
        /// Returns null when the text is not valid Base64 or its decoded JSON cannot be
        /// deserialized, because the catch block swallows every exception.
        /// </summary>
        public EpodQrCodeData DecryptQrCodeData(string encryptedEpodData)
        {
            try
            {
                byte[] binaryEpodQrCode = Convert.FromBase64String(encryptedEpodData);
               return JsonConvert.DeserializeObject<EpodQrCodeData>(Encoding.UTF8.GetString(binaryEpodQrCode));
            }
            catch 
            {
                return null;
            }
        }
    }
}
