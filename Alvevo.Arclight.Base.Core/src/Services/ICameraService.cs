/*
 * Declares taking one photo asynchronously, returning a Plugin.Media MediaFile.
 */
using Plugin.Media.Abstractions;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ICameraService
    {
        Task<MediaFile> TakePhotoAsync();
    }
}
