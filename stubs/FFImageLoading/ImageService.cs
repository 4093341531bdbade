// Stand-in for FFImageLoading.ImageService / IImageService (FFImageLoading, not served here): the shared image
// service, configured once, starting loads by URL and fetching their bytes over HttpClient through a memory cache.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public interface IImageService
    {
        Configuration Config { get; }

        void Initialize(Configuration configuration);

        TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null);
    }

    public class ImageService : IImageService
    {
        private static readonly Lazy<ImageService> LazyInstance = new Lazy<ImageService>(() => new ImageService());

        private readonly MemoryImageCache _memoryCache = new MemoryImageCache();
        private Configuration _config;
        private HttpClient _httpClient;

        public static IImageService Instance => LazyInstance.Value;

        public Configuration Config
        {
            get
            {
                if (_config is null)
                {
                    Initialize(new Configuration());
                }
                return _config;
            }
        }

        public void Initialize(Configuration configuration)
        {
            _config = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _httpClient = configuration.HttpClient ?? new HttpClient();
            _memoryCache.MaxSize = configuration.MaxMemoryCacheSize;
        }

        /// <summary>
        /// cacheDuration is ignored in this stub; FFImageLoading keeps the downloaded image in its
        /// disk cache for that long.
        /// </summary>
        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) => new TaskParameter(this, url);

        /// <summary>The image bytes of a load: from the memory cache when the load may use it, else downloaded.</summary>
        internal async Task<byte[]> GetBytesAsync(TaskParameter parameter, CancellationToken cancellationToken = default)
        {
            // Any cache type but None uses this memory cache, and nothing is written to disk,
            // unlike FFImageLoading, where Disk skips the memory cache.
            var useCache = parameter.CacheType != CacheType.None;
            if (useCache && _memoryCache.TryGet(parameter.Path, out var cached))
            {
                return cached;
            }

            var configuration = Config;
            byte[] data;
            try
            {
                using (var response = await _httpClient.GetAsync(parameter.Path, cancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
            }
            catch (OutOfMemoryException) when (configuration.ClearMemoryCacheOnOutOfMemory)
            {
                _memoryCache.Clear();
                throw;
            }

            if (useCache)
            {
                _memoryCache.Add(parameter.Path, data);
            }
            return data;
        }
    }
}
