// Stand-in for FFImageLoading.Config.Configuration (FFImageLoading, not served here): the image service settings
// the app sets.
using System;
using System.Net.Http;

namespace FFImageLoading.Config
{
    public class Configuration
    {
        /// <summary>The client images are downloaded with; a new one when null.</summary>
        public HttpClient HttpClient { get; set; }

        /// <summary>Upper bound of the memory cache, in bytes of cached image data.</summary>
        public int MaxMemoryCacheSize { get; set; } = 64 * 1024 * 1024;

        public bool ClearMemoryCacheOnOutOfMemory { get; set; } = true;

        /// <summary>Kept for the app's settings; this stand-in caches in memory only.</summary>
        public TimeSpan DiskCacheDuration { get; set; } = TimeSpan.FromDays(30);
    }
}
