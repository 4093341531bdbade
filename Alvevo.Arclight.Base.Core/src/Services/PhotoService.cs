/*
 * Shrinks a photo file so its longer side is at most 800 pixels, turns it upright, optionally
 * stamps text lines along its bottom, and writes it back as JPEG over the same path. The entry
 * points without a degree argument read the orientation stored in the file, map it to degrees and
 * rotate by the negated value. The overloads that take a degree value rotate by that value
 * truncated to an int. Each stage yields a bitmap that the caller disposes, and saving always
 * comes last. Separate helpers return image data as in-memory or platform streams.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services;

public class PhotoService : IPhotoService
{
    /// <summary>
    /// Pixel cap for the longer side after resizing; WatermarkImage also uses it as the width of
    /// the dark band.
    /// </summary>
    private const int ImageMaximumLength = 800;
    private const int WatermarkPositionX = 20;
    private const int WatermarkPositionMarginY = 20;
    private const int WatermarkHeight = 70;

    public void CompressImageAndWatermarkInStorage(string filePath, string[] waterMarkStrings)
    {
        var origin = GetEncodedOrientation(filePath);
        var rotationDegree = GetRotationDegree(origin);
        using var bitmap = SKBitmap.Decode(filePath);
        using var resizeBitmap = ResizeImage(bitmap);
        using var rotatedBitmap = RotateImage(resizeBitmap, -rotationDegree);
        using var image = WatermarkImage(rotatedBitmap, waterMarkStrings);

        // The save truncates filePath, which works because the image is already decoded into
        // memory and the orientation reader closed its stream when it returned.
        CompressAndSaveImageToStorage(image, filePath);
    }

    public void CompressImageAndWatermarkInStorage(string filePath, double rotationDegree, string[] waterMarkStrings)
    {
        // The cast drops the fraction, so 89.7 becomes 89, and the orientation stored in the file
        // is not applied on this path.
        var rotationDegreeInt = (int)rotationDegree;
        using var bitmap = SKBitmap.Decode(filePath);
        using var resizeBitmap = ResizeImage(bitmap);
        using var rotatedBitmap = RotateImage(resizeBitmap, rotationDegreeInt);
        using var image = WatermarkImage(rotatedBitmap, waterMarkStrings);

        CompressAndSaveImageToStorage(image, filePath);
    }

    public void CompressImageInStorage(string filePath)
    {
        var origin = GetEncodedOrientation(filePath);
        var rotationDegree = GetRotationDegree(origin);
        using var bitmap = SKBitmap.Decode(filePath);
        using var resizeBitmap = ResizeImage(bitmap);
        using var rotatedBitmap = RotateImage(resizeBitmap, -rotationDegree);

        CompressAndSaveImageToStorage(rotatedBitmap, filePath);
    }

    public void CompressImageInStorage(string filePath, double rotationDegree)
    {
        var rotationDegreeInt = (int)rotationDegree;
        using var bitmap = SKBitmap.Decode(filePath);
        using var resizeBitmap = ResizeImage(bitmap);
        using var rotatedBitmap = RotateImage(resizeBitmap, rotationDegreeInt);

        CompressAndSaveImageToStorage(rotatedBitmap, filePath);
    }

    private SKBitmap ResizeImage(SKBitmap bitmap)
    {
        // Only downscales. For a 4000x3000 image the width is larger, so the ratio is 800/4000 =
        // 0.2, giving 800x600. A 640x480 image comes back as the same instance.
        if (bitmap.Height > ImageMaximumLength || bitmap.Width > ImageMaximumLength)
        {
            var resizeRatio = bitmap.Height > bitmap.Width
                ? (float)ImageMaximumLength / bitmap.Height
                : (float)ImageMaximumLength / bitmap.Width;
            var imageHeight = (int)(bitmap.Height * resizeRatio);
            var imageWidth = (int)(bitmap.Width * resizeRatio);

            return bitmap.Resize(new SKImageInfo(imageWidth, imageHeight), SKFilterQuality.High);
        }

        return bitmap;
    }

    private void CompressAndSaveImageToStorage(SKBitmap bitmap, string savePath)
    {
        using var stream = File.Create(savePath);
        // Re-encodes at JPEG quality 90 whatever the source format was.
        SKImage.FromBitmap(bitmap)
            .Encode(SKEncodedImageFormat.Jpeg, 90)
            .SaveTo(stream);
    }

    public SKEncodedOrigin GetEncodedOrientation(string filePath)
    {
        var returnOrigin = SKEncodedOrigin.TopLeft;

        using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        using var managedStream = new SKManagedStream(fileStream);
        using var codec = SKCodec.Create(managedStream);

        returnOrigin = codec.EncodedOrigin;

        fileStream.Flush();

        return returnOrigin;
    }

    /// <summary>
    /// Only the three turned, non-mirrored orientations map to a rotation. Mirrored ones and
    /// TopLeft give 0, so a mirror is not reversed by this service.
    /// </summary>
    public int GetRotationDegree(SKEncodedOrigin origin)
    {
        switch (origin)
        {
            case SKEncodedOrigin.BottomRight:
                return 180;
            case SKEncodedOrigin.RightTop:
                return 270;
            case SKEncodedOrigin.LeftBottom:
                return 90;
            default:
                return 0;
        }
    }

    public SKBitmap RotateImage(SKBitmap bitmap, int rotationDegree)
    {
        // The new canvas is sized to the rotated bounding box. A 90-degree turn of 800x600 gives
        // sine 1 and cosine near 0, so the canvas is 600x800. A 45-degree turn gives about 989x989
        // with empty corners.
        var radians = Math.PI * rotationDegree / 180;

        var sine = (float)Math.Abs(Math.Sin(radians));
        var cosine = (float)Math.Abs(Math.Cos(radians));

        var originalWidth = bitmap.Width;
        var originalHeight = bitmap.Height;

        var rotatedWidth = (int)(cosine * originalWidth + sine * originalHeight);
        var rotatedHeight = (int)(cosine * originalHeight + sine * originalWidth);

        var rotatedBitmap = new SKBitmap(rotatedWidth, rotatedHeight);

        using var surface = new SKCanvas(rotatedBitmap);
        // Moving to the new center, rotating, then shifting back by half the source size keeps the
        // picture centered; the halves use integer division.
        surface.Translate(rotatedWidth / 2, rotatedHeight / 2);
        surface.RotateDegrees(rotationDegree);
        surface.Translate(-originalWidth / 2, -originalHeight / 2);
        surface.DrawBitmap(bitmap, new SKPoint());

        return rotatedBitmap;
    }

    public async Task<Stream> GetImageStreamAsync(ImageSource imageSource)
    {
        // Throws InvalidCastException for any ImageSource that is not a StreamImageSource.
        var streamImageSource = (StreamImageSource)imageSource;

        return await streamImageSource.Stream(System.Threading.CancellationToken.None);
    }

    public Stream GetImageStream(string imagePath)
    {
        // The whole file is read into memory, so the returned stream holds no handle on the file.
        return new MemoryStream(File.ReadAllBytes(imagePath));
    }

    public async Task<Stream> GetImageStreamAsync(string imagePath)
    {
        return new MemoryStream(await File.ReadAllBytesAsync(imagePath));
    }

    public SKBitmap WatermarkImage(SKBitmap bitmap, params string[] watermarkText)
    {
        using var surface = SKSurface.Create(new SKImageInfo(bitmap.Width, bitmap.Height));
        var canvas = surface.Canvas;

        var x = 0;
        // The band starts 70 pixels above the bottom edge and is black with alpha 100 of 255. Text
        // line i has its baseline at Height minus 20*(i+1), so the first string sits lowest. On a
        // 600-high image, lines fall at 580, 560 and 540, inside the band that starts at 530.
        var y = bitmap.Height - WatermarkHeight;

        using var paint = new SKPaint();
            
        canvas.DrawBitmap(bitmap, new SKPoint(0, 0));

        paint.Color = SKColors.Black.WithAlpha(100);
        canvas.DrawRect(x, y, ImageMaximumLength, 200, paint);

        paint.Style = SKPaintStyle.Fill;
        paint.IsAntialias = true;
        paint.FakeBoldText = true;
        paint.FilterQuality = SKFilterQuality.High;
        paint.TextSize = 18;
        paint.Color = new SKColor(255, 255, 255);

        for (var i = 0; i < watermarkText.Length; i++)
        {
            canvas.DrawText(watermarkText[i], WatermarkPositionX, bitmap.Height - WatermarkPositionMarginY * (i + 1), paint);
        }

        return SKBitmap.FromImage(surface.Snapshot());
    }
}
