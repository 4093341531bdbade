/*
 * Shares an image by URL, a file from a stream or a path, or plain text; all optional parameters
 * default to an empty string.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ISharingService
    {
        void ShareImage(string url, string extension = "", string title = "");
        Task ShareFileAsync(Stream stream, string extension = "", string title = "");

        Task ShareFileAsync(string filePath = "", string title = "");
        Task ShareTextAsync(String text, string title = "");
    }
}
