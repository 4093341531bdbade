/*
 * Declares image handling: compressing an image file on storage, optionally rotated and
 * watermarked, and reading images as a Stream from a path or from a Xamarin.Forms ImageSource. It
 * also stamps text onto a SkiaSharp bitmap.
 */
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPhotoService
    {
        /// <summary>
        /// The compression methods return void, so no compressed image or stream is handed back to
        /// the caller.
        /// </summary>
        void CompressImageInStorage(string filePath);
        void CompressImageInStorage(string filePath, double rotationDegree);

        void CompressImageAndWatermarkInStorage(string filePath, string[] waterMarkStrings);

        void CompressImageAndWatermarkInStorage(string filePath, double rotationDegree, string[] waterMarkStrings);

        Task<Stream> GetImageStreamAsync(ImageSource imageSource);

        Stream GetImageStream(string imagePath);

        Task<Stream> GetImageStreamAsync(string imagePath);

        /// <summary>
        /// Because of params, callers can pass watermark lines as separate arguments or as one
        /// array.
        /// </summary>
        SKBitmap WatermarkImage(SKBitmap bitmap, params string[] watermarkText);
    }
}
