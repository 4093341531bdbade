/*
 * Shows a PDF from a URL, with up to two optional callbacks that fetch a newer URL, or from a
 * stream, with an optional alternative stream and file name.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.ViewModels.Executors
{
    public interface IPdfExecutor
    {
        Task<bool> ViewAsync(string title, string url, Func<Task<string>> firstTryfetchLatestUrl = null, Func<Task<string>> secondTryfetchLatestUrl = null, bool canDelete = false);
        Task<bool> ViewAsync(string title, Stream stream, Stream alternativeStream = null, string fileName = null, bool canDelete = false);
    }
}
