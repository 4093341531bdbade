// Stand-in for Xamarin.Essentials FilePicker: the user's choice in the device's file picker is the
// list of files named in the setting ALVEVO_PICK_FILES (paths separated by ';'); with none of them
// present the user cancelled (null). The picked files are copied into the cache, as the device hands
// the app its own copies, keeping their names.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FilePickerFileType
    {
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        public static Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            var sources = (DeviceStandIn.Setting("ALVEVO_PICK_FILES") ?? string.Empty)
                .Split(';').Select(p => p.Trim()).Where(p => p.Length > 0 && File.Exists(p)).ToList();
            if (sources.Count == 0)
            {
                DeviceStandIn.Record("FilePicker.PickMultiple", "cancelled");
                return Task.FromResult<IEnumerable<FileResult>>(null);
            }
            var folder = Path.Combine(FileSystem.CacheDirectory, "FilePicker", System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var results = new List<FileResult>();
            foreach (var source in sources)
            {
                var target = Path.Combine(folder, Path.GetFileName(source));
                File.Copy(source, target, true);
                results.Add(new FileResult(target));
            }
            DeviceStandIn.Record("FilePicker.PickMultiple", string.Join(";", results.Select(r => r.FullPath)));
            return Task.FromResult<IEnumerable<FileResult>>(results);
        }
    }
}
