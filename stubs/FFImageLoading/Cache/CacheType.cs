// Stand-in for FFImageLoading.Cache.CacheType (FFImageLoading, not served here): which caches a load may use.
namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None,
    }
}
