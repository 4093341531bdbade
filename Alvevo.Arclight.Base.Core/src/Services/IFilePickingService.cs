/*
 * Declares file picking: a single pick yields a Plugin.Media MediaFile, and a multiple pick yields
 * Xamarin.Essentials FileResult items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IFilePickingService
	{
		Task<MediaFile> PickFileAsync();
		Task<IEnumerable<FileResult>> PickFilesAsync();
	}
}
