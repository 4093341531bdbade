using System.IO;

namespace Alvevo.Arclight.Base.Core.Utils
{
    /// <summary>
    /// Stream helpers the view models call as extension methods (UserDetailsViewModel reads picked
    /// photos into bytes before uploading them).
    /// </summary>
    public static class StreamExtensionMethods
    {
        /// <summary>
        /// Reads the stream from its current position to the end and returns the bytes read.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            if (stream is MemoryStream memoryStream && memoryStream.Position == 0)
            {
                return memoryStream.ToArray();
            }

            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
