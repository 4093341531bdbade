// Stand-in for Syncfusion.Pdf.Graphics.PdfImage (Syncfusion Essential PDF, paid, not served here): a raster image
// (PNG, JPEG, ...) decoded by PdfSharpCore for drawing.
using System;
using System.IO;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using PdfSharpCore.Drawing;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfImage
    {
        private static readonly object SetupLock = new object();

        private PdfImage(XImage image)
        {
            XImage = image;
        }

        internal XImage XImage { get; }

        /// <summary>Width in pixels.</summary>
        public int Width => XImage.PixelWidth;

        /// <summary>Height in pixels.</summary>
        public int Height => XImage.PixelHeight;

        public static PdfImage FromStream(Stream stream)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            byte[] data;
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                data = copy.ToArray();
            }
            lock (SetupLock)
            {
                if (ImageSource.ImageSourceImpl is null)
                {
                    ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
                }
            }
            return new PdfImage(XImage.FromStream(() => new MemoryStream(data)));
        }
    }
}
