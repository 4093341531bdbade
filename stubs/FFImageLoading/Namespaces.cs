// Stand-in for the FFImageLoading.Helpers, FFImageLoading.Extensions and FFImageLoading.Transformations namespaces
// (FFImageLoading, not served here): the app names them in `using` lines but calls nothing in them.
namespace FFImageLoading.Helpers
{
    internal static class HelpersNamespaceAnchor
    {
    }
}

namespace FFImageLoading.Extensions
{
    internal static class ExtensionsNamespaceAnchor
    {
    }
}

namespace FFImageLoading.Transformations
{
    internal static class TransformationsNamespaceAnchor
    {
    }
}
