// Stand-in for the FFImageLoading loading extensions of TaskParameter (FFImageLoading, not served here): Preload
// fills the cache in the background; AsPNGStreamAsync loads the image, applies the down-sampling and returns it
// encoded as PNG.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Work;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace FFImageLoading
{
    public static class TaskParameterExtensions
    {
        public static void Preload(this TaskParameter parameters)
        {
            Task.Run(async () =>
            {
                try
                {
                    await parameters.Service.GetBytesAsync(parameters).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Debug.WriteLine($"FFImageLoading: preloading {parameters.Path} failed: {e.Message}");
                }
            });
        }

        public static async Task<Stream> AsPNGStreamAsync(this TaskParameter parameters)
        {
            var data = await parameters.Service.GetBytesAsync(parameters).ConfigureAwait(false);
            using (var image = Image.Load(data))
            {
                var (width, height) = GetTargetSize(parameters, image.Width, image.Height);
                if (width != image.Width || height != image.Height)
                {
                    image.Mutate(context => context.Resize(width, height));
                }

                var stream = new MemoryStream();
                image.SaveAsPng(stream);
                stream.Position = 0;
                return stream;
            }
        }

        private static (int Width, int Height) GetTargetSize(TaskParameter parameters, int width, int height)
        {
            int targetWidth = parameters.DownSampleWidth, targetHeight = parameters.DownSampleHeight;
            if (targetWidth <= 0 && targetHeight <= 0)
            {
                return (width, height);
            }
            if (targetWidth <= 0)
            {
                targetWidth = (int)Math.Round(width * (double)targetHeight / height);
            }
            else if (targetHeight <= 0)
            {
                targetHeight = (int)Math.Round(height * (double)targetWidth / width);
            }
            if (!parameters.AllowUpscale && (targetWidth > width || targetHeight > height))
            {
                return (width, height);
            }
            return (Math.Max(1, targetWidth), Math.Max(1, targetHeight));
        }
    }
}
