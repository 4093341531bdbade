// Stand-in for FFImageLoading.Work.TaskParameter (FFImageLoading, not served here): the fluent description of one
// image load (source, cache use, down-sampling) that the loading extensions then run.
using FFImageLoading.Cache;

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        internal TaskParameter(ImageService service, string path)
        {
            Service = service;
            Path = path;
        }

        internal ImageService Service { get; }

        public string Path { get; }

        public CacheType? CacheType { get; private set; }

        /// <summary>Target size in pixels; 0 leaves that side to follow the aspect ratio, both 0 keep the size.</summary>
        public int DownSampleWidth { get; private set; }

        public int DownSampleHeight { get; private set; }

        public bool AllowUpscale { get; private set; }

        public bool? BitmapOptimizationsEnabled { get; private set; }

        public TaskParameter WithCache(CacheType cacheType)
        {
            CacheType = cacheType;
            return this;
        }

        public TaskParameter DownSample(int width = 0, int height = 0, bool? allowUpscale = null)
        {
            DownSampleWidth = width;
            DownSampleHeight = height;
            AllowUpscale = allowUpscale ?? false;
            return this;
        }

        /// <summary>A platform bitmap setting; kept for the caller, it changes nothing in the encoded image.</summary>
        public TaskParameter BitmapOptimizations(bool enabled)
        {
            BitmapOptimizationsEnabled = enabled;
            return this;
        }
    }
}
