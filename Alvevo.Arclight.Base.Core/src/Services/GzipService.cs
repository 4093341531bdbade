/*
 * Converts between UTF-8 text and gzip data. Zip compresses a string and returns it as Base64, and
 * the string overload of Unzip reverses exactly that. The byte overload decompresses raw gzip
 * bytes. The UnzipAndDeserialize overloads read decompressed JSON straight into Json.NET without
 * first building the whole string.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class GzipService : IGzipService
    {
        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0, meaning end of stream; a short read
        /// simply writes fewer bytes.
        /// </summary>
        private void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        public string Unzip(string compressed)
        {
            // The input must be Base64 of gzip data; invalid Base64 makes FromBase64String throw a
            // FormatException before any decompression.
            using (var ms = new MemoryStream(System.Convert.FromBase64String(compressed)))
            using (var outputms = new MemoryStream())
            {
                byte[] dezipped;

                using (var decompressor = new GZipStream(ms, CompressionMode.Decompress))
                {
                    CopyTo(decompressor, outputms);
                }

                // ToArray copies every decompressed byte, and GetString decodes all of them as
                // UTF-8.
                dezipped = outputms.ToArray();

                return System.Text.Encoding.UTF8.GetString(dezipped, 0, dezipped.Length);
            }
        }
        
        public string Unzip(byte[] compressedAsBytes)
        {
            using (var ms = new MemoryStream(compressedAsBytes))
            using (var outputms = new MemoryStream())
            {
                byte[] dezipped;

                using (var decompressor = new GZipStream(ms, CompressionMode.Decompress))
                {
                    CopyTo(decompressor, outputms);
                }

                dezipped = outputms.ToArray();

                return System.Text.Encoding.UTF8.GetString(dezipped, 0, dezipped.Length);
            }
        }

        public T UnzipAndDeserialize<T>(byte[] compressedAsBytes)
        {
            using (var memoryStream = new MemoryStream(compressedAsBytes))
            using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
            using (var streamReader = new StreamReader(gzipStream))
            using (var jsonTextReader = new JsonTextReader(streamReader))
            {
                return new JsonSerializer().Deserialize<T>(jsonTextReader);
            }
        }

        public T UnzipAndDeserialize<T>(Stream stream)
        {
            // The GZipStream is created without leaveOpen, so disposing it here also closes the
            // caller's stream.
            using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress))
            using (var streamReader = new StreamReader(gzipStream))
            using (var jsonTextReader = new JsonTextReader(streamReader))
            {
                return new JsonSerializer().Deserialize<T>(jsonTextReader);
            }
        }

        public string Zip(string str)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            using (var outputms = new MemoryStream())
            {
                // The compressor must be disposed before ToArray: GZipStream writes its final
                // block and trailer on dispose. Disposing it also closes outputms, but
                // MemoryStream.ToArray still works after that.
                using (var compressor = new GZipStream(outputms, CompressionMode.Compress))
                {
                    CopyTo(ms, compressor);
                }

                return System.Convert.ToBase64String(outputms.ToArray());
            }
        }
    }
}
